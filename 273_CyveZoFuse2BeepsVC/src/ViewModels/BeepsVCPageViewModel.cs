/*
 * Drives a device-controls page. It decides which navigation items (Accessories, Manual Controls,
 * Standard Beeps) are enabled from the active products on each side, and tracks whether the cloud
 * firmware major version is supported, which gates the Save command and fills a tooltip.
 * Initialize subscribes to event-aggregator events, and almost every handler runs RefreshControls.
 * That method first refreshes cloud firmware data, then accessories availability, then
 * manual-controls availability. A connection request can be deferred with an instance flag until
 * host loading finishes, and is limited by a static flag that Dispose resets along with all
 * subscriptions.
 */
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse3.Automation.Instruments;
using EventArgs = System.EventArgs;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public class BeepsVCPageViewModel : BaseViewModel, INavigationAware
    {
        #region Private fields

        private const string REM_MEASUREMENT_MENU_ITEM = "miRemMeasurement";
        private const string REM_OPEN_LEFT_MENU_ITEM = "miRemOpenLeft";
        private const string REM_OPEN_Right_MENU_ITEM = "miRemOpenRight";
        private const string DFSCalibrationView = "DFSCalibrationView";

        /// <summary>
        /// Static, so it is shared by every instance. AttemptConnection sets it, so
        /// RequestConnectionEvent is published once until some instance's Dispose clears it again.
        /// </summary>
        private static bool _IsConnectionAlreadyAttempted;

        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIFeaturesHandler _FittingApiFeaturesHandler;
        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly DRANOZA.Fitting.Preferences.IPreferenceService _PreferenceService;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly ISyneNia _SyneNia;
        private readonly IMenuService _MenuService;
        private readonly ISystemStateService _SystemStateService;
        private readonly ICloudServices _CloudServices;

        /// <summary>
        /// Set when a connection is wanted while the host is still loading. OnHostLoadCompleted
        /// clears it and then makes the attempt.
        /// </summary>
        private bool _RequestConnectionAfterHostLoadCompleted;

        #endregion Private fields

        #region Public properties

        /// <summary>
        /// Only assigned while the version is unsupported. When support returns, the tooltip keeps
        /// its last text.
        /// </summary>
        private ObjectName _CloudMajorFirmwareVersionNotSupportedToolTip;

        public ObjectName CloudMajorFirmwareVersionNotSupportedToolTip
        {
            get => _CloudMajorFirmwareVersionNotSupportedToolTip;
            set => SetProperty(ref _CloudMajorFirmwareVersionNotSupportedToolTip, value);
        }

        private bool _IsCloudMajorFirmwareVersionSupported;

        /// <summary>
        /// SaveCommand observes this property, so every change re-queries CanSave. It starts false,
        /// so Save stays disabled until RefreshCloudMajorFirmwareVersion sets it.
        /// </summary>
        public bool IsCloudMajorFirmwareVersionSupported
        {
            get => _IsCloudMajorFirmwareVersionSupported;
            set => SetProperty(ref _IsCloudMajorFirmwareVersionSupported, value);
        }

        public ICommand SaveCommand { get; private set; }

        public ObservableCollection<CyveZoMenuItem> MenuItems { get; set; }

        public ObservableCollection<NavigationItem> NavigationItems { get; set; }

        private bool _CanNavigate;

        /// <summary>
        /// Set to true by OnModulesLoadedEvent, either from the constructor or from
        /// ModulesLoadedEvent. Nothing in this class sets it back to false.
        /// </summary>
        public bool CanNavigate
        {
            get => _CanNavigate;
            set => SetProperty(ref _CanNavigate, value);
        }

        #endregion Public properties

        #region Constructors

        public BeepsVCPageViewModel(IRegionManager regionManager,
                                   IEventAggregator eventAggregator,
                                   IFittingAPIFeaturesHandler fittingApiFeaturesHandler,
                                   IStringServiceManager stringServiceManager,
                                   IFittingAPISessionPropertiesHandler session,
                                   ICyveZoDialogService cyvezoDialogService,
                                   ICyveZoLogger logger,
                                   DRANOZA.Fitting.Preferences.IPreferenceService preferenceService,
                                   ISyneNia syneNia,
                                   IFittingAPIHostHandler hostHandler,
                                   IMenuService menuService,
                                   ISystemStateService systemStateService,
                                   IModuleCatalog moduleCatalog,
                                   ICloudServices cloudServices)
            : base(stringServiceManager, cyvezoDialogService)
        {
            _PreferenceService = preferenceService;
            _Logger = logger;
            _EventAggregator = eventAggregator;
            _FittingApiFeaturesHandler = fittingApiFeaturesHandler;
            _RegionManager = regionManager;
            _SessionHandler = session;
            _HostHandler = hostHandler;
            _SyneNia = syneNia;
            _MenuService = menuService;
            _SystemStateService = systemStateService;
            _CloudServices = cloudServices;
            NavigationItems = new ObservableCollection<NavigationItem>(syneNia.GetNavigationItems("DeviceControls"));
            // The command's execute and can-execute both hang on the firmware flag.
            // ObservesProperty raises CanExecuteChanged whenever
            // IsCloudMajorFirmwareVersionSupported changes, so the Save button updates without
            // manual notification.
            SaveCommand = new AnalyticsDelegateCommand(()=> Save().Await(), CanSave, BeepsVCAutomationIds.SaveAction, Category.Action)
                              .ObservesProperty(() => IsCloudMajorFirmwareVersionSupported);

            InitializeStrings();
            // Read once at construction. Later changes to the session's modify permission are not
            // picked up here.
            CanModify = _SessionHandler.CanModifySession;
            // Covers modules that finished loading before Initialize subscribes to
            // ModulesLoadedEvent. Without this check, CanNavigate would wait for an event that may
            // already have been raised.
            if(moduleCatalog is CyveZoModuleConfigurationCatalog catalog && catalog.AreAllModulesLoaded)
            {
                OnModulesLoadedEvent(null);
            }
        }
        #endregion Constructors

        private void InitializeStrings()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }

        /// <summary>
        /// LowBatteryDetected and ContinueSaving are static readonly fields rather than const. They
        /// are not compile-time constants, so they cannot be used in switch case labels or
        /// attribute arguments.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public const string AutoREM = "6079";
            public const string Done = "7771";
            public const string SaveClose = "7772";
            public const string Next = "7773";
            public const string Cancel = "2190";
            public const string REMeasurement = "2826";
            public const string OpenLeftEar = "2827";
            public const string OpenRightEar = "2828";
            public const string Calibrate = "7816";
            public const string Save = "2184";
            public const string Tools = "2962";
            public const string Accessories = "9557";
            public const string ManageAccessories = "5455";
            public const string ConnectPromptTitle = "9634";
            public const string DoYouWantToConnect = "9632";
            public const string No = "841";
            public const string Yes = "843";
            public const string LinkTSGSettings = "9545";
            public const string CalibrationRequiredForMaRIEMessage = "10455";
            public const string RecalibrationRecommendedMessage = "10474";
            public const string CalibrRequiredMaRIETitle = "10485";
            public const string CloudMajorFirmwareVersionNotSupportedInfo = "10749";
            public const string CurrentFirmwareVersion = "10748";
            public const string NewFirmwareVersion = "10747";

            public static readonly string LowBatteryDetected = "4024";
            public static readonly string ContinueSaving = "9938"; 
        }

        /// <inheritdoc />
        public override void Initialize()
        {
            // The guard keeps a second Initialize call from subscribing again, which would make
            // every handler run twice per event. Dispose clears IsInitialized, so a disposed
            // instance can be initialized again.
            if(!IsInitialized)
            {
                base.Initialize();

                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChangedEvent);
                _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(OnConnectionEstablished);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);
                _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(ProductCleared);
                _EventAggregator.GetEvent<ReceiverAcceptedEvent>().Subscribe(OnAcceptedReceiverSetEvent);
                _EventAggregator.GetEvent<UserSignedInEvent>().Subscribe(OnUserSignedIn);
                _EventAggregator.GetEvent<UserSignedOutEvent>().Subscribe(OnUserSignedOut);
                _EventAggregator.GetEvent<ModulesLoadedEvent>()?.Subscribe(OnModulesLoadedEvent);
                _EventAggregator.GetEvent<ReadStatusChangedEvent>()?.Subscribe(OnReadStatusChanged);
                IsInitialized = true;
            }
        }

        /// <inheritdoc />
        public override async Task InitializeAsync()
        {
            // ConfigureAwait(true) keeps the continuation on the captured context, because
            // RefreshControls then sets bound properties and navigation items.
            await base.InitializeAsync().ConfigureAwait(true);
            await RefreshControls();
        }


        /// <summary>
        /// A side counts as wireless only when its active product exists and reports IsWireless.
        /// Example: left wired and right empty gives isWireless false, so Accessories is disabled.
        /// If Accessories was selected, the selection first moves to ManualControls and its
        /// NavigateCommand runs. That way the content does not stay on a page whose item is now
        /// disabled.
        /// </summary>
        private void SetAccessoriesNavigationAvailability()
        {
            bool isWireless = _SessionHandler.RightActiveProduct?.IsWireless == true ||
                            _SessionHandler.LeftActiveProduct?.IsWireless == true;
            var accessoriesNavItem = _SyneNia.GetNavigationItem("Accessories");
            if(accessoriesNavItem is not null)
            {
                if(!isWireless)
                {
                    _Logger.Log("Accessories not supported for non wireless products, disabling Accessories NavigationItem", Category.Information);
                    if(accessoriesNavItem.IsSelected)
                    {
                        var manualControlsNavItem = _SyneNia.GetNavigationItem("ManualControls");
                        if(manualControlsNavItem is not null)
                        {
                            manualControlsNavItem.IsSelected = true;
                            manualControlsNavItem.NavigateCommand?.Execute(null);
                        }
                        // Deselected only after the replacement item is selected and navigated, so
                        // a selection is in place while the switch happens.
                        accessoriesNavItem.IsSelected = false;
                    }
                    accessoriesNavItem.IsEnabled = false;
                    accessoriesNavItem.IsFeatureDisabled = true;
                }
                else
                {
                    _Logger.Log("Accessories supported, adding Accessories NavigationItem", Category.Information);
                    accessoriesNavItem.IsEnabled = true;
                    accessoriesNavItem.IsFeatureDisabled = false;
                }
            }
            else
            {
                _Logger.Log("DeviceControlsMainContentRegion region does not exist", Category.Information);
            }
        }

        /// <summary>
        /// When the product has manual-control features, the item is only enabled and no navigation
        /// happens. Otherwise Manual Controls is disabled and deselected, StandardBeeps is
        /// selected, and StandardBeepsView is navigated into DeviceControlsContentRegion. The
        /// navigation is skipped when the StandardBeeps item is missing.
        /// </summary>
        private async Task SetManualControlsAndStandardBeepsNavigationsAvailability()
        {
            var navControl = _SyneNia.GetNavigationItem("ManualControls");

            bool hiHasManualControlFeatures = await HiHasManualControlFeatures();
            if(hiHasManualControlFeatures)
            {
                _Logger.Log("Manual Controls are supported, enabling Manual Controls NavigationItem", Category.Information);
                if(navControl is not null)
                {
                    navControl.IsEnabled = true;
                    navControl.IsFeatureDisabled = false;
                }
            }
            else
            {
                _Logger.Log("Manual Controls not supported, disabling Manual Controls NavigationItem and navigate to Standard Beeps", Category.Information);
                if(navControl is not null)
                {
                    navControl.IsEnabled = false;
                    navControl.IsFeatureDisabled = true;
                    navControl.IsSelected = false;
                }
                // The same local is reused, so from here navControl refers to the StandardBeeps
                // item.
                navControl = _SyneNia.GetNavigationItem("StandardBeeps");
                if(navControl is not null)
                {
                    navControl.IsSelected = true;
                    _RegionManager.NavigateTo("StandardBeepsView").In("DeviceControlsContentRegion");
                }
            }
        }

        /// <summary>
        /// For a binaural side it asks Left and then Right. The || short-circuits, so Right is not
        /// queried when Left already qualifies. A single side qualifies when it has an active
        /// product and any one of: the VC device option, at least one melody feature, or a
        /// multi-button feature whose ID is "Os.WirelessMode". Example: left has no product (false)
        /// and right has melody features (true), so the result is true.
        /// </summary>
        private async Task<bool> HiHasManualControlFeatures(EarSide side = EarSide.Both)
        {
            if(side.IsBinaural())
            {
                return await HiHasManualControlFeatures(EarSide.Left) ||
                       await HiHasManualControlFeatures(EarSide.Right);
            }

            var ap = _SessionHandler.GetActiveProduct(side);
            if(ap is not null)
            {
                var hasVolumeControl = ap.HasDeviceOption(DeviceOptions.VC);
                var hasStandardBeeps = _FittingApiFeaturesHandler.GetMelodyFeatures(side)?.Any() == true;
                var multiButtons = _FittingApiFeaturesHandler.GetMultiButtonFeatures(side);
                // Count > 0 gives the same answer as Any.
                var hasWirelessMode = multiButtons.Count(x => x.FeatureID == "Os.WirelessMode") > 0;

                return hasVolumeControl || hasStandardBeeps || hasWirelessMode;
            }
            return false;
        }

        /// <summary>
        /// Navigates ManualControlsView into DeviceControlsMainContentRegion only when all three
        /// conditions hold: DeviceControls is selected, Accessories is disabled, and ManualControls
        /// is selected. If any navigation item is missing, it does nothing.
        /// </summary>
        private void NavigateToManualControls()
        {
            var deviceControlNavItem = _SyneNia.GetNavigationItem("DeviceControls");
            if(deviceControlNavItem is not null && deviceControlNavItem.IsSelected)
            {
                var accessoriesNavItem = _SyneNia.GetNavigationItem("Accessories");
                if(accessoriesNavItem is not null && !accessoriesNavItem.IsEnabled)
                {
                    var manualControlsNavItem = _SyneNia.GetNavigationItem("ManualControls");
                    if(manualControlsNavItem is not null && manualControlsNavItem.IsSelected)
                    {
                        _RegionManager.NavigateTo("ManualControlsView").In("DeviceControlsMainContentRegion");
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the availability of controls in the view
        /// </summary>
        /// <returns></returns>
        private async Task RefreshControls()
        {
            // Firmware data comes first, so the Save state and tooltip are current before the
            // navigation items are recomputed. Each step is awaited in turn.
            await RefreshCloudMajorFirmwareVersion();
            SetAccessoriesNavigationAvailability();
            await SetManualControlsAndStandardBeepsNavigationsAvailability();
        }

        /// <summary>
        /// Does nothing while the version is supported. For one unsupported side, the tooltip is
        /// built from several parts: the info string (10749), a blank line, the version that
        /// GetMaximumFirmwareVersion picks from the cloud and device versions under string 10747,
        /// and the one GetMinimumFirmwareVersion picks under string 10748. For both sides, only the
        /// info string is used. If the side is neither monaural nor binaural, the tooltip is left
        /// unchanged.
        /// </summary>
        private void SetCloudMajorFirmwareVersionNotSupportedTooltip()
        {
            if(!IsCloudMajorFirmwareVersionSupported)
            {
                var unsupportedFirmwareVersionSide = _SessionHandler.GetCloudMajorFirmwareVersionNotSupportedSide();
                if(unsupportedFirmwareVersionSide.IsMonaural())
                {
                    // Only a single side reaches here, so anything other than Left takes the
                    // right-side cloud version.
                    var cloudHIFirmwareVersion = unsupportedFirmwareVersionSide == EarSide.Left
                                                ? _SessionHandler.LeftCloudHIFirmwareVersion
                                                : _SessionHandler.RightCloudHIFirmwareVersion;
                    var firmwareVersion = _SessionHandler.GetDeviceFirmwareVersion(unsupportedFirmwareVersionSide);

                    var seperator = " ";
                    var newline = Environment.NewLine;
                    
                    // Two newlines in a row put a blank line between the message and the two
                    // version lines.
                    CloudMajorFirmwareVersionNotSupportedToolTip = GetString(
                         GetString("10749"),
                         newline,
                         newline,
                         GetString("10747"), seperator, new ObjectName(-1, _SessionHandler.GetMaximumFirmwareVersion(cloudHIFirmwareVersion, firmwareVersion).ToString()), newline,
                         GetString("10748"), seperator, new ObjectName(-1, _SessionHandler.GetMinimumFirmwareVersion(cloudHIFirmwareVersion, firmwareVersion).ToString()));
                }
                else if(unsupportedFirmwareVersionSide.IsBinaural())
                {
                    CloudMajorFirmwareVersionNotSupportedToolTip = GetString("10749");
                }
            }
        }

        /// <summary>
        /// Re-evaluates only the navigation items on each navigation. The cloud firmware refresh
        /// that RefreshControls also does is not run here.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            SetAccessoriesNavigationAvailability();
            SetManualControlsAndStandardBeepsNavigationsAvailability().Await();
        }

        /// <summary>
        /// Handles the navigation of the page connection preference logic
        /// </summary>
        private void HandleFittingPageConnectionPreference()
        {
            // Acts only when no TA is in the session, the session is in Normal mode, and the
            // stored "NavigatingToFitting" preference equals "ConnectHI". A null preference value
            // falls through without any action.
            if(!_SessionHandler.IsTAInSession)
            {
                var navigatingToFitting = _PreferenceService.GetValue<string>("NavigatingToFitting");

                if(navigatingToFitting is not null && _SessionHandler.Mode == FittingMode.Normal &&
                    navigatingToFitting == "ConnectHI")
                {
                    // While the host is loading, the request is parked in the flag.
                    // OnHostLoadCompleted then performs it.
                    if(_HostHandler.IsHostLoading)
                    {
                        // connect once host load is completed
                        _RequestConnectionAfterHostLoadCompleted = true;
                    }
                    else
                    {
                        AttemptConnection();
                    }
                }
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses this instance for every navigation to the view instead
            // of creating a new one.
            return true; // default implementatation from Prism
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private bool IsCloudSession()
        {
            // A null session handler yields false rather than throwing.
            return _SessionHandler?.CanSaveFittingToCloud() ?? false;
        }

        private bool IsUserSignedIn
        {
            get { return _SessionHandler?.IsUserSignedIn ?? false; }
        }

        /// <summary>
        /// A null product or null product store returns false, meaning not reported as unsupported.
        /// Otherwise it returns true when the product is not wireless, or when SupportedAccessories
        /// is null or empty. Example: a wireless product with an empty list gives true.
        /// </summary>
        private bool AccessoriesNotSupported(IActiveProduct ap)
        {
            if(ap is null || ap.ProductStore is null)
            {
                return false;
            }
            return !ap.IsWireless || (ap.ProductStore.SupportedAccessories is null || !(ap.ProductStore.SupportedAccessories.Count > 0));
        }

        /// <summary>
        /// The argument is ignored, which is why the constructor can pass null.
        /// </summary>
        private void OnModulesLoadedEvent(object obj)
        {
            CanNavigate = true;
        }

        /// <summary>
        /// Refreshes only when the second tuple item has a value and the third is true. The first
        /// item is never read.
        /// </summary>
        private void OnReadStatusChanged(Tuple<object, int?, bool> args)
        {
            if(args is not null)
            {
                if(args.Item2.HasValue && args.Item3)
                {
                    RefreshCloudMajorFirmwareVersion().Await();
                }
            }
        }

        /// <summary>
        /// Cloud versions are stored in the session first, so IsCloudMajorFirmwareVersionSupported
        /// evaluates the fresh values. The tooltip is built last because it reads the flag just
        /// set.
        /// </summary>
        private async Task RefreshCloudMajorFirmwareVersion()
        {
            await SetCloudHIFirmwareVersionsAsync();
            IsCloudMajorFirmwareVersionSupported = _SessionHandler.IsCloudMajorFirmwareVersionSupported();
            SetCloudMajorFirmwareVersionNotSupportedTooltip();
        }

        /// <summary> 
        /// Reads the cloud firmware versions of the last fitted instruments and stores them in the session.
        /// </summary> 
        public async Task SetCloudHIFirmwareVersionsAsync()
        {
            // Outside a cloud session, or when no user is signed in, nothing is fetched. The
            // session keeps whatever cloud versions it already held.
            if(IsCloudSession() && IsUserSignedIn)
            {
                var hiDataModels = _SessionHandler.GetLastFittedHearingInstrumentDataModels(true);
                // The continuation stays on the captured context, so SetCloudHIFirmwareVersions
                // and the property updates that follow run there.
                CyveZo.XPlatform.CloudCommonData.HearingInstrumentDataModelCollection cloudHIDataModelCollection = await _CloudServices.RemoteFirmwareUpdateServices.GetCloudHIDataModelCollection(hiDataModels).ConfigureAwait(true);
                _SessionHandler.SetCloudHIFirmwareVersions(cloudHIDataModelCollection);
            }
        }

        /// <summary>
        /// Any side with an active product but no audiogram has its fitting removed first.
        /// HasValidFittedProduct is checked only after those removals. If it is false, the fitting
        /// on the active side is removed as well, and then the launch pad is requested.
        /// </summary>
        public async Task EvaluateCanPerformFitting()
        {
            if(!_SessionHandler.HasAudiogramForSide(EarSide.Left) && _SessionHandler.LeftActiveProduct is not null)
            {
                await _SessionHandler.RemoveFittingForSideAsync(EarSide.Left).ConfigureAwait(true);
            }
            if(!_SessionHandler.HasAudiogramForSide(EarSide.Right) && _SessionHandler.RightActiveProduct is not null)
            {
                await _SessionHandler.RemoveFittingForSideAsync(EarSide.Right).ConfigureAwait(true);
            }

            // If no fitting exist at this point no active product for fitting exist. 
            // So we need to remove all fittings on the active side.
            // Otherwise the GetActiveProduct() can return a product,
            // which leads to the view not being displayed, however the status badge is displayed at the fitting select page.
            // Meaning the user is unable to correct the issue.

            var canPerformFitting = _SessionHandler.HasValidFittedProduct();
            if(!canPerformFitting)
            {
                await _SessionHandler.RemoveFittingForSideAsync(_SessionHandler.GetActiveProductSide()).ConfigureAwait(true);
                await _SystemStateService.RequestLaunchPad();
            }
        }

        /// <summary>
        /// Opens ManageAccessories dialog
        /// </summary>
        /// <returns></returns>
        private Task ShowAccessoriesDialog()
        {

            // The title comes from string 5455, the same ID as RunTimeStringIDs.ManageAccessories.
            var parameters = new DialogParameters { { "Title", StringService.GetString("5455") } };
            // With no dialog service, a completed task is returned, so awaiting callers continue
            // normally.
            return CyveZoDialogService?.ShowAsync("AccessoriesPairingPopupView", parameters) ?? Task.CompletedTask;
        }

        private bool CanSave()
        {
            return IsCloudMajorFirmwareVersionSupported;
        }

        private Task Save()
        {
            CyveZoLogger.Instance.Log("Workflow:: Fitting - Save", Category.Workflow);
            // The save invoker is resolved from the container on each save rather than injected.
            // Database and Instrument are combined as flags, so one call asks for both targets.
            var saveInvoker = ContainerLocator.Container.Resolve<ISaveInvoker>();

            return saveInvoker.BeginSave(SaveOptions.Database | SaveOptions.Instrument);
        }

        private void OnConnectionStatusChangedEvent(EarSide side)
        {
            // The side argument is ignored. Like most handlers below, it simply recomputes
            // everything through RefreshControls.
            RefreshControls().Await();
        }

        private void OnConnectionEstablished(EarSide obj)
        {
            RefreshControls().Await();
        }

        private void ProductCleared(EventArgs<EarSide> obj)
        {
            RefreshControls().Await();
        }

        private void OnInstrumentReadCompleted(System.EventArgs obj)
        {
            RefreshControls().Await();
        }

        /// <summary>
        /// Declared async void because it is an event handler, so exceptions after the await are
        /// not returned to the publisher. The flag is cleared before AttemptConnection.
        /// NavigateToManualControls runs only after RefreshControls has recomputed Accessories and
        /// Manual Controls availability, which its conditions depend on.
        /// </summary>
        private async void OnHostLoadCompleted(System.EventArgs obj)
        {
            if(_RequestConnectionAfterHostLoadCompleted)
            {
                _RequestConnectionAfterHostLoadCompleted = false;
                AttemptConnection();
            }
            await RefreshControls();
            NavigateToManualControls();
        }

        private void AttemptConnection()
        {
            // Because the flag is static, only the first attempt across all instances publishes
            // RequestConnectionEvent. Later calls do nothing until Dispose resets it.
            if(!_IsConnectionAlreadyAttempted)
            {
                _IsConnectionAlreadyAttempted = true;
                _EventAggregator.GetEvent<RequestConnectionEvent>().Publish();
            }
        }

        private void OnProductActivated(EventArgs<EarSide> obj)
        {
            RefreshControls().Await();
        }

        private void OnAcceptedReceiverSetEvent(EarSide obj)
        {
            RefreshControls().Await();
        }

        private void OnUserSignedIn(bool obj)
        {
            RefreshControls().Await();
        }

        private void OnUserSignedOut(bool obj)
        {
            RefreshControls().Await();
        }


        /// <inheritdoc />
        public override void Dispose()
        {
            // Removes exactly the handlers Initialize added. It then resets the static connection
            // flag so a later instance may request a connection again, and clears IsInitialized so
            // Initialize can subscribe again.
            base.Dispose();

            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChangedEvent);
            _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(OnConnectionEstablished);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnInstrumentReadCompleted);
            _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(ProductCleared);
            _EventAggregator.GetEvent<ReceiverAcceptedEvent>().Unsubscribe(OnAcceptedReceiverSetEvent);
            _EventAggregator.GetEvent<UserSignedInEvent>().Unsubscribe(OnUserSignedIn);
            _EventAggregator.GetEvent<UserSignedOutEvent>().Unsubscribe(OnUserSignedOut);
            _EventAggregator.GetEvent<ModulesLoadedEvent>()?.Unsubscribe(OnModulesLoadedEvent);
            _EventAggregator.GetEvent<ReadStatusChangedEvent>()?.Unsubscribe(OnReadStatusChanged);

            _IsConnectionAlreadyAttempted = false;
            IsInitialized = false;
        }
    }
}
