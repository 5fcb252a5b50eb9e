/*
 * Backs an advanced-features page in a fitting session. It exposes navigation items, calibrate and
 * save commands, and flags that the view binds to, and it recomputes these from the session
 * handler, the preference service and the CROS handler. The constructor stores the dependencies,
 * copies the "AdvancedFeatures" navigation items and makes sure the MainSystemContent region has a
 * FittingContext. Initialize subscribes to aggregator events, and most handlers run
 * RefreshControls. RefreshControls loads cloud firmware versions when it can, then updates
 * firmware support, the tooltip, calibration state and CanModify. Dispose undoes the subscriptions
 * and resets both the static connection flag and IsInitialized.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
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
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;


namespace CyveZo.Fuse2.AdvancedFeatures.ViewModels
{
    public class AdvancedFeaturesPageViewModel : BaseViewModel, INavigationAware
    {
        /// <summary>
        /// IDs handed to the string service. The whole class is passed to AddStrings during
        /// construction, and several IDs are looked up again by GetString when the tooltip and the
        /// accessories dialog title are built.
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
            public const string Calibrate ="7816";
            public const string Save = "2184";
            public const string Tools = "2962";            

            public const string Accessories = "9557";
            public const string ManageAccessories = "5455";

            public const string CalibrateDFS = "2957";

            public static readonly string LowBatteryDetected = "4024";
            public static readonly string ContinueSaving = "9938";

            public const string ConnectPromptTitle = "9634";
            public const string DoYouWantToConnect = "9632";
            public const string No = "841";
            public const string Yes = "843";

            public const string LinkTSGSettings = "9545";

            public const string CalibrationRequiredForMaRIEMessage = "10455";
            public const string RecalibrationRecommendedMessage = "10474";
            public const string CalibrRequiredMaRIETitle = "10485";
            public const string CloudMajorFirmwareVersionNotSupportedInfo = "10749";
            public const string CurrentFirmwareVersion ="10748";
            public const string NewFirmwareVersion ="10747";
        }

        public FittingContext FittingContext
        {
            get => _FittingContext;
            set => SetProperty(ref _FittingContext, value);
        }

        public CyveZo.XPlatform.Common.ObjectName CloudMajorFirmwareVersionNotSupportedToolTip
        {
            get => _CloudMajorFirmwareVersionNotSupportedToolTip;
            set => SetProperty(ref _CloudMajorFirmwareVersionNotSupportedToolTip, value);
        }

        public bool IsCloudMajorFirmwareVersionSupported
        {
            get => _IsCloudMajorFirmwareVersionSupported;
            set => SetProperty(ref _IsCloudMajorFirmwareVersionSupported, value);
        }

        /// <summary>
        /// Backed by _CanCalibrate and written only by SetIsCalibrationActive, so it changes only
        /// when RefreshControls runs.
        /// </summary>
        public bool IsCalibrationActive
        {
            get => _CanCalibrate;
            set => SetProperty(ref _CanCalibrate, value);
        }

        public ICommand CalibrateCommand { get; private set; }

        /// <summary>
        /// Can execute only while CanSave returns true. Because of ObservesProperty, the command
        /// re-queries that whenever IsCloudMajorFirmwareVersionSupported raises a change, and the
        /// flag starts false until the first firmware refresh.
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        public ObservableCollection<CyveZoMenuItem> MenuItems { get; set; }
        public ObservableCollection<NavigationItem> NavigationItems { get; set; }

        /// <summary>
        /// Starts false and is set true only by OnModulesLoadedEvent, either from the constructor
        /// or from the ModulesLoadedEvent subscription.
        /// </summary>
        public bool CanNavigate
        {
            get => _CanNavigate;
            set => SetProperty(ref _CanNavigate, value);
        }

        private const string REM_MEASUREMENT_MENU_ITEM = "miRemMeasurement";
        private const string REM_OPEN_LEFT_MENU_ITEM = "miRemOpenLeft";
        private const string REM_OPEN_Right_MENU_ITEM = "miRemOpenRight";
        /// <summary>
        /// Inner view name used as the second navigation step in Calibrate.
        /// </summary>
        private const string DFSCalibrationView = "DFSCalibrationView";

        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIFeaturesHandler _FittingApiFeaturesHandler;
        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Static, so it is shared by every instance: once any instance publishes
        /// RequestConnectionEvent, no instance publishes again until a Dispose resets it.
        /// </summary>
        private static bool _IsConnectionAlreadyAttempted;
        private readonly IPreferenceService _PreferenceService;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly ISyneNia _SyneNia;
        private readonly IMenuService _MenuService;
        private readonly ISystemStateService _SystemStateService;
        private readonly ICloudServices _CloudServices;
        /// <summary>
        /// When true, the next HostLoadCompleted clears it and then attempts a connection, so one
        /// setting yields at most one attempt.
        /// </summary>
        private bool _RequestConnectionAfterHostLoadCompleted;


        private FittingContext _FittingContext;
        private XPlatform.Common.ObjectName _CloudMajorFirmwareVersionNotSupportedToolTip;
        private bool _IsCloudMajorFirmwareVersionSupported;

        private bool _CanCalibrate;
        private bool _CanNavigate;

        public AdvancedFeaturesPageViewModel(IRegionManager regionManager, 
            IEventAggregator eventAggregator,
            IFittingAPIFeaturesHandler fittingApiFeaturesHandler,
            IStringServiceManager stringServiceManager, 
            IFittingAPISessionPropertiesHandler session, 
            ICyveZoDialogService cyvezoDialogService,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            ICyveZoLogger logger,
            IPreferenceService preferenceService,
            ISyneNia syneNia,
            IFittingAPIHostHandler hostHandler,
            IMenuService menuService,
            ISystemStateService systemStateService,
            IModuleCatalog moduleCatalog,
            ICloudServices cloudServices) : base(stringServiceManager, cyvezoDialogService)
        {
            
            _PreferenceService = preferenceService;
            _Logger = logger;
            _EventAggregator = eventAggregator;
            _FittingApiFeaturesHandler = fittingApiFeaturesHandler;
            _RegionManager = regionManager;
            _SessionHandler = session;
            _CrosHandler = crosBiCrosHandler;
            _HostHandler = hostHandler;
            _SyneNia = syneNia;
            _MenuService = menuService;
            _SystemStateService = systemStateService;
            _CloudServices = cloudServices;

            // The ObservableCollection copies the elements returned for "AdvancedFeatures", so
            // items added to or removed from that source list later do not show up here.
            NavigationItems = new ObservableCollection<NavigationItem>(syneNia.GetNavigationItems("AdvancedFeatures"));

            // Reuses the region's context when it is already a FittingContext and otherwise stores
            // a new one on the region, so views in MainSystemContent share one instance. If the
            // region does not exist, FittingContext stays null.
            if (_RegionManager.Regions.ContainsRegionWithName("MainSystemContent"))
            {
                FittingContext = _RegionManager.Regions["MainSystemContent"].Context as FittingContext;
                if (FittingContext == null)
                {
                    FittingContext = new FittingContext();
                    _RegionManager.Regions["MainSystemContent"].Context = FittingContext;
                }
            }


            CalibrateCommand = new AnalyticsDelegateCommand(Calibrate, AdvancedFeaturesAutomationIds.CalibrateAction);
            SaveCommand = new AnalyticsDelegateCommand(() =>
            {
                Save().Await();
            }, CanSave, AdvancedFeaturesAutomationIds.SaveAction)
                .ObservesProperty(() => IsCloudMajorFirmwareVersionSupported);

            InitializeStrings();
            CanModify = _SessionHandler.CanModifySession;

            // Covers a catalog that finished loading all modules before this view model was built.
            // Otherwise CanNavigate waits for ModulesLoadedEvent, whose subscription is only made
            // in Initialize.
            if (moduleCatalog is CyveZoModuleConfigurationCatalog c && c.AreAllModulesLoaded)
            {
                OnModulesLoadedEvent(null);
            }
        }

        private void InitializeStrings()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }


        /// <summary>
        /// The IsInitialized guard stops repeated calls from subscribing handlers twice, and
        /// Dispose clears it so a later call subscribes again.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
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
                _EventAggregator.GetEvent<FittingTypeChangedEvent>()?.Subscribe(OnFittingTypeChanged);
                IsInitialized = true;
            }
        }

        /// <summary>
        /// ConfigureAwait(true) resumes on the captured context, so the property setters inside
        /// RefreshControls run there.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(true);
            await RefreshControls();
        }

        /// <summary>
        /// The firmware refresh is awaited first so that the cloud versions are stored on the
        /// session before support is evaluated. CanModify is re-read from the session on every
        /// refresh.
        /// </summary>
        private async Task RefreshControls()
        {
            await RefreshCloudMajorFirmwareVersion();
            SetIsCalibrationActive();
            CanModify = _SessionHandler.CanModifySession;
        }


        /// <summary>
        /// Changes the tooltip only while the firmware is unsupported and leaves the previous value
        /// in place when it is supported. For a single unsupported side it compares that side's
        /// cloud and device versions, showing the higher as new and the lower as current. For
        /// example, if the cloud holds the newer version, the cloud value appears after
        /// NewFirmwareVersion and the device value after CurrentFirmwareVersion. For both sides
        /// only the info text is used, and any other side value leaves the tooltip as it is.
        /// </summary>
        private void SetCloudMajorFirmwareVersionNotSupportedTooltip()
        {
            if (!IsCloudMajorFirmwareVersionSupported)
            {
                var sideNotSupported = _SessionHandler.GetCloudMajorFirmwareVersionNotSupportedSide();
                if (sideNotSupported.IsMonaural())
                {
                    var cloudVersion = sideNotSupported == EarSide.Left
                        ? _SessionHandler.LeftCloudHIFirmwareVersion
                        : _SessionHandler.RightCloudHIFirmwareVersion;

                    var deviceVersion = _SessionHandler.GetDeviceFirmwareVersion(sideNotSupported);
                    string spaceString = " ";
                    string newlineString = Environment.NewLine;

                    CloudMajorFirmwareVersionNotSupportedToolTip =
                         GetString(this.GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo),
                                        newlineString,
                                        newlineString,
                                        this.GetString(RunTimeStringIDs.NewFirmwareVersion),
                                        spaceString,
                                        new ObjectName(-1, _SessionHandler.GetMaximumFirmwareVersion(cloudVersion, deviceVersion).ToString()),
                                        newlineString,
                                        this.GetString(RunTimeStringIDs.CurrentFirmwareVersion),
                                        spaceString,
                                        new ObjectName(-1, _SessionHandler.GetMinimumFirmwareVersion(cloudVersion, deviceVersion).ToString())
                                        );
                }
                else if (sideNotSupported.IsBinaural())
                {
                    CloudMajorFirmwareVersionNotSupportedToolTip =
                        GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo);
                }
            }
        }


        /// <summary>
        /// Recomputes the TSG and CROS items on every arrival at the page, because preferences or
        /// products may have changed while the page was away.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            SetTSGAvailability();
            SetCrosAvailability();
        }

        /// <summary>
        /// Always true, so Prism reuses this instance for every navigation request to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// False when there is no session handler or TSG is restricted. Otherwise true if either
        /// side's active product reports HasTsg, with a missing product counting as no TSG.
        /// </summary>
        private bool IsTSGSupportedByEitherProduct()
        {
            if (_SessionHandler == null || _SessionHandler.IsTsgRestricted())
            {
                return false;
            }

            return _SessionHandler.LeftActiveProduct?.HasTsg == true || _SessionHandler.RightActiveProduct?.HasTsg == true;
        }

        /// <summary>
        /// Does nothing if the navigator has no "TSG" item. Enabling also makes the item
        /// selectable, but disabling clears selectability only in the selected case handled below.
        /// </summary>
        private void SetTSGAvailability()
        {
            var tsgNavigationItem = _SyneNia?.GetNavigationItem("TSG");
            if (tsgNavigationItem == null)
            {
                return;
            }

            // By default set to false when we enter Advanced view and load dummy program, later on enable / disable based on drt bools
            if (_SessionHandler?.IsDummyProgramActive == true)
            {
                tsgNavigationItem.IsEnabled = false;
            }
            else
            {
                // Both preferences and product support are required: a false value for either
                // preference disables TSG even when a product supports it.
                var showTSGMenu = _PreferenceService.GetValue<bool>("ShowTSGMenuItem");

                var showTSGControls = _PreferenceService.GetValue<bool>("ShowTSGControls");

                tsgNavigationItem.IsEnabled = showTSGMenu && IsTSGSupportedByEitherProduct() && showTSGControls;

                if (tsgNavigationItem.IsEnabled && !tsgNavigationItem.IsSelectable)
                {
                    tsgNavigationItem.IsSelectable = true;
                }
            }
            
            // if TSG page is setup and user comes back to the view then select the first page
            if (!tsgNavigationItem.IsEnabled && tsgNavigationItem.IsSelected)
            {
                tsgNavigationItem.IsSelectable = false;
                var nvFirst = NavigationItems?.FirstOrDefault();
                if (nvFirst != null)
                {
                    nvFirst.IsSelected = true;
                    nvFirst.NavigateCommand?.Execute(null);
                }
            }
        }

        /// <summary>
        /// Does nothing if the navigator has no "CrosBiCros" item. Visibility depends only on
        /// product support and fitting type. Being enabled additionally requires the CROS handler
        /// to report enabled and the session not to be one side connected and one side simulated.
        /// </summary>
        private void SetCrosAvailability()
        {
            var bim = _SyneNia?.GetNavigationItem("CrosBiCros");
            if (bim == null)
            {
                return;
            }

            // With no CROS transmitter support the item is hidden. If the selected entry in
            // NavigationItems is CrosBiCros, it is deselected, made unselectable and replaced by
            // the Speech page.
            if (!IsCrosSupportedByProducts())
            {
                bim.IsVisible = false;
                NavigationItem nv = NavigationItems.FirstOrDefault(nv => nv.IsSelected == true);
                if (nv?.NavigationID == "CrosBiCros")
                {
                    nv.IsSelected = false;
                    nv.IsSelectable = false;
                    NavigateToFirstPage();
                }
                return;
            }

            // Hidden for Monaural and Bilateral fitting types and shown for any other type.
            bim.IsVisible = (_SessionHandler.FittingType != FittingTypes.Monaural && _SessionHandler.FittingType != FittingTypes.Bilateral);

            if (_CrosHandler.CrosBiCrosEnabled() && !_SessionHandler.IsOneSideConnectedOneSideSimulated())
            {
                bim.IsEnabled = true;
                if (bim.IsVisible && !bim.IsSelectable)
                {
                    bim.IsSelectable = true;
                }
            }
            else
            {
                bim.IsEnabled = false;
                bim.IsVisible = (_SessionHandler.FittingType != FittingTypes.Monaural && _SessionHandler.FittingType != FittingTypes.Bilateral);


                // Whenever this branch runs, bim.IsEnabled is false, so the check reduces to
                // whether the item is selected. A selected item is deselected and the view falls
                // back to Speech.
                if (bim.IsSelected && !bim.IsEnabled)
                {
                    bim.IsSelected = false;
                    bim.IsSelectable = false;
                    NavigateToFirstPage();
                }
            }
        }

        /// <summary>
        /// Despite the name, targets the navigator's "Speech" item rather than the first entry of
        /// NavigationItems. It selects the item, makes it selectable and runs its navigate command,
        /// and does nothing if no such item exists.
        /// </summary>
        private void NavigateToFirstPage()
        {
            var nvFirst = _SyneNia.GetNavigationItem("Speech");
            if (nvFirst != null)
            {
                nvFirst.IsSelected = true;
                nvFirst.IsSelectable = true;
                nvFirst.NavigateCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Requires active products on both sides; with only one side present it returns false even
        /// if that product supports CROS transmit. With both present, one supporting side is
        /// enough.
        /// </summary>
        private bool IsCrosSupportedByProducts()
        {
            if (_SessionHandler != null && _SessionHandler.LeftActiveProduct != null && _SessionHandler.RightActiveProduct != null)
            {
                return (_SessionHandler.LeftActiveProduct.ProductStore?.IsCrosTxSupported == true || _SessionHandler.RightActiveProduct.ProductStore?.IsCrosTxSupported == true);
            }
            return false;
        }

        private bool IsCloudSession()
        {
            return _SessionHandler?.CanSaveFittingToCloud() == true;
        }

        private bool IsUserSignedIn => _SessionHandler?.IsUserSignedIn == true;

        /// <summary>
        /// A missing product or product store counts as supported (false). Otherwise a product is
        /// unsupported when it is not wireless or its supported-accessories list is null or empty.
        /// </summary>
        private bool AccessoriesNotSupported(IActiveProduct ap)
        {
            if (ap == null || ap.ProductStore == null)
            {
                return false;
            }

            return !ap.IsWireless || ap.ProductStore.SupportedAccessories == null ||
                   ap.ProductStore.SupportedAccessories.Count == 0;
        }

        /// <summary>
        /// True only when the session handler exists, at least one side's product is connected, the
        /// session can be modified and the CROS receiver side is not disconnected.
        /// </summary>
        private void SetIsCalibrationActive()
        {
             IsCalibrationActive = _SessionHandler != null &&
                   ((_SessionHandler.RightActiveProduct != null && _SessionHandler.RightActiveProduct.IsConnected) ||
                    (_SessionHandler.LeftActiveProduct != null && _SessionHandler.LeftActiveProduct.IsConnected)) &&
                   _SessionHandler.CanModifySession && !IsCrosRxDisConnected();
        }

        /// <summary>
        /// Only a single-sided receiver side is checked. It reports disconnected when that side's
        /// product exists but is not connected; a missing product, or a side value that is not
        /// monaural, gives false.
        /// </summary>
        private bool IsCrosRxDisConnected()
        {
            if (_CrosHandler == null)
            {
                return false;
            }

            EarSide side = _CrosHandler.RxSide;

            if (side.IsMonaural())
            {
                return side == EarSide.Left
                    ? _SessionHandler.LeftActiveProduct != null && !_SessionHandler.LeftActiveProduct.IsConnected
                    : _SessionHandler.RightActiveProduct != null && !_SessionHandler.RightActiveProduct.IsConnected;
            }

            return false;
        }

        private void OnModulesLoadedEvent(object obj)
        {
            CanNavigate = true;
        }
        /// <summary>
        /// Any other read-status update is ignored. A successful read refreshes firmware support
        /// and CanModify but not calibration state.
        /// </summary>
        private void OnReadStatusChanged(Tuple<object, int?, bool> args)
        {
            if (args != null)
            {
                // if product type is read and read was successfull.
                if (args.Item2 != null && args.Item3)
                {
                    RefreshCloudMajorFirmwareVersion().Await();
                    CanModify = _SessionHandler.CanModifySession;
                }
            }
        }

        private void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> args)
        {
            if (args != null)
            {
                SetCrosAvailability();
            }
        }

        /// <summary>
        /// Order matters: versions are loaded before support is evaluated, and the support flag is
        /// set before the tooltip, which reads it.
        /// </summary>
        private async Task RefreshCloudMajorFirmwareVersion()
        {
            await SetCloudHIFirmwareVersionsAsync();
            IsCloudMajorFirmwareVersionSupported = _SessionHandler.IsCloudMajorFirmwareVersionSupported();
            SetCloudMajorFirmwareVersionNotSupportedTooltip();
        }

        /// <summary>
        /// Runs only when the session can save to the cloud and the user is signed in. Otherwise
        /// the session's cloud firmware versions are left untouched.
        /// </summary>
        public async Task SetCloudHIFirmwareVersionsAsync()
        {
            //Set CloudDetails From the CloudServices aand pass the values to Session
            if (IsCloudSession() && IsUserSignedIn)
            {
                List<HearingInstrumentDataModel>
                hearingInstrumentDataModels = _SessionHandler.GetLastFittedHearingInstrumentDataModels(true);
                HearingInstrumentDataModelCollection cloudHIFirmwareVersions = await _CloudServices.RemoteFirmwareUpdateServices.GetCloudHIDataModelCollection(hearingInstrumentDataModels).ConfigureAwait(true);
                _SessionHandler.SetCloudHIFirmwareVersions(cloudHIFirmwareVersions);
            }
        }

        /// <summary>
        /// First removes the fitting on each side that has an active product but no audiogram, so
        /// HasValidFittedProduct sees the pruned state. If no valid fitted product remains, it
        /// removes the fitting on the active product side and requests the launch pad.
        /// </summary>
        public async Task EvaluateCanPerformFitting()
        {
            if (!_SessionHandler.HasAudiogramForSide(EarSide.Left) && _SessionHandler.LeftActiveProduct != null)
            {
                await _SessionHandler.RemoveFittingForSideAsync(EarSide.Left, true, true, true).ConfigureAwait(true);
            }

            if (!_SessionHandler.HasAudiogramForSide(EarSide.Right) && _SessionHandler.RightActiveProduct != null)
            {
                await _SessionHandler.RemoveFittingForSideAsync(EarSide.Right, true, true, true).ConfigureAwait(true);
            }
            
            var isFittingPerformed = _SessionHandler.HasValidFittedProduct();

            if (!isFittingPerformed)
            {
                await _SessionHandler.RemoveFittingForSideAsync(_SessionHandler.GetActiveProductSide(), true, true, true).ConfigureAwait(true);
                await _SystemStateService.RequestLaunchPad();
            }
        }

        /// <summary>
        /// The dialog title comes from ManageAccessories. When there is no dialog service, a
        /// completed task is returned, so callers can still await it.
        /// </summary>
        private Task ShowAccessoriesDialog()
        {
            var dialogParameters = new DialogParameters
            {
                {"Title", StringService.GetString(RunTimeStringIDs.ManageAccessories)}
            };

            return CyveZoDialogService?.ShowAsync("AccessoriesPairingPopupView", dialogParameters) ?? Task.CompletedTask;
        }

        private bool CanSave()
        {
            return IsCloudMajorFirmwareVersionSupported;
        }

        /// <summary>
        /// Resolves ISaveInvoker from the container on each call. The combined flags request a save
        /// to the database, the instrument, the instrument cloud and the client cloud in one
        /// BeginSave.
        /// </summary>
        private Task Save()
        {
            CyveZoLogger.Instance.Log("Workflow:: Fitting - Save", Category.Workflow);
            return ContainerLocator.Container.Resolve<ISaveInvoker>()
                .BeginSave(SaveOptions.Database | SaveOptions.Instrument | SaveOptions.SaveInstrumentCloud | SaveOptions.SaveClientCloud);
        }

        /// <summary>
        /// Two-step navigation: InstrumentDetailsMain is shown in MainContent, then the DFS
        /// calibration view in InstrumentSetupWholeRegion. CalibrateCommand has no can-execute
        /// predicate, and IsCalibrationActive is not consulted here.
        /// </summary>
        private void Calibrate()
        {
            CyveZoLogger.Instance.Log("Workflow:: Fitting - Calibrate DFS", Category.Workflow);
            _RegionManager.NavigateTo("InstrumentDetailsMain").In("MainContent", null).ThenTo(DFSCalibrationView).In("InstrumentSetupWholeRegion");
        }

        private void OnConnectionStatusChangedEvent(EarSide side)
        {
            OnConnectionStatusChangedEventAsync(side).Await();
        }

        /// <summary>
        /// The CROS item is recomputed after the refresh, since a connection change can alter
        /// whether CROS is enabled.
        /// </summary>
        private async Task OnConnectionStatusChangedEventAsync(EarSide side)
        {
            await RefreshControls();
            SetCrosAvailability();
        }

        private void OnConnectionEstablished(EarSide obj)
        {
            RefreshControls().Await();
        }

        private void ProductCleared(EventArgs<EarSide> obj)
        {
            RefreshControls().Await();
        }

        private void OnInstrumentReadCompleted(EventArgs obj)
        {
            RefreshControls().Await();
        }

        /// <summary>
        /// The flag is cleared before AttemptConnection, so a second host-load event does not
        /// repeat the request. The refresh and CROS update run on every host load regardless of the
        /// flag.
        /// </summary>
        private async void OnHostLoadCompleted(EventArgs obj)
        {
            if (_RequestConnectionAfterHostLoadCompleted)
            {
                _RequestConnectionAfterHostLoadCompleted = false;
                AttemptConnection();
            }

            await RefreshControls();
            SetCrosAvailability();
        }

        /// <summary>
        /// The static flag makes the request at most once across all instances until Dispose resets
        /// it.
        /// </summary>
        private void AttemptConnection()
        {
            if (_IsConnectionAlreadyAttempted == false)
            {
                _IsConnectionAlreadyAttempted = true;
                _EventAggregator.GetEvent<RequestConnectionEvent>().Publish();
            }
        }

        /// <summary>
        /// Activating a product can change TSG and CROS support, so both navigation items are
        /// recomputed after the refresh.
        /// </summary>
        private void OnProductActivated(EventArgs<EarSide> obj)
        {
            RefreshControls().Await();
            SetTSGAvailability();
            SetCrosAvailability();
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

        /// <summary>
        /// Unsubscribes the same handlers that Initialize subscribed, with the same
        /// null-conditional calls on the last three events. Resetting the static flag lets the next
        /// instance request a connection again.
        /// </summary>
        public override void Dispose()
        {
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
            _EventAggregator.GetEvent<FittingTypeChangedEvent>()?.Unsubscribe(OnFittingTypeChanged);
            _IsConnectionAlreadyAttempted = false;
            IsInitialized = false;
        }

        /// <summary>
        /// Runs the same save as SaveCommand but skips the CanSave check.
        /// </summary>
        private void SaveAndWait()
        {
            Save().Await();
        }
    }
}
