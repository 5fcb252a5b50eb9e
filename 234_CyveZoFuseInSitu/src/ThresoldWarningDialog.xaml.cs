using System;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// A view model for the threshold warning dialog that derives from a dependency object base, so
    /// OpenMsgNeeded can be a real dependency property for bindings.
    /// </summary>
    public class ThresoldWarningViewModel : BaseViewModel, IDisposable
    {
        #region [DependencyProperty]
        public static readonly System.Windows.DependencyProperty OpenMsgNeededProperty = System.Windows.DependencyProperty.Register("OpenMsgNeeded", typeof(bool), typeof(ThresoldWarningViewModel), new System.Windows.PropertyMetadata(false));
        public DelegateCommand<InsituWarningDialogResults> ThresoldWarningCommand { get; private set; }
        #endregion

        #region bool prop
        public bool OpenMsgNeeded
        {
            get
            {
                return (bool)GetValue(OpenMsgNeededProperty);
            }
            set
            {
                SetValue(OpenMsgNeededProperty, value);
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// A public field rather than a property, so changing it raises no notification and the
        /// command's enabled state is not refreshed by itself.
        /// </summary>
        public bool CanImport = false;

        public ThresoldWarningViewModel()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThresoldWarningViewModel"/> class. 
        /// </summary>
        /// <param name="stringService">The string service</param>
        /// <param name="closeCommand">The close command.</param>
        public ThresoldWarningViewModel(IStringServiceManager stringService, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {
            // Commands are built before the strings are added, so the command exists even if
            // string setup fails.
            InitializeCommands();

            // The designer gets fixed English text, while at run time the strings come from the
            // string service by numeric ID.
            if (this.IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }

        #endregion

        #region Initializations

        /// <summary>
        /// Initializes the design time fields.
        /// </summary>
        private void InitializeDesignFields()
        {
            this.AddStrings(typeof(DesignTimeStringIDs));
        }

        /// <summary>
        /// Initializes the run time fields.
        /// </summary>
        private void InitializeRunTimeFields()
        {
            this.AddStrings(typeof(RunTimeStringIDs));
        }

        /// <summary>
        /// Initialize the commands.
        /// </summary>
        private void InitializeCommands()
        {
            // The command argument is the button's dialog result, so one command serves every
            // button.
            ThresoldWarningCommand = new DelegateCommand<InsituWarningDialogResults>((c) => OnThresoldWarning(c), (c) => CanThresoldWarning(c));
        }

        #endregion Initializations

        #region Commands

        /// <summary>
        /// Threshold warning command. Closes the window with the result.
        /// </summary>
        /// <param name="result">Insitu warning dialog results.</param>
        private void OnThresoldWarning(InsituWarningDialogResults result)
        {
            // Closes with the chosen result; the caller decides what remeasure, import or continue
            // means.
            this.CloseWindow(result);
        }

        /// <summary>
        /// Check if the ThresoldWarningCommand can be executed.
        /// </summary>
        /// <param name="result">Results that are passed to the command</param>
        /// <returns>Returns true if the command can be executed else false</returns>
        private bool CanThresoldWarning(InsituWarningDialogResults result)
        {
            // Only the Ok result depends on CanImport; every other result is always allowed. With
            // CanImport false, Ok is disabled and the rest stay enabled.
            if ((CanImport == true && result == InsituWarningDialogResults.ImportThresolds) || result != InsituWarningDialogResults.ImportThresolds)
            {
                return true;
            }
            return false;
        }

        #endregion Commands

        #region StringIDs

        /// <summary>
        /// Contains the design time string IDs and their defaults.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// String ID and default English string for the title.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Title_Warning = new Tuple<string, ObjectName>("Title_Warning", 
                new ObjectName(-1L, "Fitting Warning"));

            /// <summary>
            /// String ID and default English string for the warning text.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Text_Warning = new Tuple<string, ObjectName>("Text_Warning",
                new ObjectName(-1L, "There are not enough frequencies to perform"));

            /// <summary>
            /// String ID and default English string for the remeasure button.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Remeasure = new Tuple<string, ObjectName>("Remeasure",
                new ObjectName(-1L, "Remeasure"));
            /// <summary>
            /// Import and Continue have no XML doc like the others, but they follow the same shape
            /// of an ID plus an English default.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Import = new Tuple<string, ObjectName>("Import",
                new ObjectName(-1L, "Import"));
            public static readonly Tuple<string, ObjectName> Continue = new Tuple<string, ObjectName>("Continue",
                new ObjectName(-1L, "Continue to Fit"));

        }

        /// <summary>
        /// Contains the runtime string IDs from the string service.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// String ID for the title.
            /// </summary>
            public const string Title_Warning = "5855";

            /// <summary>
            /// String ID for the warning text.
            /// </summary>
            public const string Text_Warning = "5856";
            /// <summary>
            /// This ID has no design time default, so at design time only the run time set contains
            /// it.
            /// </summary>
            public const string Text_OpenWarning = "8103";
            public const string Remeasure = "5857";
            public const string Import = "5858";
            public const string Continue = "5859";
        }

        #endregion StringIDs
    }
    #region Enums
    /// <summary>
    /// The numeric values are fixed explicitly, so they must stay stable wherever they are stored
    /// or compared as numbers.
    /// </summary>
    public enum AudiogramSelectionOptions
    {
        Conventional = 0,
        InSitu = 1,
    }
    #endregion

    #region Structs

    #region CurveType
    /// <summary>
    /// Defines the types of curves that can be drawn on the audiogram.
    /// </summary>
    public enum CurveType
    {
        /// <summary>
        /// The curve is an air conduction AC curve.
        /// </summary>
        AirConduction,

        /// <summary>
        /// The curve is an uncomfortable level UCL curve.
        /// </summary>
        UCL
    };
    #endregion
    #region CompletionStatus

    /// <summary>
    /// Defines the possible exit conditions for a screen.
    /// </summary>
    public enum CompletionStatus
    {
        /// <summary>
        /// The screen is exited as a part of the standard flow.
        /// </summary>
        Completed,

        /// <summary>
        /// The screen is aborted or "Stopped". Data may exist but should not be embedded.
        /// </summary>
        Stopped,
    };

    #endregion CompletionStatus

    #endregion

}
