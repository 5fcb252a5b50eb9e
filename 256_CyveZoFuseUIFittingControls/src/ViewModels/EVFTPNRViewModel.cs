namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    using System;
    using System.Windows;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.UI.Support;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.DeviceManager.UI.ViewModels;
    using CyveZo.Fuse.UI.FittingControls.Views;
    using CyveZo.Fuse.UI.FittingControls;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.Domain;

    /// <summary>
    /// View model for the PNR control when the passive noise reduction product type is equal to (EyeQ, VoiceFit, EvolvEQ, AudioEQ) and when the global setting of 
    /// higher noise reduction is equal to 12 dB (NR 12) or when PNR is disabled.
    /// We use an option EVFT when referencing EyeQ, VoiceFit, EvolvEQ, AudioEQ or PRISM when referencing both EyeQ and VoiceFit.
    /// </summary>
    public class EVFTPNRViewModel : BaseViewModel
    {
        #region Design/Runtime fields and constants
        /// <summary>
        /// StringIDs for Design Time.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// Design-time entries pair a key with a fixed display text under id -1 for use in the
            /// designer.
            /// </summary>
            public readonly static Tuple<string, ObjectName> Title = new Tuple<string, ObjectName>("Title", new ObjectName(-1L, "Adjust Noise Reduction per Environment"));
            public readonly static Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1L, "Cancel"));
            public readonly static Tuple<string, ObjectName> Save = new Tuple<string, ObjectName>("Save", new ObjectName(-1L, "Save"));
            public readonly static Tuple<string, ObjectName> InstructionalText = new Tuple<string, ObjectName>("InstructionalText", new ObjectName(-1L, "Use this screen to adjust noise reduction settings for each environment."));
            public readonly static Tuple<string, ObjectName> NotApplicable = new Tuple<string, ObjectName>("NotApplicable", new ObjectName(-1L, "N/A"));
            public readonly static Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>("RightEar", new ObjectName(-1L, "RightEar"));
            public readonly static Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>("LeftEar", new ObjectName(-1L, "LeftEar"));
        }

        /// <summary>
        /// StringIDs for Run Time.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// Run-time entries give string ids for the string service, which supplies the
            /// displayed text.
            /// </summary>
            public const string Title = "5278";
            public const string InstructionalText = "5452";
            public const string Save = "2184";
            public const string Cancel = "2190";
            public const string NoDataAvailable = "3385";
            public const string RightEar = "2913";
            public const string LeftEar = "2914";
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Save command property
        /// </summary>
        public DelegateCommand SaveCommand { get; private set; }

        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Invokes the PNR dialog
        /// </summary>
        public DelegateCommand DisplayPNRDialogCommand { get; private set; }

        /// <summary>
        /// The side view models are dependency properties so the view can bind to whichever side
        /// gets created. Either one stays null when the session has no active product for that ear.
        /// </summary>
        public static readonly DependencyProperty LeftSideViewModelProperty = DependencyProperty.Register(nameof(LeftSideViewModel), typeof(EVFTPNRSideViewModel), typeof(EVFTPNRViewModel));

        public EVFTPNRSideViewModel LeftSideViewModel
        {
            get { return (EVFTPNRSideViewModel)GetValue(LeftSideViewModelProperty); }
            set { SetValue(LeftSideViewModelProperty, value); }
        }

        public static readonly DependencyProperty RightSideViewModelProperty = DependencyProperty.Register(nameof(RightSideViewModel), typeof(EVFTPNRSideViewModel), typeof(EVFTPNRViewModel));

        public EVFTPNRSideViewModel RightSideViewModel
        {
            get { return (EVFTPNRSideViewModel)GetValue(RightSideViewModelProperty); }
            set { SetValue(RightSideViewModelProperty, value); }
        }

        /// <summary>
        /// False until Initialize finds data for the right ear. The view can use this to show the
        /// no-data text in its place.
        /// </summary>
        public static readonly DependencyProperty HasRightDataAvailableProperty = DependencyProperty.Register(nameof(HasRightDataAvailable), typeof(bool), typeof(EVFTPNRViewModel), new PropertyMetadata(false));

        public bool HasRightDataAvailable
        {
            get { return (bool)GetValue(HasRightDataAvailableProperty); }
            set { SetValue(HasRightDataAvailableProperty, value); }
        }

        public static readonly DependencyProperty HasLeftDataAvailableProperty = DependencyProperty.Register(nameof(HasLeftDataAvailable), typeof(bool), typeof(EVFTPNRViewModel), new PropertyMetadata(false));

        public bool HasLeftDataAvailable
        {
            get { return (bool)GetValue(HasLeftDataAvailableProperty); }
            set { SetValue(HasLeftDataAvailableProperty, value); }
        }

        public static readonly DependencyProperty IsUILinkedProperty = DependencyProperty.Register(nameof(IsUILinked), typeof(bool), typeof(EVFTPNRViewModel), new PropertyMetadata(false));

        public bool IsUILinked
        {
            get { return (bool)GetValue(IsUILinkedProperty); }
            set { SetValue(IsUILinkedProperty, value); }
        }

        /// <summary>
        /// UILinkedEnabled controls whether the link control can be used, and IsUILinkVisible
        /// whether it is shown at all. Both are only set in Initialize.
        /// </summary>
        public static readonly DependencyProperty UILinkedEnabledProperty = DependencyProperty.Register(nameof(UILinkedEnabled), typeof(bool), typeof(EVFTPNRViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty IsUILinkVisibleProperty = DependencyProperty.Register(nameof(IsUILinkVisible), typeof(bool), typeof(EVFTPNRViewModel), new PropertyMetadata(false));

        public bool UILinkedEnabled
        {
            get { return (bool)GetValue(UILinkedEnabledProperty); }
            set { SetValue(UILinkedEnabledProperty, value); }
        }

        public bool IsUILinkVisible
        {
            get { return (bool)GetValue(IsUILinkVisibleProperty); }
            set { SetValue(IsUILinkVisibleProperty, value); }
        }

        #endregion

        #region Constructor/Destructor Methods

        /// <summary>
        /// Design-time method.
        /// </summary>
        private void InitializeDesignFields()
        {
            // Registers the design-time texts under their keys so the designer shows readable
            // labels.
            AddStrings(typeof(DesignTimeStringIDs));
        }

        /// <summary>
        /// Run-time method.
        /// </summary>
        private void InitializeRunTimeFields()
        {
            // Registers the run-time ids so the string service manager can supply the localized
            // texts.
            AddStrings(typeof(RunTimeStringIDs));
        }

        /// <summary>
        /// Initializes the commands. The EVFT type gets save and cancel commands, any other type gets a command that invokes the PNR dialog.
        /// </summary>
        private void InitializeCommands()
        {
            // Exactly one path is set up. For EVFT, DisplayPNRDialogCommand stays null. For every
            // other type, SaveCommand and CancelCommand stay null, so bindings must tolerate null
            // commands.
            if (_EvftType == EVFTType.Volume)
            {
                SaveCommand = new DelegateCommand(c => OnSave());
                CancelCommand = new DelegateCommand(c => OnCancel());
            }
            else
            {
                DisplayPNRDialogCommand = new DelegateCommand(c => OnInvokePNRDialog());
            }
        }

        /// <summary>
        /// Invokes the noise reductional EVFT dialog to allow customer to select even higher noise reduction in the environments.
        /// </summary>
        private void OnInvokePNRDialog()
        {
            // Both fields stay null in design mode, so no dialog is opened there.
            if (_Session != null && _StrSvcMgr != null)
            {
                PNRDialog pnrDialog = new PNRDialog(_Session, _StrSvcMgr);
                // ShowDialog is modal, so this call returns only after the dialog closes.
                pnrDialog?.ShowDialog();
            }
        }

        /// <summary>
        /// Saving only closes the window with a true result; edits already applied through the side
        /// view models are kept as they are.
        /// </summary>
        private void OnSave()
        {
            CloseWindow(true);
        }

        private void OnCancel()
        {
            // Roll back all changes
            RollBackChanges();

            // The rollback must run before the window closes so each side restores its values
            // while its view model still exists.
            CloseWindow(false);
        }

        private void Session_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When a new program is selected, update the viewmodel otherwise changes from one program will show up from the previous one
            if (e.PropertyName == nameof(_Session.ActiveProductLeft) || e.PropertyName == nameof(_Session.ActiveProductRight))
            {
                // A side view model is only built while it is still null (see Initialize), so the
                // side whose product changed is released first and then rebuilt.
                if (e.PropertyName == nameof(_Session.ActiveProductRight) && RightSideViewModel != null)
                {
                    ReleaseRightSide();
                    HasRightDataAvailable = false;
                }

                if (e.PropertyName == nameof(_Session.ActiveProductLeft) && LeftSideViewModel != null)
                {
                    ReleaseLeftSide();
                    HasLeftDataAvailable = false;
                }

                Initialize();
            }
        }

        /// <summary>
        /// Cancels any changes.
        /// </summary>
        public void RollBackChanges()
        {
            // Need to disable all listeners to make sure we don't undo what we are rolling back to
            ToggleEventListners(EarSide.BOTH_EARS, false);

            RightSideViewModel?.RollBackChanges();
            LeftSideViewModel?.RollBackChanges();
        }
        #endregion

        #region Event Listeners

        /// <summary>
        /// Toggles the event listeners for the right ear
        /// </summary>
        /// <param name="bAdd">Add or remove the event listeners</param>
        private void ToggleEventListnersForRightEar(bool bAdd)
        {
            // If the side view model is null, nothing is added or removed.
            if (RightSideViewModel != null)
            {
                // User can change classifier so perform event listening on it
                if (RightSideViewModel.CanChangeDataPerEnvironment)
                {
                    if (bAdd)
                    {
                        RightSideViewModel.ClassifierResetChanged += RightSideViewModel_ClassifierResetChanged;
                        RightSideViewModel.ClassifierDataChanged += RightSideViewModel_ClassifierDataChanged;
                    }
                    else
                    {
                        RightSideViewModel.ClassifierResetChanged -= RightSideViewModel_ClassifierResetChanged;
                        RightSideViewModel.ClassifierDataChanged -= RightSideViewModel_ClassifierDataChanged;
                    }
                }

                // Only the EVFT type listens for PNR feature changes, matching the Save/Cancel
                // flow it gets in InitializeCommands.
                if (_EvftType == EVFTType.Volume)
                {
                    if (bAdd)
                    {
                        RightSideViewModel.PNRFeatureChanged += RightSideViewModel_PNRFeatureChanged;
                    }
                    else
                    {
                        RightSideViewModel.PNRFeatureChanged -= RightSideViewModel_PNRFeatureChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the event listeners for the left ear
        /// </summary>
        /// <param name="bAdd">Add or remove the event listeners</param>
        private void ToggleEventListnersForLeftEar(bool bAdd)
        {
            if (LeftSideViewModel != null)
            {
                // User can change classifier so perform event listening on it
                if (LeftSideViewModel.CanChangeDataPerEnvironment)
                {
                    if (bAdd)
                    {
                        LeftSideViewModel.ClassifierResetChanged += LeftSideViewModel_ClassifierResetChanged;
                        LeftSideViewModel.ClassifierDataChanged += LeftSideViewModel_ClassifierDataChanged;
                    }
                    else
                    {
                        LeftSideViewModel.ClassifierResetChanged -= LeftSideViewModel_ClassifierResetChanged;
                        LeftSideViewModel.ClassifierDataChanged -= LeftSideViewModel_ClassifierDataChanged;
                    }
                }

                if (_EvftType == EVFTType.Volume)
                {
                    if (bAdd)
                    {
                        LeftSideViewModel.PNRFeatureChanged += LeftSideViewModel_PNRFeatureChanged;
                    }
                    else
                    {
                        LeftSideViewModel.PNRFeatureChanged -= LeftSideViewModel_PNRFeatureChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the right side's listeners off, disposes its view model and clears the property.
        /// Callers check that RightSideViewModel is not null.
        /// </summary>
        private void ReleaseRightSide()
        {
            // Listeners must come off while the side view model is still set, because the
            // toggle methods do nothing once the property is null.
            ToggleEventListnersForRightEar(false);
            RightSideViewModel.Dispose();
            RightSideViewModel = null;
        }

        /// <summary>
        /// Left-side twin of ReleaseRightSide.
        /// </summary>
        private void ReleaseLeftSide()
        {
            ToggleEventListnersForLeftEar(false);
            LeftSideViewModel.Dispose();
            LeftSideViewModel = null;
        }

        /// <summary>
        /// Toggles the event listeners for the given ear side
        /// </summary>
        /// <param name="side">Side</param>
        /// <param name="bAdd">Add or remove the event listeners</param>
        private void ToggleEventListners(EarSide side, bool bAdd)
        {
            // ContainsSide lets EarSide.BOTH_EARS toggle both ears in one call.
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                ToggleEventListnersForRightEar(bAdd);
            }

            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                ToggleEventListnersForLeftEar(bAdd);
            }
        }

        /// <summary>
        /// Initialize the viewmodel with the dual-paning data 
        /// </summary>
        private void Initialize()
        {
            // Initialize right if possible
            if (_Session.ActiveProductRight != null && RightSideViewModel == null)
            {
                RightSideViewModel = new EVFTPNRSideViewModel(EarSide.RIGHT_EAR, _EvftType, _Session, _StrSvcMgr);
                HasRightDataAvailable = RightSideViewModel != null && RightSideViewModel.PNRFeature != null;
                // Removing before adding keeps a handler from being attached twice if this block
                // runs again for the same side view model. Unsubscribing a handler that is not
                // attached does nothing.
                ToggleEventListnersForRightEar(false);
                ToggleEventListnersForRightEar(true);
            }

            // Initialize left if possible
            if (_Session.ActiveProductLeft != null && LeftSideViewModel == null)
            {
                LeftSideViewModel = new EVFTPNRSideViewModel(EarSide.LEFT_EAR, _EvftType, _Session, _StrSvcMgr);
                HasLeftDataAvailable = LeftSideViewModel != null && LeftSideViewModel.PNRFeature != null;
                ToggleEventListnersForLeftEar(false);
                ToggleEventListnersForLeftEar(true);
            }

            // Show the UI LINK functionality only when both ears are present and PNR is enabled on both
            if (_Session.IsBinaural &&
                RightSideViewModel != null && RightSideViewModel.PNRFeature != null && RightSideViewModel.PNRFeature.Enabled &&
                LeftSideViewModel != null && LeftSideViewModel.PNRFeature != null && LeftSideViewModel.PNRFeature.Enabled)
            {
                // If any of the binaural or PNR conditions fails, the three link properties keep
                // their earlier values, which start out false.
                IsUILinkVisible = true;
                // Linking is offered but disabled when one side is connected and the other
                // simulated, or when the session is in comparison mode.
                UILinkedEnabled = !_Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS) && !_Session.IsInComparisonMode;
                // The linked state can only be true while linking is enabled, so every mirroring
                // handler below is inert whenever UILinkedEnabled is false.
                IsUILinked = UILinkedEnabled && _Session.IsUILinked;
            }
        }

        /// <summary>
        /// Called to change the classifier data for the right ear when the left ear's classifier data has changed
        /// </summary>
        /// <param name="sender">Left side viewmodel listener</param>
        /// <param name="e">Event argument</param>
        private void LeftSideViewModel_ClassifierDataChanged(object sender, CyveZo.Fuse.Common.EventArgs<ClassifierData> e)
        {
            // Mirroring happens only while the UI is linked. The right side receives the left's
            // data through ChangeClassifierData.
            if (e != null && RightSideViewModel != null && IsUILinked)
            {
                ClassifierData cd = e.Value;

                // Changes the classifier by copying the data from the data passed in.
                RightSideViewModel.ChangeClassifierData(cd);
            }
        }

        /// <summary>
        /// Called to change the classifier data for the left ear when the right ear's classifier data has changed
        /// </summary>
        /// <param name="sender">Right side viewmodel listener</param>
        /// <param name="e">Event argument</param>
        private void RightSideViewModel_ClassifierDataChanged(object sender, CyveZo.Fuse.Common.EventArgs<ClassifierData> e)
        {
            if (e != null && LeftSideViewModel != null && IsUILinked)
            {
                ClassifierData cd = e.Value;

                // Changes the classifier by copying the data from the data passed in.
                LeftSideViewModel.ChangeClassifierData(cd);
            }
        }

        /// <summary>
        /// Sync the UI stuff
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftSideViewModel_PNRFeatureChanged(object sender, CyveZo.Fuse.Common.EventArgs<DomainFeatures.Feature> e)
        {
            if (e != null && RightSideViewModel != null && IsUILinked)
            {
                DomainFeatures.Feature feature = e.Value;

                if (feature != null && RightSideViewModel.PNRFeature != null)
                {
                    DomainFeatures.FeatureValue featureValue = feature.Value as DomainFeatures.FeatureValue;
                    // The value is matched by FeatureValueId and taken from the target side's own
                    // Values, so each side keeps its own value objects. If the target has no value
                    // with that id, its value is left unchanged.
                    if (featureValue != null && RightSideViewModel.PNRFeature.Values.ContainsKey(featureValue.FeatureValueId))
                    {
                        RightSideViewModel.PNRFeature.Value = RightSideViewModel.PNRFeature.Values[featureValue.FeatureValueId];
                    }
                }
            }
        }

        /// <summary>
        /// Sync the UI stuff
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightSideViewModel_PNRFeatureChanged(object sender, CyveZo.Fuse.Common.EventArgs<DomainFeatures.Feature> e)
        {
            if (e != null && LeftSideViewModel != null && IsUILinked)
            {
                DomainFeatures.Feature feature = e.Value;

                if (feature != null && LeftSideViewModel.PNRFeature != null)
                {
                    DomainFeatures.FeatureValue featureValue = feature.Value as DomainFeatures.FeatureValue;
                    // Same id lookup as the left-to-right case: the left side is assigned its own
                    // value object, and an unknown id changes nothing.
                    if (featureValue != null && LeftSideViewModel.PNRFeature.Values.ContainsKey(featureValue.FeatureValueId))
                    {
                        LeftSideViewModel.PNRFeature.Value = LeftSideViewModel.PNRFeature.Values[featureValue.FeatureValueId];
                    }
                }
            }
        }

        /// <summary>
        /// Called when the reset option has changed, copy the reset option to another side if it is allowed.
        /// </summary>
        /// <param name="sender">Left side viewmodel listener</param>
        /// <param name="e">Event argument</param>
        private void LeftSideViewModel_ClassifierResetChanged(object sender, CyveZo.Fuse.Common.EventArgs<ResetOptions> e)
        {
            // A reset is only mirrored when the receiving side itself allows per-environment
            // changes.
            if (e != null && IsUILinked && RightSideViewModel != null && RightSideViewModel.CanChangeDataPerEnvironment)
            {
                ResetOptions option = e.Value;

                // Changes the classifier by copying the data from the data passed in.
                if (option != ResetOptions.ResetToNone)
                {
                    RightSideViewModel.HandleEVFTResetChanges(option);
                }
            }
        }

        /// <summary>
        /// Called when the reset option has changed, copy the reset option to another side if it is allowed.
        /// </summary>
        /// <param name="sender">Right side viewmodel listener</param>
        /// <param name="e">Event argument</param>
        private void RightSideViewModel_ClassifierResetChanged(object sender, CyveZo.Fuse.Common.EventArgs<ResetOptions> e)
        {
            if (e != null && IsUILinked && LeftSideViewModel != null && LeftSideViewModel.CanChangeDataPerEnvironment)
            {
                ResetOptions option = e.Value;

                // Changes the classifier by copying the data from the data passed in.
                if (option != ResetOptions.ResetToNone)
                {
                    LeftSideViewModel.HandleEVFTResetChanges(option);
                }
            }
        }
        #endregion

        #region Event handlers

        public void Dispose()
        {
            // Call base method first
            base.Dispose();

            if (RightSideViewModel != null)
            {
                ReleaseRightSide();
            }

            if (LeftSideViewModel != null)
            {
                ReleaseLeftSide();
            }

            // The session subscription is removed last. After Dispose, Session_PropertyChanged no
            // longer rebuilds the sides.
            _Session.PropertyChanged -= Session_PropertyChanged;
        }

        #endregion

        #region members

        /// <summary>
        /// The session object needed for the session to handle logic 
        /// related to the right and/or left hearing instruments
        /// </summary>
        private readonly ISession _Session;

        /// <summary>
        /// StringService manager
        /// </summary>
        private readonly IStringServiceManager _StrSvcMgr;

        /// <summary>
        /// The type of EVFTPNR viewmodel.
        /// </summary>
        private readonly EVFTType _EvftType;

        #endregion members

        #region Constructors/Destructors

        /// <summary>
        /// Design time constructor.
        /// </summary>
        public EVFTPNRViewModel() : this(Session.Instance, EVFTType.Volume, null, null)
        {
        }

        /// <summary>
        /// Run time constructor.
        /// </summary>
        /// <param name="session">Data session.</param>
        /// <param name="type">EVFT type.</param>
        /// <param name="strSvcMgr">String service manager.</param>
        /// <param name="closeCommand">Close command.</param>
        public EVFTPNRViewModel(ISession session, EVFTType type, IStringServiceManager strSvcMgr, DelegateCommand closeCommand) : base(strSvcMgr, closeCommand)
        {
            // In design mode no argument checks run and the session, string manager and type
            // fields keep their defaults. No commands or side view models are created, and nothing
            // subscribes to the session.
            if (!IsInDesignMode)
            {
                if (session == null)
                {
                    throw new ArgumentNullException("You must provide an ISession instance.");
                }

                if (strSvcMgr == null)
                {
                    throw new ArgumentNullException("You must provide an IStringServiceManager instance.");
                }

                _Session = session;
                _StrSvcMgr = strSvcMgr;

                // The type must be set before InitializeCommands and Initialize, because both
                // branch on it.
                _EvftType = type;

                InitializeRunTimeFields();
                InitializeCommands();

                // Initialize runs before the session subscription is added, so a property change
                // cannot trigger a second Initialize during construction.
                Initialize();
                // This subscription is removed in Dispose. Without that call the session keeps
                // this view model reachable.
                _Session.PropertyChanged += Session_PropertyChanged;
            }
            else
            {
                InitializeDesignFields();
            }
        }
        #endregion
    }
}
