/*
 * View model for an extended-range warning dialog that holds an Acknowledged flag and a close
 * command carrying a dialog result. The constructor builds the command, then loads display
 * strings: placeholder text in the designer, string IDs at run time. The command's can-execute
 * check reads Acknowledged, so the acknowledge result stays blocked until the flag is set, while
 * any other result can close the window at any time.
 */
using System.Windows;
using System;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;


namespace CyveZo.Fuse.InSitu
{
    public class ExtendedRangeWarningViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Acknowledged property
        /// </summary>
        public static readonly DependencyProperty AcknowledgedProperty = DependencyProperty.Register("Acknowledged",
                                                                         typeof(bool), typeof(ExtendedRangeWarningViewModel),
            new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the acknowledged property.
        /// </summary>
        /// <value>
        /// The acknowledged.
        /// </value>
        public bool Acknowledged
        {
            // The cast is safe because the property is registered as bool with a default of false,
            // so an untouched dialog reads as not acknowledged.
            get { return (bool)GetValue(AcknowledgedProperty); }
            set { SetValue(AcknowledgedProperty, value); }
        }

        /// <summary>
        /// Gets the button close command.
        /// </summary>
        /// <value>
        /// The button close command.
        /// </value>
        public DelegateCommand<InsituWarningDialogResults> ButtonCloseCommand
        {
            get;
            private set;
        }


        /// <summary>
        /// Passes null for both the string service and the base close command, so whatever the base
        /// class does with them runs with nulls in this path.
        /// </summary>
        public ExtendedRangeWarningViewModel() 
            : this(null, null)
        {
        }

        public ExtendedRangeWarningViewModel(IStringServiceManager stringService, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {

            // Runs before the mode check, so ButtonCloseCommand exists in both design and run-time
            // modes.
            this.InitializeCommands();

            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }


        /// <summary>
        /// Initializes the design fields.
        /// </summary>
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        /// <summary>
        /// Initializes the run time fields.
        /// </summary>
        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }

        /// <summary>
        /// Initializes all the commands
        /// </summary>
        private void InitializeCommands()
        {            
            // The lambdas forward the command parameter to the private handlers, so execution and
            // can-execute checks both see the same dialog result value.
            ButtonCloseCommand = new DelegateCommand<InsituWarningDialogResults>(c => OnCloseCommand(c), 
                                                                                   c => CanCloseCommand(c));
        }


        /// <summary>
        /// Called when [close command].
        /// </summary>
        /// <param name="result">The dialog result.</param>
        private void OnCloseCommand(InsituWarningDialogResults result)
        {
            CloseWindow(result);
        }


        /// <summary>
        /// Determines whether the window can be closed with the given result.
        /// </summary>
        /// <param name="result">The dialog result.</param>
        /// <returns></returns>
        private bool CanCloseCommand(InsituWarningDialogResults result)
        {
            // Because && binds tighter than ||, this is true for every result other than
            // ExtendedWarningAcknowledged, and for that result only when Acknowledged is true. For
            // example, with Acknowledged false the acknowledge result gives false and any other
            // result gives true.
            return Acknowledged && result == InsituWarningDialogResults.ExtendedWarningAcknowledged || result != InsituWarningDialogResults.ExtendedWarningAcknowledged;
        }

        #region RunTimeStringIDs, DesignTimeStringIDs

        /// <summary>
        /// Each entry pairs a key taken with nameof from the matching RunTimeStringIDs field, so
        /// renaming a field there changes the key here too, with fixed English text used in the
        /// designer.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Title_ExtRange = new Tuple<string, ObjectName>(
              nameof(RunTimeStringIDs.Title_ExtRange), new ObjectName(-1L, "Extended Range"));

            public static readonly Tuple<string, ObjectName> Text_Warning = new Tuple<string, ObjectName>(
              nameof(RunTimeStringIDs.Text_Warning), new ObjectName(-1L, "Testing on any individual reporting significant tinnitus"));

            public static readonly Tuple<string, ObjectName> Acknowledgement = new Tuple<string, ObjectName>(
              nameof(RunTimeStringIDs.Acknowledgement), new ObjectName(-1L, "I acknowledge the risks, extend the testing range."));

            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>(
              nameof(RunTimeStringIDs.Cancel), new ObjectName(-1L, "Cancel"));

            public static readonly Tuple<string, ObjectName> OK = new Tuple<string, ObjectName>(
              nameof(RunTimeStringIDs.OK), new ObjectName(-1L, "OK"));

        }

        /// <summary>
        /// The numeric string constants are the IDs loaded through AddStrings at run time.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string Title_ExtRange = "5860";
            public const string Text_Warning = "5861";
            public const string Acknowledgement = "5862";
            public const string Cancel = "2190";
            public const string OK = "2197";
        }

        #endregion

    }

}
