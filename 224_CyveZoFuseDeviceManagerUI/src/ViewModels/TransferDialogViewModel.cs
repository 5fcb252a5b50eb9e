/*
 * View model for a dialog that shows up to two transfer tabs, one per ear side, each backed by a
 * TransferViewModel built from a source and target ActiveProduct pair. The constructor sends setup
 * down a design-time or a run-time path. The run-time path validates its inputs, registers
 * localized string IDs and makes a side's tab header visible only when both of that side's
 * products are supplied. It then selects the right tab if its header is visible and the left tab
 * otherwise. Dispose releases whichever child view models exist before the base class cleans up.
 */
using System;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Domain;


namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    /// <summary>
    /// State is kept in dependency properties so the dialog view can bind to it and receive change
    /// notifications through WPF.
    /// </summary>
    public class TransferDialogViewModel : ConnectionBaseViewModel
    {
        #region Dependency Property definition

        /// <summary>
        /// There is no default metadata, so the value stays null for a side whose source or target
        /// was not supplied; Dispose relies on this null check.
        /// </summary>
        public static readonly DependencyProperty
            RightTransferViewModelProperty = DependencyProperty.Register(nameof(RightTransferViewModel),
                typeof (TransferViewModel), typeof (TransferDialogViewModel));

        public static readonly DependencyProperty
            LeftTransferViewModelProperty = DependencyProperty.Register(nameof(LeftTransferViewModel),
                typeof (TransferViewModel), typeof (TransferDialogViewModel));

        /// <summary>
        /// Defaults to Collapsed, so the right tab stays hidden unless run-time setup receives both
        /// right products; the tab-selection step depends on this default.
        /// </summary>
        public static readonly DependencyProperty
            RightTabHeaderVisibilityProperty = DependencyProperty.Register(nameof(RightTabHeaderVisibility),
                typeof (Visibility), typeof (TransferDialogViewModel),
                new FrameworkPropertyMetadata (Visibility.Collapsed));

        public static readonly DependencyProperty
                LeftTabHeaderVisibilityProperty = DependencyProperty.Register(nameof(LeftTabHeaderVisibility),
                typeof (Visibility), typeof (TransferDialogViewModel),
                new FrameworkPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Both selection flags default to false; only run-time setup turns one of them on.
        /// </summary>
        public static readonly DependencyProperty
            RightTabIsSelectedProperty = DependencyProperty.Register( nameof (RightTabIsSelected),
                typeof (bool), typeof (TransferDialogViewModel),
                new FrameworkPropertyMetadata (false));

        public static readonly DependencyProperty
                LeftTabIsSelectedProperty = DependencyProperty.Register( nameof (LeftTabIsSelected),
                typeof (bool), typeof (TransferDialogViewModel),
                new FrameworkPropertyMetadata (false));

        #endregion Dependency Property definition

        #region Public Properties
        public TransferViewModel RightTransferViewModel
        {
            get { return (TransferViewModel) GetValue(RightTransferViewModelProperty); }
            set { SetValue (RightTransferViewModelProperty, value); }
        }

        public TransferViewModel LeftTransferViewModel
        {
            get { return (TransferViewModel)GetValue(LeftTransferViewModelProperty); }
            set { SetValue(LeftTransferViewModelProperty, value); }
        }

        public Visibility RightTabHeaderVisibility
        {
            get { return (Visibility) GetValue(RightTabHeaderVisibilityProperty); }
            set { SetValue(RightTabHeaderVisibilityProperty, value); }
        }

        public Visibility LeftTabHeaderVisibility
        {
            get { return (Visibility)GetValue(LeftTabHeaderVisibilityProperty); }
            set { SetValue(LeftTabHeaderVisibilityProperty, value); }
        }

        public bool RightTabIsSelected
        {
            get { return (bool)GetValue(RightTabIsSelectedProperty); }
            set { SetValue(RightTabIsSelectedProperty, value); }
        }

        public bool LeftTabIsSelected
        {
            get { return (bool)GetValue(LeftTabIsSelectedProperty); }
            set { SetValue(LeftTabIsSelectedProperty, value); }
        }
        #endregion Public Properties

        /// <summary>
        /// Shared by the run-time path for its null and ear-side checks.
        /// </summary>
        private readonly ArgumentValidator _Validator;

        /// <summary>
        /// Constructor for Design Time
        /// </summary>
        public TransferDialogViewModel()
            :this (null, null, null, null, null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TransferDialogViewModel" /> class.
        /// </summary>
        /// <param name="stringServiceManager">The string service manager.</param>
        public TransferDialogViewModel(IStringServiceManager stringServiceManager, ActiveProduct rightSource, ActiveProduct rightTarget, ActiveProduct leftSource, ActiveProduct leftTarget) :
            base(stringServiceManager)
        {
            // Created before either setup path runs, because InitializeRunTimeFields uses it
            // straight away.
            _Validator = new ArgumentValidator();

            // The design path skips all validation, which lets the parameterless constructor pass
            // nulls for every argument.
            if (IsInDesignMode)
            {
                InitializeDesignFields (stringServiceManager, rightSource, rightTarget,
                                                              leftSource, leftTarget);
            }
            else
            {
                InitializeRunTimeFields (stringServiceManager, rightSource, rightTarget,
                                                                leftSource, leftTarget);
            }

        }
        /// <summary>
        /// Product arguments may be null, which means that side has nothing to transfer; the string
        /// service manager may not.
        /// </summary>
        private void InitializeRunTimeFields(IStringServiceManager stringServiceManager, ActiveProduct rightSource,
                                                     ActiveProduct rightTarget, ActiveProduct leftSource, ActiveProduct leftTarget)
        {
            // The string service manager is required at run time even though the design path
            // accepts null.
            _Validator.VerifyNonNull(stringServiceManager);

            // Registers the run-time keys so the view can resolve its titles and ear labels.
            AddStrings(typeof (RunTimeStringIDs));

            // Both products must be present for a side to appear. With only one of them, the side
            // stays collapsed and gets no view model, and nothing is reported.
            if (rightSource != null && rightTarget != null)
            {
                RightTabHeaderVisibility = Visibility.Visible;
                // Each product's EarSide is checked on its own before the source and target sides
                // are compared.
                _Validator.VerifySingleEarSide(rightSource.EarSide);
                _Validator.VerifySingleEarSide(rightTarget.EarSide);
                // A source and target on different ear sides is only logged; the TransferViewModel
                // is still created.
                if (rightSource.EarSide != rightTarget.EarSide)
                {
                    Logger.LogData("Right Source & Right Target products do not belong to same Ear Side", false);
                }
                RightTransferViewModel = new TransferViewModel(stringServiceManager, rightSource, rightTarget);
            }

            if (leftSource != null && leftTarget != null)
            {
                LeftTabHeaderVisibility = Visibility.Visible;
                _Validator.VerifySingleEarSide(leftSource.EarSide);
                _Validator.VerifySingleEarSide(leftTarget.EarSide);
                if (leftSource.EarSide != leftTarget.EarSide)
                {
                    Logger.LogData("Left Source & Left Target products do not belong to same Ear Side", false);
                }
                LeftTransferViewModel = new TransferViewModel(stringServiceManager, leftSource, leftTarget);
            }

            // Selection follows header visibility. If only the left pair is given, the right
            // header is still Collapsed, so LeftTabIsSelected becomes true. If neither pair is
            // given, the left tab is still selected even though its header is collapsed.
            if (RightTabHeaderVisibility == Visibility.Collapsed)
            {
                LeftTabIsSelected = true;
            }
            else
            {
                RightTabIsSelected = true;
            }
        }

        /// <summary>
        /// Builds both child view models whatever the arguments are and never changes tab
        /// visibility or selection, so both headers keep their Collapsed default.
        /// </summary>
        private void InitializeDesignFields(IStringServiceManager stringServiceManager, ActiveProduct rightSource, ActiveProduct rightTarget, ActiveProduct leftSource, ActiveProduct leftTarget)
        {
            // Literal text is used here so the designer shows readable titles without a working
            // string service.
            AddStrings(typeof (DesignTimeStringIDs));

            RightTransferViewModel = new TransferViewModel(stringServiceManager, rightSource, rightTarget);
            LeftTransferViewModel = new TransferViewModel(stringServiceManager, leftSource, leftTarget);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // A side's child view model exists only when both of its products were supplied at run
            // time, so each side is checked before disposal.
            if (RightTransferViewModel != null)
            {
                RightTransferViewModel.Dispose();
            }
            if (LeftTransferViewModel != null)
            {
                LeftTransferViewModel.Dispose();
            }

            // Call the base class method
            base.Dispose();
        }

        #region Local String Definitions

        /// <summary>
        /// Suite strings for the Application
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// These values are lookup keys handed to AddStrings; the trailing comments give the
            /// text each key is meant to show.
            /// </summary>
            public static readonly string TitleRight = "7652"; //"Transfer Settings Details - Right Ear"
            public static readonly string TitleLeft = "7653";  //"Transfer Settings Details - Left Ear"

            /// <summary>
            /// This key and the ear-label keys below are registered together with the per-ear
            /// titles, all in a single AddStrings call.
            /// </summary>
            public static readonly string DialogTitle = "7806";  //Transfer Settings Details

            public static readonly string RightEar = "7807"; //Right Ear
            public static readonly string LeftEar = "7808";  //Left Ear

        }

        /// <summary>
        /// Suite strings for the Application
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// Each design-time entry pairs a key name with an ObjectName holding a fixed -1L and
            /// the literal display text.
            /// </summary>
            public static readonly Tuple<string, ObjectName> TitleRight = new Tuple<string, ObjectName>("TitleRight", new ObjectName(-1L, "Transfer Settings Details - Right Ear"));
            public static readonly Tuple<string, ObjectName> TitleLeft = new Tuple<string, ObjectName>("TitleLeft", new ObjectName(-1L, "Transfer Settings Details - Left Ear"));

            public static readonly Tuple<string, ObjectName> DialogTitle = new Tuple<string, ObjectName>("DialogTitle", new ObjectName(-1L, "Transfer Settings Details"));

            /// <summary>
            /// The ear labels follow the same pattern as the title entries, with a key name
            /// matching the property name.
            /// </summary>
            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>("RightEar", new ObjectName(-1L, "Right Ear"));
            public static readonly Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>("LeftEar", new ObjectName(-1L, "Left Ear"));
        }

        #endregion Local String Definitions
    }
}
