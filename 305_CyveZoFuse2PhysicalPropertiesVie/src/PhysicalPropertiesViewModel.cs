/*
 * Presents a two-ear physical-properties panel: it builds one SinglePhysicalPropertiesViewModel
 * per ear from the session's active products, then derives panel-wide state from the session,
 * connection and CROS/BiCROS handlers (configuration, technology-level and center-panel
 * visibility, the cloud firmware tooltip, the bimodal side). Initialize builds the side view
 * models and subscribes to host, product, instrument, sign-in and audiogram events. Those events
 * either refresh the firmware state or dispose both sides and run Initialize again. A pause event
 * unsubscribes and freezes the panel until a resume or connection-terminated event rebuilds it on
 * the UI thread. Commands start saves, DFS calibration navigation, reconfiguration,
 * technology-level changes, CROS fitting and copies between ears.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Services;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Automation.Instruments;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{

    public class PhysicalPropertiesViewModel : BaseViewModel, INavigationAware
    {
        #region Private Data
        /// <summary>
        /// Name of the view that CalibrateCommandEx navigates to in the chosen region.
        /// </summary>
        const string DFSCalibrationView = "DFSCalibrationView";
        /// <summary>
        /// Static, so one value is shared by every instance; each constructor call replaces it.
        /// </summary>
        static IFittingFrameWorkAPI _FittingFrameWorkAPI;
        private readonly IPatternFactory _PatternFactory;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IPresentationFactory _PresentationFactory;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIPhysicalPropertiesHandler _PhysicalPropertiesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIReconfigurationHandler _ReconfigurationHandler;
        private readonly IFittingAPIDfsCalibrationHandler _CalibrationHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;
        private readonly IRegionManager _RegionManager;
        private readonly IConnectionInvoker _ConnectionInvoker;
        private readonly ISaveInvoker _SaveInvoker;
        private readonly ILogger _Logger;
        private readonly IConfigMan _ConfigMan;

        /// <summary>
        /// Set while a pause request is active; OnResumeUpdates rebuilds the side view models only
        /// when this is true.
        /// </summary>
        private bool _UpdatesPaused;
        
        private ObjectName _CloudHIFWMismatchInfoIconToolTip;
        private bool _HasCloudHIFirmwareMismatch;
        private SinglePhysicalPropertiesViewModel _RightSinglePhysicalPropertiesViewModel;
        private SinglePhysicalPropertiesViewModel _LeftSinglePhysicalPropertiesViewModel;
        private ObjectName _ReconfigureButtonToolTip;
        private bool _IsConfigurationVisible;
        /// <summary>
        /// When true, hides the configuration area whatever _IsConfigurationVisible holds; it is
        /// read through the IsConfigurationVisible getter.
        /// </summary>
        private bool _IsConfigurationVisibleOverride;
        private bool _IsChangeTechnologyLevelVisible;
        /// <summary>
        /// Ear on which the dedicated-bimodal UI is shown; InitializeBiModalUI sets it to the ear
        /// opposite a dedicated bimodal product, or to None.
        /// </summary>
        private EarSide _UIDedicatedBimodalSide;
        private bool _IsUIDedicatedBimodal;
        #endregion
        
        /// <summary>
        /// ProductStore of the session's active right product; null when no product is active on
        /// that side. Initialize refreshes it.
        /// </summary>
        public IProduct RightProduct { get; set; }
        public IProduct LeftProduct { get; set; }

        public ObjectName CloudHIFWMismatchInfoIconToolTip
        {
            get => _CloudHIFWMismatchInfoIconToolTip;
            set => SetProperty(ref _CloudHIFWMismatchInfoIconToolTip, value);
        }

        public bool HasCloudHIFirmwareMismatch
        {
            get => _HasCloudHIFirmwareMismatch;
            set => SetProperty(ref _HasCloudHIFirmwareMismatch, value);
        }

        public SinglePhysicalPropertiesViewModel RightSinglePhysicalPropertiesViewModel
        {
            get { return _RightSinglePhysicalPropertiesViewModel; }

            set
            {
                SetProperty(ref _RightSinglePhysicalPropertiesViewModel, value);
            }
        }

        public SinglePhysicalPropertiesViewModel LeftSinglePhysicalPropertiesViewModel
        {
            get { return _LeftSinglePhysicalPropertiesViewModel; }

            set
            {
                SetProperty(ref _LeftSinglePhysicalPropertiesViewModel, value);
            }
        }

        /// <summary>
        /// Change notification for this property is raised by name from UpdateCenterPanelStatus,
        /// because it is computed and has no backing field.
        /// </summary>
        public bool IsCenterPanelEnabled
        {
            get
            {
                // With one side connected and the other simulated, the panel is enabled only if
                // both sides are enabled; a missing side view model counts as disabled. In every
                // other session the panel is enabled.
                if (_SessionProperties.IsOneSideConnectedOneSideSimulated())
                {
                    return (RightSinglePhysicalPropertiesViewModel?.IsSideEnabled ?? false) && (LeftSinglePhysicalPropertiesViewModel?.IsSideEnabled ?? false);
                }
                return true;
            }
        }

        /// <summary>
        /// Has no setter and its backing field is written directly, so callers that change it must
        /// raise PropertyChanged themselves, as UpdateCenterPanelStatus does.
        /// </summary>
        public ObjectName ReconfigureButtonToolTip => _ReconfigureButtonToolTip;

        public bool IsConfigurationVisible
        {
            // Example: _IsConfigurationVisible true and the override true give false; the override
            // must be cleared to show the area again.
            get => _IsConfigurationVisible && !IsConfigurationVisibleOverride;
            set => SetProperty(ref _IsConfigurationVisible, value);
        }
        
        public bool IsConfigurationVisibleOverride
        {
            get => _IsConfigurationVisibleOverride;
            set
            {
                // The IsConfigurationVisible getter depends on this flag, so its change is raised
                // here as well; SetProperty only notifies for the override itself.
                SetProperty(ref _IsConfigurationVisibleOverride, value);
                RaisePropertyChanged(nameof(IsConfigurationVisible));
            }
        }

        public bool IsChangeTechnologyLevelVisible
        {
            get => _IsChangeTechnologyLevelVisible;
            set => SetProperty(ref _IsChangeTechnologyLevelVisible, value);
        }

        /// <summary>
        /// True if either ear's options view model reports a dirty calibration; a missing side or
        /// options view model counts as clean.
        /// </summary>
        public bool IsCalibrationDirty => IsRightCalibrateNotNullAndDirty() || IsLeftCalibrateNotNullAndDirty();

        #region ICommand

        public ICommand SaveCommand { get; private set; }
        public ICommand CalibrateDFSCommand { get; private set; }
        public ICommand CopyLeftToRightCommand { get; private set; }
        public ICommand CopyRightToLeftCommand { get; private set; }
        public ICommand ReconfigureCommand { get; private set; }
        public ICommand ChangeTechnologyLevelCommand { get; private set; }
        public ICommand ChangeToCrosCommand { get; private set; }
        

        #endregion
        
        public EarSide UIDedicatedBimodalSide
        {
            get => _UIDedicatedBimodalSide;
            set => SetProperty(ref _UIDedicatedBimodalSide, value);

        }

        public bool IsUIDedicatedBimodal
        {
            get => _IsUIDedicatedBimodal;
            set => SetProperty(ref _IsUIDedicatedBimodal, value);

        }
        #region Constructors

        /// <summary>
        /// All collaborators come from the container; only the framework API is used through
        /// null-conditional access here, and the CROS/BiCROS handler is taken from it, so it is
        /// null when the API is null.
        /// </summary>
        public PhysicalPropertiesViewModel(
            IStringServiceManager stringServiceManager
            , IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler
            , IFittingAPISatisfyHandler satisfyHandler
            , IFittingAPISessionPropertiesHandler sessionProperties
            , IFittingAPIReconfigurationHandler reconfigurationHandler
            , IFittingAPIConnectionHandler connectionHandler
            , IFittingFrameWorkAPI fittingFrameWorkAPI,
            IEventAggregator eventAggregator,ICyveZoDialogService cyvezoDialogService
            , IConfigMan configMan, IRegionManager regionManager, IConnectionInvoker connectionInvoker
            , IFittingAPIDfsCalibrationHandler calibrationHandler
            , ISaveInvoker saveInvoker
            , IPatternFactory patternFactory
            , IComponentFactory componentFactory
            , IPresentationFactory presentationFactory
            , IControlsExtendedFactory controlsExtendedFactory
            , ILogger logger)
            : base(stringServiceManager, cyvezoDialogService)
        {
            // Called first so that string lookups made later in the constructor, such as the
            // reconfigure tooltip, can be resolved.
            AddStrings();

            _EventAggregator = eventAggregator;
            _RegionManager = regionManager;
            _PhysicalPropertiesHandler = physicalPropertiesHandler;
            _SessionProperties = sessionProperties;
            _ReconfigurationHandler = reconfigurationHandler;
            _ConnectionHandler = connectionHandler;
            _CalibrationHandler = calibrationHandler;
            _FittingFrameWorkAPI = fittingFrameWorkAPI;
            _SatisfyHandler = satisfyHandler;
            _CrosBiCrosHandler = _FittingFrameWorkAPI?.CrosBiCrosHandler;
            _PatternFactory = patternFactory;
            _SaveInvoker = saveInvoker;
            _ConnectionInvoker = connectionInvoker;
            _ComponentFactory = componentFactory;
            _PresentationFactory = presentationFactory;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _Logger = logger;
            _ConfigMan = configMan;

            // Commands
            SaveCommand = new AutoCanExecuteCommandWrapper(new AnalyticsDelegateCommand<Action<bool>>(p => SaveCommandEx(p).Await(), CanSaveCommandEx, PhysicalPropertiesAutomationIds.SaveAction));
            // Passes forceCalibrate true, so once the command is enabled it navigates to the
            // calibration view even when neither side is dirty.
            CalibrateDFSCommand = new AutoCanExecuteCommandWrapper(new AnalyticsDelegateCommand(() =>CalibrateCommandEx(true), () => CalibrateCommandCanEx(true), PhysicalPropertiesAutomationIds.CalibrateDFSAction));
            CopyLeftToRightCommand = new AnalyticsDelegateCommand(() => Copy(EarSide.Left), PhysicalPropertiesAutomationIds.CopyLeftAction);
            CopyRightToLeftCommand = new AnalyticsDelegateCommand(() => Copy(EarSide.Right), PhysicalPropertiesAutomationIds.CopyRightAction);
            ReconfigureCommand = new AutoCanExecuteCommandWrapper(new AnalyticsDelegateCommand(() =>OnReconfigure().Await(), CanReconfigure, PhysicalPropertiesAutomationIds.ReconfigureAction));
            // ObservesProperty makes Prism re-query CanChangeTechnologyLevel whenever
            // IsChangeTechnologyLevelVisible raises a change.
            ChangeTechnologyLevelCommand = new AnalyticsDelegateCommand(() => OnChangeTechnologyLevel().Await(), CanChangeTechnologyLevel, PhysicalPropertiesAutomationIds.ChangeTechnologyLevelAction)
                .ObservesProperty(() => IsChangeTechnologyLevelVisible);
            // Sets the tooltip field before the view binds, with no change notification needed at
            // this point.
            SetReconfigureButtonToolTip();
            ChangeToCrosCommand = new AutoCanExecuteCommandWrapper(new AnalyticsDelegateCommand(() => OnChangeToCrosCommand(), CanChangeToCrosCommand, PhysicalPropertiesAutomationIds.ReconfigureAction));

            //Events
            _EventAggregator?.GetEvent<PauseViewModelUpdatesEvent>().Subscribe(OnPauseUpdates);
            // These two subscriptions are made here rather than in SubscribeToEvents, so they stay
            // active while updates are paused and are removed only in Dispose.
            _EventAggregator?.GetEvent<ConnectionTerminatedEvent>().Subscribe(OnResumeUpdates);
        }

        #endregion

        #region Events Handler(s)

        /// <summary>
        /// A pause request with updates not yet paused sets the flag and drops the event
        /// subscriptions. Any other call goes to OnResumeUpdates, which does nothing unless updates
        /// are paused.
        /// </summary>
        private void OnPauseUpdates(bool shouldPauseUpdates)
        {
            if (shouldPauseUpdates && !_UpdatesPaused)
            {
                // The flag is set before unsubscribing; UnsubscribeFromEvents checks
                // IsInitialized, which is still true here, so the handlers really are removed.
                _UpdatesPaused = true;

                // need to unsubscribe from events to prevent initializing behavior
                UnsubscribeFromEvents();
            }
            else
            {
                OnResumeUpdates();
            }
        }

        /// <summary>
        /// Also the handler for ConnectionTerminatedEvent. Both side view models are disposed, and
        /// IsInitialized is cleared so that Initialize will not return early.
        /// </summary>
        private void OnResumeUpdates()
        {
            if (!_UpdatesPaused)
                return;

            _UpdatesPaused = false;

            RemoveSideViewModel(EarSide.Right);
            RemoveSideViewModel(EarSide.Left);

            //Re-initialize the singleViewModels
            IsInitialized = false;
            // Initialize creates view models and raises property changes, so it is marshalled to
            // the dispatcher when this runs on another thread.
            RunOnUIThread(() =>
            {
                Initialize();
            });
        }

        /// <summary>
        /// If the caller is on the dispatcher thread the action runs synchronously. Otherwise it is
        /// queued with BeginInvoke at the given priority and this method returns before it runs. A
        /// null action is ignored.
        /// </summary>
        private void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            if (action == null)
                return;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(action, priority);
            }
        }

        /// <summary>
        /// Returns the session's task for switching the fitting type to CROS; the command's
        /// can-execute check is always true.
        /// </summary>
        private Task OnChangeToCrosCommand()
        {
            return _SessionProperties.SetSessionFittingType(FittingTypes.CROS);
        }

        private bool CanChangeToCrosCommand()
        {
            return true;
        }

        #endregion

        #region Base Class Override(s)

        /// <summary>
        /// Design mode registers the fallback texts in DesignTimeStringIDs; at run time the runtime
        /// string id table is registered instead.
        /// </summary>
        public void AddStrings()
        {
            if (IsInDesignMode)
            {
                AddStrings(typeof (DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof (PhysicalPropertiesRunTimeStringIDs));
            }
        }

        #endregion
        

        #region Commands

        /// <summary>
        /// Waits for the save started by SaveSessionAndCalibrate, then reports success to the
        /// caller's callback, if one was given.
        /// </summary>
        private async Task SaveCommandEx(Action<bool> continuationCallback = null)
        {
            await SaveSessionAndCalibrate();
            continuationCallback?.Invoke(true);
        }

        /// <summary>
        /// Saving is enabled only while the session reports the cloud major firmware version as
        /// supported; the callback argument is not used.
        /// </summary>
        private bool CanSaveCommandEx(Action<bool> continuationCallback = null)
        {
            return _SessionProperties.IsCloudMajorFirmwareVersionSupported();
        }

        /// <summary>
        /// Navigates to calibration only when CalibrateCommandCanEx allows it and a side is dirty.
        /// The callback is invoked with true in every case, including when no navigation happens.
        /// </summary>
        public void Calibrate(Action<bool> continuationCallback = null, bool forceCalibrate = false)
        {
            if (CalibrateCommandCanEx())
            {
                CalibrateCommandEx();
            }

            continuationCallback?.Invoke(true);
        }

        /// <summary>
        /// Navigates if either side has a dirty calibration or the caller forces it. The target
        /// region is MainSystemContent when a TA is in the session, otherwise ShellContent.
        /// </summary>
        private void CalibrateCommandEx(bool forceCalibrate = false)
        {
            if (IsLeftCalibrateNotNullAndDirty() || IsRightCalibrateNotNullAndDirty() || forceCalibrate)
            {

                string region = _SessionProperties.IsTAInSession ? "MainSystemContent" : "ShellContent";
                _RegionManager.NavigateTo(DFSCalibrationView).In(region);
            }
        }

        /// <summary>
        /// All three conditions must hold: some ear is connected, the fitting mode is New, and the
        /// session can be modified. Example: a connected right ear in a New session that cannot be
        /// modified gives false.
        /// </summary>
        private bool CalibrateCommandCanEx(bool forceCalibrate = false)
        {
           bool canCalibrate = false;
           canCalibrate = _SessionProperties.GetConnectedSide() != EarSide.None;
           canCalibrate = canCalibrate && _SessionProperties.Mode == FittingMode.New ? true : false;
           canCalibrate = canCalibrate && _SessionProperties.CanModifySession;
           return canCalibrate;
        }

        /// <summary>
        /// One save request that covers both the database and the DFS calibration.
        /// </summary>
        private Task SaveSessionAndCalibrate()
        {
            return _SaveInvoker.BeginSave(SaveOptions.Database | SaveOptions.SaveDfsCalibration);
        }

        #endregion

        #region private helper methods

        private bool IsLeftCalibrateNotNullAndDirty()
        {
            return (LeftSinglePhysicalPropertiesViewModel != null && LeftSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel != null && LeftSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel.IsCalibrationDirty());
        }

        private bool IsRightCalibrateNotNullAndDirty()
        {
            return (RightSinglePhysicalPropertiesViewModel !=null && RightSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel != null && RightSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel.IsCalibrationDirty());
        }

        /// <summary>
        /// Requires both side view models; the helper receives the source ear together with both
        /// options view models and does the copying. If either side is missing nothing is copied.
        /// </summary>
        private void Copy(EarSide sourceSide)
        {
            if ((LeftSinglePhysicalPropertiesViewModel != null) && (RightSinglePhysicalPropertiesViewModel != null))
            {
                PhysicalPropertiesCopyHelper.Copy(sourceSide,LeftSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel, RightSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel);
            }
        }
        #endregion

        #region Overrides of BaseViewModel

        /// <summary>
        /// Guarded by IsInitialized, so repeated calls do nothing until a reload or resume clears
        /// the flag. Subscriptions are made first and IsInitialized is set last; a later
        /// UnsubscribeFromEvents only works once this flag is true.
        /// </summary>
        public override void Initialize()
        {
            if (IsInitialized)
                return;

            SubscribeToEvents();

            // A side with no active product gets a null product but still gets a side view model,
            // which UpdateCenterPanelStatus relies on when it dereferences both sides.
            RightProduct = _SessionProperties.GetActiveProduct(EarSide.Right)?.ProductStore;
            RightSinglePhysicalPropertiesViewModel = new SinglePhysicalPropertiesViewModel(StringService, _SessionProperties, _PhysicalPropertiesHandler, _EventAggregator, EarSide.Right, RightProduct, _ConnectionHandler, _CalibrationHandler, _PatternFactory, _ComponentFactory, _PresentationFactory, _ControlsExtendedFactory, _CrosBiCrosHandler, _Logger);
            RightSinglePhysicalPropertiesViewModel?.Initialize();
            LeftProduct = _SessionProperties.GetActiveProduct(EarSide.Left)?.ProductStore;
            LeftSinglePhysicalPropertiesViewModel = new SinglePhysicalPropertiesViewModel(StringService, _SessionProperties, _PhysicalPropertiesHandler, _EventAggregator, EarSide.Left, LeftProduct, _ConnectionHandler, _CalibrationHandler, _PatternFactory, _ComponentFactory, _PresentationFactory, _ControlsExtendedFactory, _CrosBiCrosHandler, _Logger);
            LeftSinglePhysicalPropertiesViewModel?.Initialize();
            // These updates read the newly created side view models and products, so they must run
            // after both sides are built.
            UpdateIsConfigurationVisible();
            UpdateIsChangeTechnologyLevelVisible();
            UpdateCenterPanelStatus();
            UpdateCloudHIFWMismatchStatus();
            InitializeAvailableFittingTypes();
            InitializeBiModalUI();

            // Copies the session's modify permission into the base CanModify, which CanReconfigure
            // checks.
            CanModify = _SessionProperties.CanModifySession;
            IsInitialized = true;

        }

        private void InitializeAvailableFittingTypes()
        {
            // if session is binaural and the fitting type is unknown - force it to binaural fit
            if (_SessionProperties.IsBinaural && _SessionProperties.FittingType == FittingTypes.Undefined)
            {
                // Any other combination of binaural state and fitting type is left as it is.
                _SessionProperties.FittingType = FittingTypes.Bilateral;
            }
        }

        /// <summary>
        /// The side is reset to None on every initialization. Only non-binaural sessions are
        /// examined: a dedicated bimodal right product puts the bimodal UI on the left ear, and a
        /// left one puts it on the right. The left check runs second, so when both products exist
        /// its result overwrites IsUIDedicatedBimodal.
        /// </summary>
        private void InitializeBiModalUI()
        {
            UIDedicatedBimodalSide = EarSide.None;

            if (!_SessionProperties.IsBinaural)
            {
                if (RightProduct != null)
                {
                    if (IsUIDedicatedBimodal = RightProduct.IsBimodalDedicatedProduct())
                    {
                        UIDedicatedBimodalSide = EarSide.Left;
                    }
                }
                if (LeftProduct != null)
                {
                    if (IsUIDedicatedBimodal = LeftProduct.IsBimodalDedicatedProduct())
                    {
                        UIDedicatedBimodalSide = EarSide.Right;
                    }
                }
            }
        }

        /// <summary>
        /// The tooltip is rebuilt only when a mismatch is reported; with no mismatch, only the flag
        /// changes.
        /// </summary>
        private void UpdateCloudHIFWMismatchStatus()
        {
            HasCloudHIFirmwareMismatch = _SessionProperties.HasCloudFWVersionMismatch();
            if (HasCloudHIFirmwareMismatch)
            {
                SetFWMismatchInfoTooltip();
            }
        }

        /// <summary>
        /// Builds the tooltip only for a single-ear mismatch; for any other side value the previous
        /// tooltip is kept.
        /// </summary>
        private void SetFWMismatchInfoTooltip()
        {
            if (HasCloudHIFirmwareMismatch)
            {
                var mismatchSide =  _SessionProperties.GetDisplayCloudHIFirmwareMismatchSide();
                if (mismatchSide.IsMonaural())
                {
                    // The cloud version is read for the mismatching ear, and the device version
                    // for the same ear.
                    var cloudFwVersion = mismatchSide == EarSide.Left ? _SessionProperties.LeftCloudHIFirmwareVersion : _SessionProperties.RightCloudHIFirmwareVersion;
                    var deviceFWVersion = _SessionProperties.GetDeviceFirmwareVersion(mismatchSide);

                    string sep = @" ";
                    string nwl = Environment.NewLine;
                    // Tooltip layout: message, line break, new-version label, space, the higher of
                    // the two versions, line break, current-version label, space, the lower one.
                    // An id of -1 wraps each version text as a literal ObjectName.
                    CloudHIFWMismatchInfoIconToolTip = GetString(
                        GetString(RunTimeStringIDs.CloudHIFWMismatchInfoTooltip),
                        nwl,
                        GetString(RunTimeStringIDs.NewVersion),
                        sep,
                        new ObjectName(-1, _SessionProperties.GetMaximumFirmwareVersion(cloudFwVersion, deviceFWVersion).ToString()),
                        nwl,
                        GetString(RunTimeStringIDs.CurrentVersion),
                        sep,
                        new ObjectName(-1, _SessionProperties.GetMinimumFirmwareVersion(cloudFwVersion, deviceFWVersion).ToString())
                    );
                }
            }
        }

        /// <summary>
        /// Signing in or out can change the cloud firmware data, so the mismatch state is
        /// recomputed.
        /// </summary>
        private void OnUserSignedOutEventEvent(bool obj)
        {
            UpdateCloudHIFWMismatchStatus();
        }

        private void OnUserSignedInEventEvent(bool obj)
        {
            UpdateCloudHIFWMismatchStatus();
        }

        /// <summary>
        /// Instrument reads, host load completion and product activation all rebuild both sides
        /// from the current session.
        /// </summary>
        private void OnInstrumentReadCompletedEvent(EventArgs eventArgs)
        {
            ReloadPhysicalProperties();
        }

        private void OnHostLoadCompletedEvent(EventArgs eventArgs)
        {
            ReloadPhysicalProperties();
        }

        private void OnProductActivatedEvent(EventArgs<EarSide> eventArgs)
        {
            ReloadPhysicalProperties();
        }

        /// <summary>
        /// Unsubscribing must happen before IsInitialized is cleared, because UnsubscribeFromEvents
        /// returns early once the flag is false. Without this step, Initialize would add a second
        /// set of subscriptions on top of the old ones.
        /// </summary>
        private void ReloadPhysicalProperties()
        {
            RemoveSideViewModel(EarSide.Right);
            RemoveSideViewModel(EarSide.Left);
            
            UnsubscribeFromEvents();

            IsInitialized = false;
            Initialize();
        }

        /// <summary>
        /// ContainsSide lets a combined ear value remove both sides in one call. Each removed view
        /// model is disposed before its property is set to null, which also raises a change for the
        /// view.
        /// </summary>
        private void RemoveSideViewModel(EarSide earSide)
        {
            if (earSide.ContainsSide(EarSide.Right))
            {
                if (RightSinglePhysicalPropertiesViewModel != null)
                {
                    RightSinglePhysicalPropertiesViewModel.Dispose();
                    RightSinglePhysicalPropertiesViewModel = null;
                }
            }
            if (earSide.ContainsSide(EarSide.Left))
            {
                if (LeftSinglePhysicalPropertiesViewModel != null)
                {
                    LeftSinglePhysicalPropertiesViewModel.Dispose();
                    LeftSinglePhysicalPropertiesViewModel = null;
                }
            }
        }

        private void UpdateIsConfigurationVisible()
        {
            // Visible when at least one ear has a product that is not a custom device. Example:
            // right custom and left standard gives true; both null gives false.
            IsConfigurationVisible = (RightProduct != null && !RightProduct.IsCustomDevice()) || (LeftProduct != null && !LeftProduct.IsCustomDevice());
        }

        private void UpdateIsChangeTechnologyLevelVisible()
        {
            // The selectable ear is the connected side with the flex-device ear and then the
            // CROS/BiCROS transmitter ear removed.
            var connectedSide = _ConnectionHandler.ConnectedSide;
            var flexEarSide = _ConnectionHandler.GetFlexDeviceSide();
            var txSide = _CrosBiCrosHandler.DetermineTxSide();
            var selectableEar = connectedSide.ReturnExcluding(flexEarSide).ReturnExcluding(txSide);

            //TAAS-4647 - Scenario TAAS-4359-3.8 : Turn off the "Change Technology Level" button from the connect panel.
            //Note : Changing the technology in nomral fitting is not supported right now, but it is supported in bimodal(Dedicated and customization) fittings.
            //If this button is enabled then we have to show the bimodal dialog also for the devices.
            if (!_SessionProperties.CanModifySession || connectedSide.IsNoEars() || (_SessionProperties.IsOneSideConnectedOneSideSimulated() && txSide.IsNoEars() || selectableEar.IsMonaural()))
            {
                // Hidden when the session cannot be modified, no ear is connected, a
                // one-connected/one-simulated session has no transmitter side, or exactly one
                // selectable ear remains; && binds tighter than ||, so the last test applies in
                // every session.
                IsChangeTechnologyLevelVisible = false;
                return;
            }
            // Otherwise the button shows only when the connected side includes the flex-device ear
            // and some connected flex device exists.
            IsChangeTechnologyLevelVisible = _ConnectionHandler.ConnectedSide.ContainsSide(flexEarSide) && _ConnectionHandler.IsAnyConnectedFlexDevice();
        }

        private bool CanChangeTechnologyLevel()
        {
            return IsChangeTechnologyLevelVisible;
        }

        /// <summary>
        /// Both side view models are dereferenced without null checks in the first branch, so this
        /// must be called only after Initialize has created them.
        /// </summary>
        private void UpdateCenterPanelStatus()
        {
            if (_SessionProperties?.IsOneSideConnectedOneSideSimulated() ?? false)
            {
                // In a one-connected/one-simulated session, only the side that is actually
                // connected stays enabled.
                LeftSinglePhysicalPropertiesViewModel.IsSideEnabled = _ConnectionHandler?.ConnectedSide.ContainsSide(EarSide.Left) ?? false;
                RightSinglePhysicalPropertiesViewModel.IsSideEnabled = _ConnectionHandler?.ConnectedSide.ContainsSide(EarSide.Right) ?? false;
            }
            // A side without an active product has its options hidden.
            if (RightProduct == null)
            {
                if(RightSinglePhysicalPropertiesViewModel?.PhysicalPropertiesOptionsSideViewModel != null)
                    RightSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel.OptionsVisible = false;
            }
            if (LeftProduct == null)
            {
                if (LeftSinglePhysicalPropertiesViewModel?.PhysicalPropertiesOptionsSideViewModel != null)
                    LeftSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel.OptionsVisible = false;
            }
            // The reconfigure tooltip is refreshed and announced only for detectable-receiver
            // sessions that are connected.
            if (HasDetectableReceiverProduct())
            {
                if (_ConnectionHandler?.IsConnected ?? false)
                {
                    SetReconfigureButtonToolTip();
                    RaisePropertyChanged(nameof(ReconfigureButtonToolTip));
                }
            }
            RaisePropertyChanged("IsCenterPanelEnabled");
        }

        /// <summary>
        /// Reconfigure is allowed only when all of these hold: connected, CanModify set, no
        /// detectable receiver, at least one active product can be reconfigured, and the session is
        /// not one-connected/one-simulated. The final result is the session's modify permission.
        /// </summary>
        private bool CanReconfigure()
        {
            if ((_ConnectionHandler?.IsConnected ?? false) && CanModify &&
                !HasDetectableReceiverProduct())
            {
                if ((_SessionProperties?.RightActiveProduct?.CanBeReconfigured ?? false) ||
                    (_SessionProperties?.LeftActiveProduct?.CanBeReconfigured ?? false))
                {
                    if (!_SessionProperties.IsOneSideConnectedOneSideSimulated())
                    {
                        return _SessionProperties.CanModifySession;
                    }
                }
            }

            return false;
        }

        private bool HasDetectableReceiverProduct()
        {
            return _SessionProperties?.IsDetectableReceiverSupported ?? false;
        }

        /// <summary>
        /// The DFS calibration recommendation is cleared before reconfiguration starts. The invoker
        /// is resolved from the Prism container at call time, not injected.
        /// </summary>
        private Task OnReconfigure()
        {
            _CalibrationHandler.IsDFSCalibrationRecommended = false;

            IReconfigurationInvoker reconfigurationInvoker = ContainerLocator.Container.Resolve<IReconfigurationInvoker>();
            return reconfigurationInvoker.BeginReconfiguration();
        }

        private Task OnChangeTechnologyLevel()
        {
            return _ConnectionInvoker.BeginChangeTechnologyLevel();
        }

        /// <summary>
        /// The tooltip text is set only for a connected detectable-receiver session; in every other
        /// case the field is cleared to null.
        /// </summary>
        private void SetReconfigureButtonToolTip()
        {
            if (HasDetectableReceiverProduct() && (_ConnectionHandler?.IsConnected ?? false))
            {
                _ReconfigureButtonToolTip = GetString("10545");
                return;
            }
            _ReconfigureButtonToolTip = null;
        }

        /// <summary>
        /// Each event is paired with a removal in UnsubscribeFromEvents; adding a subscription here
        /// needs the matching Unsubscribe there.
        /// </summary>
        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<HostLoadCompletedEvent>()?.Subscribe(OnHostLoadCompletedEvent);
            _EventAggregator.GetEvent<ProductActivatedEvent>()?.Subscribe(OnProductActivatedEvent);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Subscribe(OnInstrumentReadCompletedEvent);
            _EventAggregator.GetEvent<UserSignedInEvent>()?.Subscribe(OnUserSignedInEventEvent);
            _EventAggregator.GetEvent<UserSignedOutEvent>()?.Subscribe(OnUserSignedOutEventEvent);
            _EventAggregator.GetEvent<SessionAudiogramChangedEvent>()?.Subscribe(OnSessionAudiogramChanged);
        }

        private void OnSessionAudiogramChanged(EventArgs<EarSide> obj)
        {
            // Audiogram changes that happen while a device is being read are ignored, and the
            // reload is left to the instrument-read event.
            if (!_SessionProperties.IsReadingDevice)
            {
                ReloadPhysicalProperties();
            }
        }

        /// <summary>
        /// Returns early when not initialized, so callers must unsubscribe before clearing
        /// IsInitialized.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (!IsInitialized)
                return;

            _EventAggregator.GetEvent<HostLoadCompletedEvent>()?.Unsubscribe(OnHostLoadCompletedEvent);
            _EventAggregator.GetEvent<ProductActivatedEvent>()?.Unsubscribe(OnProductActivatedEvent);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Unsubscribe(OnInstrumentReadCompletedEvent);
            _EventAggregator.GetEvent<UserSignedInEvent>()?.Unsubscribe(OnUserSignedInEventEvent);
            _EventAggregator.GetEvent<UserSignedOutEvent>()?.Unsubscribe(OnUserSignedOutEventEvent);
            _EventAggregator.GetEvent<SessionAudiogramChangedEvent>()?.Unsubscribe(OnSessionAudiogramChanged);
        }

        /// <summary>
        /// The as-casts yield null for commands that are not wrappers, so Dispose is called only on
        /// wrapper instances.
        /// </summary>
        private void DiscardCommands()
        {
            (SaveCommand as AutoCanExecuteCommandWrapper)?.Dispose();
            (CalibrateDFSCommand as AutoCanExecuteCommandWrapper)?.Dispose();
            (ReconfigureCommand as AutoCanExecuteCommandWrapper)?.Dispose();
        }
        
        /// <summary>
        /// Key-and-text pairs registered by AddStrings in design mode; -1 marks each text as a
        /// literal, not a string-service id.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Title = new Tuple<string, ObjectName>("Title", new ObjectName(-1, "Physical Properties"));
            public static readonly Tuple<string, ObjectName> Message = new Tuple<string, ObjectName>("Message", new ObjectName(-1, "Choose vent, dome, and tube sizes."));
            public static readonly Tuple<string, ObjectName> CalibrateDFS =  new Tuple<string, ObjectName>("CalibrateDFS", new ObjectName(-1, "Calibrate DFS"));
            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>("RightEar", new ObjectName(-1, "Right Ear"));
            public static readonly Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>("LeftEar", new ObjectName(-1, "Left Ear"));
            public static readonly Tuple<string, ObjectName> Copy =  new Tuple<string, ObjectName>("Copy", new ObjectName(-1, "Copy"));
            public static readonly Tuple<string, ObjectName> OK =  new Tuple<string, ObjectName>("OK", new ObjectName(-1, "OK"));
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Cancel"));
            public static readonly Tuple<string, ObjectName> PhysicalPropertiesInfo = new Tuple<string, ObjectName>("PhysicalPropertiesInfo", new ObjectName(-1, "Selecting a vent or dome option does not change the acoustic performance of the instrument receiver. The vent effect shown in the gain screen is an estimate of the output in the ear."));
        }

        /// <summary>
        /// Order matters here: the side view models are disposed first, then the commands, then the
        /// Initialize subscriptions while IsInitialized is still set, and last the pause/terminate
        /// subscriptions from the constructor.
        /// </summary>
        public override void Dispose()
        {
            if (RightSinglePhysicalPropertiesViewModel != null)
            {
                RightSinglePhysicalPropertiesViewModel.Dispose();
                RightSinglePhysicalPropertiesViewModel = null;
            }
            if (LeftSinglePhysicalPropertiesViewModel != null)
            {
                LeftSinglePhysicalPropertiesViewModel.Dispose();
                LeftSinglePhysicalPropertiesViewModel = null;
            }
            DiscardCommands();
            UnsubscribeFromEvents();

            _EventAggregator?.GetEvent<PauseViewModelUpdatesEvent>().Unsubscribe(OnPauseUpdates);
            _EventAggregator?.GetEvent<ConnectionTerminatedEvent>().Unsubscribe(OnResumeUpdates);

            base.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region INavigationAware Implementation

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Returning true lets Prism reuse this existing instance for every navigation request to
        /// the view, rather than creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion

        #region Private Static RunTimeStringIDs Structure
        /// <summary>
        /// String-service ids passed to GetString; the values are opaque keys, resolved through the
        /// registered string tables.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string CalibrationRequiredForMaRIEMessage = "10455";
            public const string CalibrRequiredMaRIETitle = "10485";
            public const string CloudHIFWMismatchInfoTooltip = "10670";
            public const string CurrentVersion = "8903";
            public const string NewVersion = "10674";
            public const string Yes = "7572";
            public const string No = "7573";
            public const string BiModalInstrument = "11410";

        }
        #endregion

    }
}
