/*
 * Fitting page view model. It builds the page's navigation items and commands, and decides whether
 * the AutoREM, EnvironmentalOptimizer and AcceptanceManager navigation items are shown, enabled or
 * selected, based on the active products and session state. The constructor stores its
 * dependencies and hides AutoREM unless its gate passes, then subscribes to aggregator events.
 * Most of those events re-run RefreshControls, which recomputes every control state in a fixed
 * order. Whenever a feature item becomes unusable while selected, selection moves to the
 * FineTuning item. A static flag, set on the first attempt and cleared in Dispose, lets the
 * hearing-instrument connection request be published only once across instances.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Fitting.Preferences;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData.Models;
using Unity;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.ContextClient;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.EllaTor.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse2.UndoRedoService;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Shared.Common;
using EarSideExtentions = CyveZo.XPlatform.Common.EarSideExtentions;

namespace CyveZo.Fuse2.Fitting.ViewModels;

/// <summary>
/// ViewModel for Fitting Page.
/// </summary>
public class FittingPageViewModel : LandingPageViewModel, IConfirmNavigationRequest
{
    /// <summary>
    /// String IDs for this page; the class type is passed to AddStrings in InitializeStrings, and
    /// the GetString calls below look text up by these IDs. AutoREM and MessageTitle share the same
    /// ID.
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
        public const string CalibrateDFS = "2957";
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
        public const string MessageTitle = "6079";
        public const string AcceptanceManagerMessage = "8045";
        public const string OK = "2197";
        public const string AutoREMDisabledTooltip = "10086";
        public const string AutoREMDisabledLATooltip = "10488";
        #region [Snackbar Message StringIDs]

        public static readonly string LowBatteryDetected = "4024";
        public static readonly string ContinueSaving = "9938";
        public static readonly string AudiogramChangesSaved = "9235";
        public static readonly string LowFrequencyGainRestrictionInformation = "11095";
        #endregion
    }

    private const string REM_MEASUREMENT_MENU_ITEM = "miRemMeasurement";
    private const string REM_OPEN_LEFT_MENU_ITEM = "miRemOpenLeft";
    private const string REM_OPEN_Right_MENU_ITEM = "miRemOpenRight";
    /// <summary>
    /// Second-level navigation target used by Calibrate, shown inside the
    /// InstrumentSetupWholeRegion region.
    /// </summary>
    private const string DFSCalibrationView = "DFSCalibrationView";
    /// <summary>
    /// Substring searched for in the InsituTransitionEvent payload; a match shows the "audiogram
    /// changes saved" snackbar.
    /// </summary>
    private const string NavigateOutFromInsitu = "NavigateOutFromInsitu";
    /// <summary>
    /// Property name compared in OnNavigationItemPropertyChanged to detect a selection change on
    /// the first navigation item.
    /// </summary>
    private const string IsSelected = "IsSelected";
    /// <summary>
    /// 20000 ms, that is 20 seconds, assigned to SnackbarTimerMilliseconds after the low-frequency
    /// gain restriction snackbar is created.
    /// </summary>
    private const int LowFrequencyGainRestrictionSnackbarTimerMilliseconds = 20000;
    /// <summary>
    /// Static, so it is shared by every instance. AttemptConnection sets it and Dispose clears it,
    /// so the connection request is published at most once per page lifetime.
    /// </summary>
    private static bool _IsConnectionAlreadyAttempted;
    private readonly IEventAggregator _EventAggregator;
    private readonly IFittingAPIFeaturesHandler _FittingApiFeaturesHandler;
    private readonly IRegionManager _RegionManager;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly ICyveZoLogger _Logger;
    private readonly IPreferenceService _PreferenceService;
    private readonly IComponentFactory _ComponentFactory;
    private readonly IFittingAPIHostHandler _HostHandler;
    private readonly ISyneNia _SyneNia;
    private readonly ISystemStateService _SystemStateService;
    private readonly ICloudServices _CloudServices;
    private readonly IFittingAPIREMHandler _REMHandler;
    private readonly IFittingAPISatisfyHandler _SatisfyHandler;
    private readonly ICyveZoDialogService _CyveZoDialogService;
    private readonly IStringServiceManager _StringServiceManager;
    /// <summary>
    /// Set when a connect request arrives while the host is still loading; OnHostLoadCompleted
    /// consumes and clears it.
    /// </summary>
    private bool _RequestConnectionAfterHostLoadCompleted;
    /// <summary>
    /// Resolved only when the AutoREM gate in the constructor passes, otherwise null;
    /// InitializeStrings reads it with a null-conditional call.
    /// </summary>
    private readonly IAutoREMConfiguration _AutoREMConfiguration;
    private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
    private readonly PeerInfo _PeerInfo;
    /// <summary>
    /// Built once in InitializeStrings and assigned to the AutoREM item's tooltip whenever AutoREM
    /// is unavailable.
    /// </summary>
    private ObjectName _ToolTipAutoREMDisabled;
    /// <summary>
    /// Starts hidden and becomes visible only after InitializeAccessoriesSupport finds a supporting
    /// product.
    /// </summary>
    private System.Windows.Visibility _AccessoriesVisibility = Visibility.Hidden;
    private ObjectName _CloudMajorFirmwareVersionNotSupportedToolTip;

    /// <summary>
    /// Assigned only when the firmware version is unsupported and the side is monaural or binaural;
    /// in other cases it keeps its last value.
    /// </summary>
    public ObjectName CloudMajorFirmwareVersionNotSupportedToolTip
    {
        get => _CloudMajorFirmwareVersionNotSupportedToolTip;
        set => SetProperty(ref _CloudMajorFirmwareVersionNotSupportedToolTip, value);
    }
    private bool _IsCloudMajorFirmwareVersionSupported;

    /// <summary>
    /// Gates SaveCommand through CanSave; the command observes this property, so its can-execute
    /// state is re-queried when it changes.
    /// </summary>
    public bool IsCloudMajorFirmwareVersionSupported
    {
        get => _IsCloudMajorFirmwareVersionSupported;
        set => SetProperty(ref _IsCloudMajorFirmwareVersionSupported, value);
    }

    /// <summary>
    /// Unlike the SetProperty-based properties, this setter raises PropertyChanged on every
    /// assignment, even when the value does not change.
    /// </summary>
    public Visibility AccessoriesVisibility
    {
        get { return _AccessoriesVisibility; }
        set
        {
            _AccessoriesVisibility = value;
            RaisePropertyChanged(nameof(AccessoriesVisibility));
        }
    }

    private bool _CanCalibrate = false;
    /// <summary>
    /// Backed by _CanCalibrate and recomputed by SetIsCalibrationActive on refresh and after a DFS
    /// calibration completes.
    /// </summary>
    public bool IsCalibrationActive
    {
        get => _CanCalibrate;
        set => SetProperty(ref _CanCalibrate, value);
    }

    private bool _CanOpenAccessories = false;
    /// <summary>
    /// Recomputed by SetCanShowAccessories during RefreshControls.
    /// </summary>
    public bool CanOpenAccessories
    {
        get => _CanOpenAccessories;
        set => SetProperty(ref _CanOpenAccessories, value);
    }

    public ICommand CalibrateCommand { get; private set; }
    public ICommand AccessoriesCommand { get; private set; }
    public ICommand SaveCommand { get; private set; }

    /// <summary>
    /// Gets the PageMenu list.
    /// </summary>
    public ObservableCollection<CyveZoMenuItem> MenuItems { get; set; }

    /// <summary>
    /// Gets the NavigationPanel list.
    /// </summary>
    public ObservableCollection<NavigationItem> NavigationItems { get; set; }

    private bool _CanNavigate;
    /// <summary>
    /// Becomes true once modules are loaded: either directly from the constructor or later from
    /// ModulesLoadedEvent. Nothing here sets it back to false.
    /// </summary>
    public bool CanNavigate
    {
        get => _CanNavigate;
        set => SetProperty(ref _CanNavigate, value);
    }

    /// <summary>
    /// Order matters here. The AutoREM gate must run before InitializeStrings, because the tooltip
    /// text reads _AutoREMConfiguration. NavigationItems must exist before SubscribeToEvents, which
    /// attaches to its first element.
    /// </summary>
    public FittingPageViewModel(
        IRegionManager regionManager,
        IEventAggregator eventAggregator,
        IFittingAPIFeaturesHandler fittingApiFeaturesHandler,
        IStringServiceManager stringServiceManager,
        IFittingAPISessionPropertiesHandler session,
        ICyveZoDialogService cyvezoDialogService,
        ICyveZoLogger logger,
        IPreferenceService preferenceService,
        ISyneNia syneNia,
        IFittingAPIHostHandler hostHandler,
        IMenuService menuService,
        ISystemStateService systemStateService,
        IModuleCatalog moduleCatalog,
        ICloudServices cloudServices,
        IComponentFactory componentFactory,
        IConfigMan configMan,
        IFittingAPISatisfyHandler satisfyHandler,
        IFittingAPIREMHandler remHandler,
        IFittingAPICrosBiCrosHandler crosHandler,
        IWebpageActionRequest webpageActionRequest,
        IFittingAPIREMHandler fittingAPIREMHandler,
        [OptionalDependency] PeerInfo peerInfo
    )
        : base(
            regionManager,
            stringServiceManager,
            cyvezoDialogService,
            session,
            componentFactory,
            configMan,
            hostHandler,
            preferenceService,
            eventAggregator,
            webpageActionRequest
        )
    {
        _PreferenceService = preferenceService;
        _Logger = logger;
        _EventAggregator = eventAggregator;
        _FittingApiFeaturesHandler = fittingApiFeaturesHandler;
        _RegionManager = regionManager;
        _SessionHandler = session;
        _HostHandler = hostHandler;
        _SyneNia = syneNia;
        _SystemStateService = systemStateService;
        _CloudServices = cloudServices;
        _ComponentFactory = componentFactory;
        _REMHandler = remHandler;
        _SatisfyHandler = satisfyHandler;
        _CyveZoDialogService = cyvezoDialogService;
        _StringServiceManager = stringServiceManager;
        _CrosHandler = crosHandler;
        _PeerInfo = peerInfo;

        #region [Navigation Items]

        // Filled from the "Fitting" navigation set. SubscribeToEvents and UnsubscribeFromEvents
        // call First() on it, so it must not be empty.
        NavigationItems = new ObservableCollection<NavigationItem>(
            syneNia.GetNavigationItems("Fitting")
        );
        #endregion

        #region [Command Initialization]
        CalibrateCommand = new AnalyticsDelegateCommand(Calibrate, FittingAutomationIds.CalibrateAction);
        AccessoriesCommand = new AnalyticsDelegateCommand(() => { ShowAccessoriesDialog(); }, FittingAutomationIds.PairAccessoriesAction);
        // Save runs through the Await extension and is enabled only while the cloud major firmware
        // version is supported. ObservesProperty makes Prism re-query CanSave when that property
        // changes.
        SaveCommand = new AnalyticsDelegateCommand(() => Save().Await(), CanSave, FittingAutomationIds.SaveAction).ObservesProperty(() => IsCloudMajorFirmwareVersionSupported);
        #endregion

        MenuItems = new ObservableCollection<CyveZoMenuItem>();

        // ModuleLoader is resolved from the global container rather than injected, and is only
        // used to ask whether AutoREMModule is loaded.
        var moduleLoader = ContainerLocator.Container.Resolve<ModuleLoader>();
        // AutoREM needs all three: the module is loaded, the host is a Noah host, and the
        // "AutoremJallerix" preference is true. A missing preference service counts as false. In every
        // other case the AutoREM navigation item is hidden.
        if (moduleLoader.IsModuleLoaded("AutoREMModule") && _HostHandler.Host is INoahHost && (_PreferenceService?.GetValue<bool>("AutoremJallerix") ?? false))
        {
            // IAutoREMConfiguration is resolved only on this path, so it is only available when
            // AutoREM can be offered at all.
            _AutoREMConfiguration = ContainerLocator.Container.Resolve<IAutoREMConfiguration>();
        }
        else
        {
            // The AutoREM item is hidden, not just disabled; SetAutoREMAvailibility later only
            // changes its enabled state, tooltip and selection.
            var autoRemNavigation = syneNia.GetNavigationItem("AutoREM");
            if (autoRemNavigation != null) { autoRemNavigation.IsVisible = false; };
        }

        InitializeStrings();

        CanModify = _SessionHandler.CanModifySession;

        // If the catalog already reports every module loaded, ModulesLoadedEvent may have fired
        // before this instance subscribes below, so the handler is invoked directly. It ignores
        // its argument, so null is fine.
        if (moduleCatalog is CyveZoModuleConfigurationCatalog catalog && catalog.AreAllModulesLoaded)
        {
            OnModulesLoadedEvent(null);
        }
        SubscribeToEvents();
    }

    private void InitializeStrings()
    {
        // Registers every ID in RunTimeStringIDs so the GetString lookups in this class can
        // resolve them.
        AddStrings(typeof(RunTimeStringIDs));
        // When teleaudiology is disabled, the extra tooltip part is an empty ObjectName; otherwise
        // it is the LA-specific text. It becomes the last format argument below.
        var autoremEnabled = _SessionHandler.TeleaudiologyStatus == TeleaudiologyStatus.Disabled ? new ObjectName(0, string.Empty) : _StringServiceManager.GetString(RunTimeStringIDs.AutoREMDisabledLATooltip);
        // The disabled tooltip is formatted from the AutoREMDisabledTooltip text with three
        // arguments: the minimum host version for AutoREM, the module configuration string (null
        // when AutoREM was gated off) and the part chosen above.
        _ToolTipAutoREMDisabled = _StringServiceManager.GetString(
            _StringServiceManager.GetString(RunTimeStringIDs.AutoREMDisabledTooltip), NoahConstants.MinimumNoahAutoREMVersion.ToString(), _AutoREMConfiguration?.GetUniqueModuleConfigurationsString(), autoremEnabled);
    }

    public override void Initialize()
    {
        // Guarded so base initialization runs only once per instance; Dispose resets IsInitialized
        // so a reused instance initializes again.
        if (!IsInitialized)
        {
            base.Initialize();
            IsInitialized = true;
        }
    }

    /// <inheritdoc />
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync().ConfigureAwait(true); // Must be ConfigureAwait(true), because MenuItems need the UI context.

        // The connection preference is handled before the refresh. If the host is still loading,
        // the request is deferred to OnHostLoadCompleted, which also refreshes.
        HandleFittingPageConnectionPreference();
        await RefreshControls();
    }

    private void SubscribeToEvents()
    {
        // Most of these handlers re-run RefreshControls; the calibration, modules-loaded,
        // read-status, in-situ and gain-restriction handlers do narrower work.
        _EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Subscribe(OnDFSCalibrationCompleted);
        _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChangedEvent);
        _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(OnConnectionEstablished);
        _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
        _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
        _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);
        _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(ProductCleared);
        _EventAggregator.GetEvent<ReceiverAcceptedEvent>().Subscribe(OnAcceptedReceiverSetEvent);
        _EventAggregator.GetEvent<UserSignedInEvent>().Subscribe(OnUserSignedIn);
        _EventAggregator.GetEvent<UserSignedOutEvent>().Subscribe(OnUserSignedOut);
        // These three events are fetched with a null-conditional, matching the same pattern in
        // UnsubscribeFromEvents.
        _EventAggregator.GetEvent<ModulesLoadedEvent>()?.Subscribe(OnModulesLoadedEvent);
        _EventAggregator.GetEvent<ReadStatusChangedEvent>()?.Subscribe(OnReadStatusChanged);
        _EventAggregator.GetEvent<InsituTransitionEvent>()?.Subscribe(OnInsituTransitionEvent);
        _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Subscribe(OnCurrentProgramChanged);
        _EventAggregator.GetEvent<LowFrequencyGainRestrictionTriggeredEvent>().Subscribe(OnLowFrequencyGainRestrictionTriggered);

        // Only the first navigation item's selection changes are watched; deselecting it closes
        // the page's snackbars.
        NavigationItems.First().PropertyChanged += OnNavigationItemPropertyChanged;
    }


    private async Task RefreshControls()
    {
        // Firmware support is settled first, because it fetches cloud versions and updates the
        // Save command state. The later steps then set button states and the enabled or selected
        // state of the three feature navigation items.
        await RefreshCloudMajorFirmwareVersion();
        InitializeAccessoriesSupport();
        SetIsCalibrationActive();
        SetCanShowAccessories();
        await SetEVFTVisibility();
        SetSatisfyAvailability();
        await SetAutoREMAvailibility();
    }


    private void SetCloudMajorFirmwareVersionNotSupportedTooltip()
    {
        if (!IsCloudMajorFirmwareVersionSupported)
        {
            // GetCloudMajorFirmwareVersionNotSupportedSide yields the side whose firmware
            // mismatches; monaural and binaural results get different tooltip text, and any other
            // side value leaves the tooltip unchanged.
            var side = _SessionHandler.GetCloudMajorFirmwareVersionNotSupportedSide();
            if (side.IsMonaural())
            {
                // For a single side, the cloud-supported version and the device version are
                // compared. The larger is shown as the new version and the smaller as the current
                // one, whichever source each comes from.
                var cloudSupportedVersion = side == EarSide.Left ? _SessionHandler.LeftCloudHIFirmwareVersion : _SessionHandler.RightCloudHIFirmwareVersion;
                var deviceVersion = _SessionHandler.GetDeviceFirmwareVersion(side);
                var space = " ";
                var newLine = Environment.NewLine;
                // The tooltip is assembled as: info text, two newlines, "new version" label plus
                // version, newline, "current version" label plus version. Versions are wrapped in
                // ObjectName with ID -1 as literal text.
                CloudMajorFirmwareVersionNotSupportedToolTip = GetString(GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo), newLine, newLine, GetString(RunTimeStringIDs.NewFirmwareVersion), space, new ObjectName(-1, _SessionHandler.GetMaximumFirmwareVersion(cloudSupportedVersion, deviceVersion).ToString()), newLine, GetString(RunTimeStringIDs.CurrentFirmwareVersion), space, new ObjectName(-1, _SessionHandler.GetMinimumFirmwareVersion(cloudSupportedVersion, deviceVersion).ToString()));
            }
            else if (side.IsBinaural())
            {
                // When both sides are affected, no version numbers are shown, only the general
                // info text.
                CloudMajorFirmwareVersionNotSupportedToolTip = GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo);
            }
        }
    }

    #region [Accessories]
    private void InitializeAccessoriesSupport()
    {
        // Accessories become visible if either ear's active product supports them.
        if (HasAccessorySupported(EarSide.Right) || HasAccessorySupported(EarSide.Left))
        {
            AccessoriesVisibility = Visibility.Visible;
        }
        else
        {
            AccessoriesVisibility = Visibility.Hidden;
        }
    }

    private bool HasAccessorySupported(EarSide side)
    {
        // Only Left or Right are valid here; any non-monaural side returns false.
        if (!side.IsMonaural())
        {
            return false;
        }

        if (side == EarSide.Right)
        {
            // A missing product means unsupported. A product with a null ProductStore counts as
            // supported, because AccessoriesNotSupported returns false for it.
            return _SessionHandler?.RightActiveProduct != null && !AccessoriesNotSupported(_SessionHandler.RightActiveProduct);
        }
        return _SessionHandler?.LeftActiveProduct != null && !AccessoriesNotSupported(_SessionHandler.LeftActiveProduct);
    }

    #endregion

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Synchronous Prism entry point that runs the async version through the Await extension.
        OnNavigatedToAsync(navigationContext).Await();
    }


    public async Task OnNavigatedToAsync(NavigationContext navigationContext)
    {
        // Unlike RefreshControls, this re-evaluates only the EnvironmentalOptimizer,
        // AcceptanceManager and AutoREM items plus the page snackbars; firmware, calibration and
        // accessory states are not recomputed here.
        await SetEVFTVisibility();
        SetSatisfyAvailability();
        await ShowSnackBarsIfNeeded("FittingPage");
        await SetAutoREMAvailibility();
    }


    /// <summary>
    /// Returns true only if every check passes, tested in order: CanPerformRealEarMeasurement, then
    /// AnyRemModuleUpToDate, then the session is modifiable, no TA is in session, and no dummy UI
    /// program is active on either side.
    /// </summary>
    private async Task<bool> CanAutoREM()
    {
        // A null handler or a null returned task both count as false. This early return also
        // prevents the second handler call from running on a null _REMHandler.
        var anyRemModuleUpToDate = await (_REMHandler?.CanPerformRealEarMeasurement() ?? Task.FromResult(false));
        if (!anyRemModuleUpToDate)
        {
            return false;
        }

        // Reached only when _REMHandler is non-null. A null task from AnyRemModuleUpToDate is
        // treated as false.
        var anyRemModuleInstalled = await (_REMHandler.AnyRemModuleUpToDate() ?? Task.FromResult(false));
        if (!anyRemModuleInstalled)
        {
            return false;
        }

        if (!_SessionHandler.CanModifySession)
        {
            return false;
        }

        if (_SessionHandler.IsTAInSession)
        {
            return false;
        }

        // An active dummy UI program on either side blocks AutoREM, even if the other side is
        // fine.
        if (_SessionHandler.LeftDummyUIProgram?.IsActive == true ||
            _SessionHandler.RightDummyUIProgram?.IsActive == true)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// On first navigation to FittingPage: If navigation flow starts from Hi storage and
    /// Fitting app, HI connection request is raised.
    /// </summary>
    private void HandleFittingPageConnectionPreference()
    {
        // The connection request is considered only outside TA sessions, in Normal fitting mode,
        // and when the "NavigatingToFitting" preference equals "ConnectHI".
        if (!_SessionHandler.IsTAInSession)
        {
            string preferenceValue = _PreferenceService.GetValue<string>("NavigatingToFitting");
            if (preferenceValue != null && _SessionHandler.Mode == FittingMode.Normal && preferenceValue == "ConnectHI")
            {
                // While the host is loading, the request is remembered and issued from
                // OnHostLoadCompleted instead of now.
                if (_HostHandler.IsHostLoading)
                {
                    _RequestConnectionAfterHostLoadCompleted = true;
                }
                else
                {
                    AttemptConnection();
                }
            }
        }
    }

    /// <summary>
    /// It is always a target for this view, it is ok for this view if a navigation fails,
    /// hence the method doesn't do anything critical.
    /// </summary>
    /// <param name="navigationContext"></param>
    /// <returns></returns>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Returning true makes Prism reuse this existing instance for every navigation to the view
        // instead of creating a new one.
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        // Open snackbars are closed when leaving the page, and the preference extension is invoked
        // with the current preference service.
        MaterialSnackbarItem = MaterialSnackbarItem.CloseMaterialSnackbarItems();
        PreferenceServiceExtensions.SetIsPreferenceOESCouplerConvertedToDefault(_PreferenceService);
    }


    private void OnNavigationItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Acts only after async initialization and only when the watched item becomes deselected.
        // The after-close command is cleared and the RECD snackbar is suppressed.
        if (IsInitializedAsync && e?.PropertyName == IsSelected && !(sender as NavigationItem).IsSelected)
        {
            SnackbarAfterCloseCommand = null;
            MaterialSnackbarItem = MaterialSnackbarItem.CloseMaterialSnackbarItems();
            SkipShowingRECDSnackbar = true;
        }
    }

    /// <summary>
    /// True when the session can save the fitting to the cloud; a null session handler yields
    /// false.
    /// </summary>
    private bool IsCloudSession()
    {
        return _SessionHandler?.CanSaveFittingToCloud() ?? false;
    }

    private bool IsUserSignedIn => _SessionHandler?.IsUserSignedIn ?? false;

    /// <summary>
    /// Returns true when the product is not wireless or its store lists no supported accessories
    /// (null or empty list). A null product or null store returns false.
    /// </summary>
    private bool AccessoriesNotSupported(IActiveProduct ap)
    {
        if (ap is null || ap.ProductStore is null)
        {
            return false;
        }

        return !ap.IsWireless ||
               ap.ProductStore.SupportedAccessories is null ||
               !(ap.ProductStore.SupportedAccessories.Count > 0);
    }

    private void SetIsCalibrationActive()
    {
        // Requires at least one connected side, a modifiable session, and no disconnected CROS
        // receiver. Example: CROS with the receiver on the left, left product present but
        // disconnected, right connected gives false.
        IsCalibrationActive = _SessionHandler != null &&
                                (_SessionHandler.RightActiveProduct != null && _SessionHandler.RightActiveProduct.IsConnected ||
                                    _SessionHandler.LeftActiveProduct != null && _SessionHandler.LeftActiveProduct.IsConnected) &&
                                _SessionHandler.CanModifySession &&
                                !IsCrosRxDisConnected();

    }

    /// <summary>
    /// Check if the RX side is missing (in cros configurations)
    /// </summary>
    /// <returns></returns>
    private bool IsCrosRxDisConnected()
    {
        // Without a CROS handler, or when its receiver side is not Left or Right, the receiver is
        // not treated as disconnected.
        if (_CrosHandler == null)
        {
            return false;
        }

        EarSide rxSide = _CrosHandler.RxSide;
        if (!rxSide.IsMonaural())
        {
            return false;
        }

        // Only a present but unconnected product on the receiver side counts; an absent product
        // returns false.
        return rxSide == EarSide.Left
                    ? _SessionHandler.LeftActiveProduct != null && !_SessionHandler.LeftActiveProduct.IsConnected
                    : _SessionHandler.RightActiveProduct != null && !_SessionHandler.RightActiveProduct.IsConnected;
    }

    private void SetCanShowAccessories()
    {
        // Needs a wireless product whose State is Connected on at least one side, plus a
        // modifiable session. This uses State, whereas calibration uses IsConnected.
        CanOpenAccessories = _SessionHandler != null &&
                                (_SessionHandler.LeftActiveProduct != null &&
                                _SessionHandler.LeftActiveProduct.IsWireless &&
                                _SessionHandler.LeftActiveProduct.State == ActiveProductState.Connected ||
                                _SessionHandler.RightActiveProduct != null &&
                                _SessionHandler.RightActiveProduct.IsWireless &&
                                _SessionHandler.RightActiveProduct.State == ActiveProductState.Connected) &&
                                _SessionHandler.CanModifySession;
    }

    private async Task RefreshCloudMajorFirmwareVersion()
    {
        // Cloud versions are stored in the session before the supported check, so the check and
        // the tooltip use freshly fetched data.
        await SetCloudHIFirmwareVersionsAsync();
        IsCloudMajorFirmwareVersionSupported = _SessionHandler.IsCloudMajorFirmwareVersionSupported();

        SetCloudMajorFirmwareVersionNotSupportedTooltip();
    }


    private void NavigateToFineTuning()
    {
        // Acts only while the Fitting item is selected. FineTuning's command is re-executed only
        // if it is already selected and at least one of EnvironmentalOptimizer, AcceptanceManager
        // or AutoREM is disabled.
        var fittingNavItem = _SyneNia.GetNavigationItem("Fitting");
        if (fittingNavItem != null && fittingNavItem.IsSelected)
        {
            var evftNavItem = _SyneNia.GetNavigationItem("EnvironmentalOptimizer");
            var autoremNavItem = _SyneNia.GetNavigationItem("AutoREM");
            var acceptanceNavItem = _SyneNia.GetNavigationItem("AcceptanceManager");
            if (evftNavItem != null && !evftNavItem.IsEnabled ||
                acceptanceNavItem != null && !acceptanceNavItem.IsEnabled
                || autoremNavItem != null && !autoremNavItem.IsEnabled)
            {
                var fineTuningNavItem = _SyneNia.GetNavigationItem("FineTuning");
                if (fineTuningNavItem != null && fineTuningNavItem.IsSelected)
                {
                    fineTuningNavItem.NavigateCommand?.Execute(null);
                }
            }
        }
    }

    private async Task SetEVFTVisibility()
    {
        var rightProduct = _SessionHandler?.RightActiveProduct;
        var leftProduct = _SessionHandler?.LeftActiveProduct;
        // A side shows EnvironmentalOptimizer when its product's store supports the feature; the
        // item is hidden only when neither side supports it.
        var showRightEVFT = rightProduct != null && rightProduct.ProductStore.IsEVFTSupported;
        var showLeftEVFT = leftProduct != null && leftProduct.ProductStore.IsEVFTSupported;

        var evftNav = _SyneNia.GetNavigationItem("EnvironmentalOptimizer");
        if (evftNav != null)
        {
            // The header text is rebuilt on every call from the current session, string service,
            // features handler and CROS handler.
            evftNav.Header = await new EVFTName(_SessionHandler, StringService, _FittingApiFeaturesHandler, _CrosHandler).InitializeFeatureName();

            if (!showLeftEVFT && !showRightEVFT)
            {
                // If the item being hidden is currently selected, FineTuning is selected and
                // navigated to first, then this item is deselected, so the user is not left on a
                // hidden page.
                if (evftNav.IsSelected)
                {
                    var fineTuningNavItem = _SyneNia.GetNavigationItem("FineTuning");
                    if (fineTuningNavItem != null)
                    {
                        fineTuningNavItem.IsSelected = true;
                        fineTuningNavItem.NavigateCommand?.Execute(null);
                    }
                    evftNav.IsSelected = false;
                }
                _Logger.Log("EVFT not supported, hide EVFT NavigationItem", Category.Info);
                evftNav.IsVisible = false;
                evftNav.IsFeatureDisabled = true;
            }
            else
            {
                _Logger.Log("EVFT is supported, show EVFT NavigationItem", Category.Info);
                evftNav.IsVisible = true;
                evftNav.IsEnabled = true;
                evftNav.IsFeatureDisabled = false;
            }
        }
        else
        {
            _Logger.Log("FittingNavigation region does not exist", Category.Info);
        }
    }


    /// <summary>
    /// The availability rule depends on the configuration. CROS/BiCROS needs either side; binaural
    /// needs both sides; otherwise either present side is enough. Example: binaural with right
    /// available and left not gives unavailable.
    /// </summary>
    private void SetSatisfyAvailability()
    {
        var rightProduct = _SessionHandler?.RightActiveProduct;
        var leftProduct = _SessionHandler?.LeftActiveProduct;
        var anySatisfyAvailable = false;
        if (_CrosHandler.CrosBiCrosEnabled())
        {
            anySatisfyAvailable = rightProduct.IsSatisfyAvailable || leftProduct.IsSatisfyAvailable;
        }
        else if (_SessionHandler.IsBinaural)
        {
            anySatisfyAvailable = rightProduct.IsSatisfyAvailable && leftProduct.IsSatisfyAvailable;
        }
        else
        {
            anySatisfyAvailable = rightProduct != null && rightProduct.IsSatisfyAvailable ||
                                  leftProduct != null && leftProduct.IsSatisfyAvailable;
        }

        var acceptanceManagerNav = _SyneNia.GetNavigationItem("AcceptanceManager");
        if (acceptanceManagerNav != null)
        {
            // An unavailable AcceptanceManager item is disabled but stays visible. If it was
            // selected, FineTuning is selected without executing its NavigateCommand, unlike the
            // EnvironmentalOptimizer and AutoREM paths.
            if (!anySatisfyAvailable)
            {
                if (acceptanceManagerNav.IsSelected)
                {
                    var fineTuningNavItem = _SyneNia.GetNavigationItem("FineTuning");
                    if (fineTuningNavItem != null)
                    {
                        fineTuningNavItem.IsSelected = true;
                    }
                    acceptanceManagerNav.IsSelected = false;
                }
                acceptanceManagerNav.IsEnabled = false;
                acceptanceManagerNav.IsFeatureDisabled = true;
            }
            else
            {
                acceptanceManagerNav.IsEnabled = true;
                acceptanceManagerNav.IsFeatureDisabled = false;
            }
        }
    }

    private async Task SetAutoREMAvailibility()
    {
        var canAutoREM = await CanAutoREM();
        var autoRemNav = _SyneNia.GetNavigationItem("AutoREM");
        if (autoRemNav != null)
        {
            // When AutoREM is not allowed, a selected AutoREM page is left for FineTuning, and the
            // item is disabled with the tooltip prepared in InitializeStrings.
            if (!canAutoREM)
            {
                if (autoRemNav.IsSelected)
                {
                    var fineTuningNavItem = _SyneNia.GetNavigationItem("FineTuning");
                    if (fineTuningNavItem != null)
                    {
                        fineTuningNavItem.IsSelected = true;
                        fineTuningNavItem.NavigateCommand?.Execute(null);
                    }
                    autoRemNav.IsSelected = false;
                }
                autoRemNav.IsEnabled = false;
                autoRemNav.IsFeatureDisabled = true;
                autoRemNav.ToolTip = _ToolTipAutoREMDisabled;
            }
            else
            {
                // Even when AutoREM is allowed, a selected AutoREM page is left for FineTuning
                // during a monaural-to-binaural change. The tooltip is then cleared with an empty
                // literal.
                if (autoRemNav.IsSelected && _SessionHandler.IsMonauralToBinaural)
                {
                    var fineTuningNavItem = _SyneNia.GetNavigationItem("FineTuning");
                    if (fineTuningNavItem != null)
                    {
                        fineTuningNavItem.IsSelected = true;
                        fineTuningNavItem.NavigateCommand?.Execute(null);
                    }
                    autoRemNav.IsSelected = false;
                }
                autoRemNav.IsEnabled = true;
                autoRemNav.IsFeatureDisabled = false;
                autoRemNav.ToolTip = new ObjectName(-1, string.Empty);
            }
        }
    }

    private void UnsubscribeFromEvents()
    {
        // Mirrors SubscribeToEvents handler for handler, including the first navigation item's
        // PropertyChanged; called from Dispose.
        _EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Unsubscribe(OnDFSCalibrationCompleted);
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
        _EventAggregator.GetEvent<InsituTransitionEvent>()?.Unsubscribe(OnInsituTransitionEvent);
        _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Unsubscribe(OnCurrentProgramChanged);
        _EventAggregator.GetEvent<LowFrequencyGainRestrictionTriggeredEvent>().Unsubscribe(OnLowFrequencyGainRestrictionTriggered);

        NavigationItems.First().PropertyChanged -= OnNavigationItemPropertyChanged;
    }
    /// <summary>
    /// If the Audiogram of a connected ProductSide is removed, remove Fitting form that ProductSide,
    /// otherwise no Fitting can be performed, until the Fitting is emptied.
    /// If product is no longer supported, remove product from session and go back to LaunchPad
    /// </summary>
    public async Task EvaluateCanPerformFitting()
    {
        // A side's fitting is removed when it has an active product but no audiogram; the false
        // argument is passed unchanged to HasAudiogramForSide. Each removal is awaited on the
        // captured context.
        if (_SessionHandler.HasAudiogramForSide(EarSide.Left, false) == false && _SessionHandler.LeftActiveProduct != null)
        {
            await _SessionHandler.RemoveFittingForSideAsync(EarSide.Left).ConfigureAwait(true);
        }
        if (_SessionHandler.HasAudiogramForSide(EarSide.Right, false) == false && _SessionHandler.RightActiveProduct != null)
        {
            await _SessionHandler.RemoveFittingForSideAsync(EarSide.Right).ConfigureAwait(true);
        }

        // After the per-side cleanup, if no valid fitted product remains, the active side's
        // fitting is removed and the launch pad is requested.
        bool hasValidFittedProduct = _SessionHandler.HasValidFittedProduct();
        if (!hasValidFittedProduct)
        {
            await _SessionHandler.RemoveFittingForSideAsync(_SessionHandler.GetActiveProductSide()).ConfigureAwait(true);
            await _SystemStateService.RequestLaunchPad();
        }
    }
    public async Task SetCloudHIFirmwareVersionsAsync()
    {
        // Runs only for a cloud-capable session with a signed-in user; otherwise the session's
        // stored cloud versions are left as they are.
        if (IsCloudSession() && IsUserSignedIn)
        {
            var cloudHIDataModels = _SessionHandler.GetLastFittedHearingInstrumentDataModels(true);
            // The last fitted instrument data models (requested with true) are sent to the remote
            // firmware update service, and the resulting collection is written back into the
            // session.
            var cloudDataModelTask = await _CloudServices.RemoteFirmwareUpdateServices.GetCloudHIDataModelCollection(cloudHIDataModels).ConfigureAwait(true);

            _SessionHandler.SetCloudHIFirmwareVersions(cloudDataModelTask);
        }
    }

    private Task ShowAccessoriesDialog()
    {

        // The dialog receives only a Title parameter, the ManageAccessories text.
        DialogParameters parameters = new ();
        parameters.Add("Title", StringService.GetString(RunTimeStringIDs.ManageAccessories));

        // A null dialog service yields an already-completed task. AccessoriesCommand discards the
        // returned task, so the dialog is not awaited.
        return _CyveZoDialogService?.ShowAsync("AccessoriesPairingPopupView", parameters) ?? Task.CompletedTask;
    }

    private bool CanSave()
    {
        // Save is allowed exactly while the cloud major firmware version is supported.
        return IsCloudMajorFirmwareVersionSupported;
    }

    private Task Save()
    {
        Fuse3.Logging.CyveZoLogger.Instance.Log("Workflow:: Fitting - Save", Category.Warn);
        // ISaveInvoker is resolved from the global container at each save instead of being
        // injected.
        return ContainerLocator.Container.Resolve<ISaveInvoker>().BeginSave();
    }

    /// <summary>
    /// Calibrate DFS
    /// </summary>
    private void Calibrate()
    {
        // Two-level navigation: the instrument details page goes into MainContent, then the DFS
        // calibration view goes into InstrumentSetupWholeRegion inside that page.
        var pageName = "InstrumentDetailsMain";
        Fuse3.Logging.CyveZoLogger.Instance.Log("Workflow:: Fitting - Calibrate DFS", Category.Warn);
        _RegionManager.NavigateTo(pageName).In("MainContent").ThenTo(DFSCalibrationView).In("InstrumentSetupWholeRegion");
    }

    #region [Event Handler]

    /// <summary>
    /// Updates calibrate button state
    /// </summary>
    private void OnConnectionStatusChangedEvent(EarSide side)
    {
        // Any connection change recomputes all control states, not just calibration.
        RefreshControls().Await();
    }

    /// <summary>
    /// Updates calibrate button state
    /// </summary>
    private void OnDFSCalibrationCompleted(EventArgs<EarSide> obj)
    {
        // Only calibration availability depends on a completed calibration, so the full refresh is
        // skipped.
        SetIsCalibrationActive();
    }

    /// <summary>
    /// Updates button states
    /// </summary>
    private void OnConnectionEstablished(EarSide obj)
    {
        RefreshControls().Await();
    }

    /// <summary>
    /// Updates button states
    /// </summary>
    private void ProductCleared(EventArgs<EarSide> obj)
    {
        RefreshControls().Await();
    }

    private void OnInstrumentReadCompleted(System.EventArgs obj)
    {
        RefreshControls().Await();
    }
    /// <summary>
    /// Navigated to FineTuning page //FYI need to be in this order
    /// </summary>
    private async void OnHostLoadCompleted(System.EventArgs obj)
    {
        // The deferred connection request runs first. The refresh must finish before
        // NavigateToFineTuning, because that method reads the enabled states the refresh sets. As
        // an async void handler, exceptions here are not observed by the publisher.
        if (_RequestConnectionAfterHostLoadCompleted)
        {
            _RequestConnectionAfterHostLoadCompleted = false;
            AttemptConnection();
        }

        await RefreshControls();
        NavigateToFineTuning();
    }

    private void AttemptConnection()
    {
        // We only want to check/raise popup at the first page visit
        if (!_IsConnectionAlreadyAttempted)
        {
            _IsConnectionAlreadyAttempted = true;
            _EventAggregator.GetEvent<RequestConnectionEvent>().Publish();
        }
    }

    /// <summary>
    /// Updates button states
    /// </summary>
    private void OnProductActivated(EventArgs<EarSide> obj)
    {
        RefreshControls().Await();
    }

    /// <summary>
    /// Updates button states
    /// </summary>
    private void OnAcceptedReceiverSetEvent(EarSide obj)
    {
        RefreshControls().Await();
    }

    /// <summary>
    /// Sign-in state affects the cloud firmware fetch and Save availability, so all controls are
    /// refreshed.
    /// </summary>
    private void OnUserSignedIn(bool obj)
    {
        RefreshControls().Await();
    }
    private void OnUserSignedOut(bool obj)
    {
        RefreshControls().Await();
    }

    private void OnModulesLoadedEvent(object obj)
    {
        // Only enables navigation; the event payload is ignored.
        CanNavigate = true;
    }
    private void OnReadStatusChanged(Tuple<object, int?, bool> args)
    {
        if (args != null)
        {
            // Firmware support is re-checked only when the tuple's second item has a value and its
            // third item is true; a null tuple is ignored.
            if (args.Item2.HasValue && args.Item3)
            {
                RefreshCloudMajorFirmwareVersion().Await();
            }
        }
    }

    private void OnInsituTransitionEvent(string parameter)
    {
        // Contains matches the marker anywhere in the parameter; a null parameter would throw
        // here.
        if (parameter.Contains(NavigateOutFromInsitu))
        {
            var layoutViewModel = _ComponentFactory.CreateLayoutViewModel();
            layoutViewModel.Title.Text = GetString(RunTimeStringIDs.AudiogramChangesSaved);
            layoutViewModel.Thumbnail.Content = ProgressStates.Good;
            // Shows a timer-type success snackbar with the "audiogram changes saved" text.
            MaterialSnackbarItem = new MaterialSnackbarItem(layoutViewModel, SnackbarTypes.Timer, false, false, ProgressStates.Good);
        }
    }

    /// <summary>
    /// Updates the navigation state
    /// </summary>
    /// <param name="obj"></param>
    private void OnCurrentProgramChanged(EventArgs<EarSide> obj)
    {
        RefreshControls().Await();
    }

    private void OnLowFrequencyGainRestrictionTriggered(EventArgs<EarSide> obj)
    {
        var titleText = GetString(RunTimeStringIDs.LowFrequencyGainRestrictionInformation);
        var layoutViewModel = _ComponentFactory.CreateLayoutViewModel();
        layoutViewModel.Title.Text = titleText;
        layoutViewModel.Thumbnail.Content = ProgressStates.Warning;
        // A warning snackbar with a close button; the event's ear side is not used in the message.
        MaterialSnackbarItem = new MaterialSnackbarItem(
            layoutViewModel,
            SnackbarTypes.CloseButton,
            tag: ProgressStates.Warning);

        SnackbarTimerMilliseconds = LowFrequencyGainRestrictionSnackbarTimerMilliseconds;
    }
    #endregion

    public override void Dispose()
    {
        // Base disposal runs first, then the event handlers are detached. The static connection
        // flag is reset so a later instance may raise the connection request again, and
        // IsInitialized is cleared so Initialize runs its base logic again.
        base.Dispose();

        UnsubscribeFromEvents();
        _IsConnectionAlreadyAttempted = false;
        IsInitialized = false;
    }

    /// <summary>
    /// Check if Save of side is needed to change setting
    /// </summary>
    /// <param name="navigationContext">NavigationContext</param>
    /// <param name="continuationCallback">Continue callback</param>
    public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
    {
        // false = Reject navigation request
        // true = Approve navigation request
        _RegionManager.ConfirmActiveViewsNavigationInTurn("FittingWholePage", navigationContext, continuationCallback);
    }
}
