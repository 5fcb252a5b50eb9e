/*
 * Drives the data logging page of a patient view: it builds the left-hand navigation entries,
 * switches the shared ADLViewModel between its charts, and places the matching views into the
 * patient regions. Initialize creates the ADLViewModel and hooks its loading and data events, and
 * then InitializeAsync builds a DataLoggingController around it and opens the first chart. While
 * the ADLViewModel reports loading, the main content shows LoadingView and navigation requests are
 * only remembered. A connection status change swaps in a fresh controller. The DataChanged hook is
 * switched on and off through one flag as the user enters and leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Unity;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.Fuse2.Controls.Navigation;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Patient.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public class DataLoggingViewModel : LandingPageViewModel, IRegionContextAware<IPatientContext>,
        IConfirmNavigationRequest, INavigationAware
    {
        /// <summary>
        /// Key of the page last shown by Navigate; it is reset to "UseTimePerProgram" in
        /// Initialize.
        /// </summary>
        private string _CurrentTarget = string.Empty;
        /// <summary>
        /// Key of the page shown before _CurrentTarget, or the page asked for while loading was in
        /// progress.
        /// </summary>
        private string _PreviousTarget = string.Empty;
        private readonly IRegionManager _RegionManager;
        private readonly IPreferenceService _PreferenceService;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPIADLHandler _AdlHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        private readonly ICloudServices _CloudServices;
        private readonly ICyveZoLogger _Logger;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        private IADLReportService _AdlReportService;
        private bool _IsLoading;
        /// <summary>
        /// Replaced whenever the connection status changes, so it can be null before
        /// InitializeAsync has run.
        /// </summary>
        private DataLoggingController _DataloggingController;
        private ObservableCollection<NavigationItem> _DataLoggingNavigationItems = new ObservableCollection<NavigationItem>();
        private bool _IsSubscribedDataChanged;
        private ADLViewModel _ADLViewModel;
        private SubscriptionToken _ConnectionStatusChangedToken;
        /// <summary>
        /// Navigation ids whose item has already been registered with the "DataLoggingNavigation"
        /// region, so each id is registered only once.
        /// </summary>
        private readonly HashSet<string> _RegisteredNavigationIds = new HashSet<string>();

        public ICommand GenerateAndSaveAsPdfCommand { get; }

        // this property is used to subscribe or unsubscribe from the DataChanged event from the ADLViewModel.
        // The problem is that event handlers are kept to the last instance of ADLViewModel ( as long as we can subscribe
        // to it ). So in case we are coming from DataLoggingViewModel and go into other legacy view we need to unsubscribe
        // from the event If we have modules not subscribed from ADLViewModel this property can be removed
        internal bool IsSubscribedToDataChangedEvent
        {
            get
            {
                return _IsSubscribedDataChanged;
            }
            set
            {
                // SetProperty returns true only when the value really changes, so the handler is
                // added or removed at most once per transition and never attached twice. If
                // ADLViewModel is still null at that moment, only the flag changes and no handler
                // is attached.
                if (SetProperty(ref _IsSubscribedDataChanged, value))
                {
                    if (ADLViewModel != null)
                    {
                        if (_IsSubscribedDataChanged)
                        {
                            ADLViewModel.DataChanged += ADLViewModel_DataChanged;
                        }
                        else
                        {
                            ADLViewModel.DataChanged -= ADLViewModel_DataChanged;
                        }
                    }
                }
            }
        }

        //This is the actual model that is wrapped by all these view models.
        public ADLViewModel ADLViewModel
        {
            get
            {
                return _ADLViewModel;
            }
            set
            {
                SetProperty(ref _ADLViewModel, value);
            }
        }

        public ObservableCollection<NavigationItem> DataLoggingNavigationItems
        {
            get { return _DataLoggingNavigationItems; }
            set { SetProperty(ref _DataLoggingNavigationItems, value); }
        }

        private IPatientContext _RegionContext;

        public IPatientContext RegionContext
        {
            get { return _RegionContext; }
            set
            {
                // Every context assigned to this page is marked as being in data logging or
                // timeline mode.
                SetProperty(ref _RegionContext, value);
                if (_RegionContext != null)
                    RegionContext.IsDataLoggingOrTimeLine = true;
            }
        }

        /// <summary>
        /// Passes null for every dependency, so all framework handlers, the report service and the
        /// region manager stay null.
        /// </summary>
        public DataLoggingViewModel()
            : this(null, null, null, null, null, null, null, null, null,
                 null, null, null, null, null, null, null)
        {
        }

        public DataLoggingViewModel(IEventAggregator eventAggregator, IStringServiceManager stringService,
        IRegionManager regionManager, IFittingFrameWorkAPI framework, IPreferenceService preferenceService,
        ICloudServices cloudServices, ICyveZoLogger logger, ICyveZoDialogService cyvezoDialogService,
        IFittingAPISessionPropertiesHandler sessionHandler, IComponentFactory componentFactory, IConfigMan configMan, IFittingAPIHostHandler hostHandler, IFittingAPICrosBiCrosHandler crosHandler, IADLReportService adlReportService, IWebpageActionRequest webpageActionRequest, IControlsExtendedFactory controlsExtendedFactory)
            : base(regionManager, stringService, cyvezoDialogService, sessionHandler, componentFactory, configMan, hostHandler, preferenceService, eventAggregator, webpageActionRequest)
        {
            _EventAggregator = eventAggregator;
            _RegionManager = regionManager;

            // The session, features, ADL and CROS handlers and the report service are kept only
            // when a framework is supplied, even though crosHandler and adlReportService arrive as
            // separate arguments.
            if (framework != null)
            {
                _SessionProperties = framework.SessionProperties;
                _FeaturesHandler = framework.Features;
                _AdlHandler = framework.ADL;
                _CrosHandler = crosHandler;
                _AdlReportService = adlReportService;
            }
            _ControlsExtendedFactory = controlsExtendedFactory;

            // The command can always run because CanGenerateAndSave returns true.
            GenerateAndSaveAsPdfCommand = new DelegateCommand(
                () => OnGenerateAndSaveReport().Await(),
                () => CanGenerateAndSave());
            _PreferenceService = preferenceService;
            _CloudServices = cloudServices;
            _Logger = logger;
        }

        /// <summary>
        /// Runs for either ear side: the DataChanged hook is dropped, the old controller is
        /// disposed, and a new one is built, which ends on the "UseTimePerProgram" chart.
        /// </summary>
        private Task OnConnectionStatusChanged(EarSide side)
        {
            // do not subscribe here as we can get the last instance of it in legacy controls and we do not want it
            IsSubscribedToDataChangedEvent = false;
            _DataloggingController.Dispose();
            return InitializeController();
        }

        public override void Initialize()
        {
            // A second call is ignored, so events and the connection status subscription are
            // hooked only once per instance.
            if (IsInitialized == true)
                return;

            base.Initialize();
            AddStrings(typeof(ADLLocalStrings));

            _CurrentTarget = _PreviousTarget = "UseTimePerProgram";
            // Without session properties the ADLViewModel is built with modification disabled
            // (false).
            ADLViewModel = new ADLViewModel(StringService, _SessionProperties?.CanModifySession ?? false);
            ADLViewModel.Initialize();
            ADLViewModel.LoadingStart += ADLViewModel_LoadingStart;
            ADLViewModel.LoadingComplete += ADLViewModel_LoadingComplete;
            // This has to come after ADLViewModel is assigned, because the flag setter only
            // attaches DataChanged when ADLViewModel is not null.
            IsSubscribedToDataChangedEvent = true;
            // If we already initialized the datalogging we need to dispose of previous instances first.
            _DataloggingController?.Dispose();
            BuildNavigationItems();
            // The token is kept so that Dispose can remove exactly this subscription.
            _ConnectionStatusChangedToken = _EventAggregator?.GetEvent<ConnectionStatusChangedEvent>().Subscribe((side) => OnConnectionStatusChanged(side).Await());
            IsInitialized = true;
        }

        /// <summary>
        /// The "UseTimePerProgram" item is always present, so the list is never empty. The three
        /// volume items appear when either ear qualifies in ShowVCRelatedNavigation, and the
        /// binaural item appears only when both ears qualify.
        /// </summary>
        private void BuildNavigationItems()
        {
            var navigationItems = new ObservableCollection<NavigationItem>();
            navigationItems.Add(CreateNavigationItem("7671", "UseTimePerProgram"));

            if (ShowVCRelatedNavigation())
            {
                navigationItems.Add(CreateNavigationItem("3992", "VolChangeOverTime"));
                navigationItems.Add(CreateNavigationItem("3993", "VolPerProgram"));
                navigationItems.Add(CreateNavigationItem("3994", "VolPerEnv"));
            }

            if (ShowBinauralProcessingNavigation())
            {
                navigationItems.Add(CreateNavigationItem("6399", "BinauralProcessing"));
            }

            // A new collection is assigned rather than the old one being edited, so bindings
            // receive a single property change.
            DataLoggingNavigationItems = navigationItems;
        }

        public override Task InitializeAsync()
        {
            return InitializeController();
        }

        /// <summary>
        /// ConfigureAwait(true) resumes on the captured context, so Navigate runs there after the
        /// controller has finished initializing.
        /// </summary>
        public async Task InitializeController()
        {
            _DataloggingController = new DataLoggingController(_EventAggregator, StringService, ADLViewModel,
            _SessionProperties, _FeaturesHandler, _AdlHandler, _CrosHandler, _PreferenceService, _CloudServices, _Logger, ConfigMan, _ControlsExtendedFactory, ShowSnackBar);
            await _DataloggingController.InitializeAsync().ConfigureAwait(true);
            Navigate("UseTimePerProgram");
        }

        public void Navigate(string target)
        {
            // Null or empty targets are ignored; ADLViewModel_DataChanged relies on this when no
            // item is found.
            if (!String.IsNullOrEmpty(target))
            {

                // While loading, any target except "DataLoggingLoading" is stored in
                // _PreviousTarget and not shown. A "DataLoggingLoading" request during loading
                // also does nothing, because the else branch is skipped.
                if (_IsLoading)
                {
                    if (target != "DataLoggingLoading")
                    {
                        _PreviousTarget = target;
                        return;
                    }
                }
                else if (ADLViewModel != null && ADLViewModel.Charts != null)
                {
                    // The loading page is never recorded as a previous target.
                    if (_CurrentTarget != "DataLoggingLoading")
                    {
                        _PreviousTarget = _CurrentTarget;
                    }

                    switch (target)
                    {
                        case "UseTimePerProgram":
                            // The four chart targets pick their chart from ADLViewModel.Charts by
                            // ADLChart key and share "ChartsView"; only the chart selected in
                            // CurrentPrimaryChart differs.
                            ADLViewModel.CurrentPrimaryChart = ADLViewModel.Charts[ADLChart.UseTimePerProgram];
                            NavigateToPage("DataLoggingChartsContent", "ChartsView");
                            break;
                        case "VolChangeOverTime":
                            ADLViewModel.CurrentPrimaryChart = ADLViewModel.Charts[ADLChart.VolOverTime];
                            NavigateToPage("DataLoggingChartsContent", "ChartsView");
                            break;
                        case "VolPerProgram":
                            ADLViewModel.CurrentPrimaryChart = ADLViewModel.Charts[ADLChart.VolPerProgram];
                            NavigateToPage("DataLoggingChartsContent", "ChartsView");
                            break;
                        case "BinauralProcessing":
                            NavigateToPage("DataLoggingChartsContent", "BinauralProcessingView");
                            break;
                        case "VolPerEnv":
                            ADLViewModel.CurrentPrimaryChart = ADLViewModel.Charts[ADLChart.VolPerEnv];
                            NavigateToPage("DataLoggingChartsContent", "ChartsView");
                            break;
                        case "ObservationChart":
                            // Without a current observation nothing is shown, but _CurrentTarget
                            // still becomes "ObservationChart" below.
                            if (ADLViewModel.CurrentObservation != null)
                            {
                                var parameters = new NavigationParameters();
                                // _CurrentTarget still holds the page the user came from here.
                                // Prism turns the parameters into a query string appended to
                                // "ObservationChartView", e.g. CurrentRegion=BinauralProcessing.
                                parameters.Add("CurrentRegion", _CurrentTarget);
                                NavigateToPage("DataLoggingChartsContent", new Uri("ObservationChartView" + parameters, UriKind.Relative));
                            }
                            break;
                        case "DataLoggingLoading":
                            NavigateToBasePage("LoadingView");
                            break;
                    }

                    // This is also set for a key that matches no case, in which case no view
                    // changes.
                    _CurrentTarget = target;
                }
            }
        }

        /// <summary>
        /// Replaces the whole "PatientMainContent" region; LoadingView and DataLoggingView are the
        /// two views swapped in there.
        /// </summary>
        private IRegionManager NavigateToBasePage(string viewName = "DataLoggingView")
        {
            return _RegionManager.NavigateTo(viewName).In("PatientMainContent");
        }

        /// <summary>
        /// The data logging shell is navigated first so that the "DataLoggingChartsContent" region
        /// exists before the inner view is requested.
        /// </summary>
        private void NavigateToPage(string regionName, string viewName)
        {
            NavigateToBasePage("DataLoggingView").ThenTo(viewName).In(regionName);
        }

        private void NavigateToPage(string regionName, Uri uri)
        {
            NavigateToBasePage("DataLoggingView").RequestNavigate(regionName, uri);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // The existing view instance is reused for every navigation request.
            return true;
        }

        /// <summary>
        /// Leaving the page drops the DataChanged hook and closes open snackbars before the
        /// preference service call.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            IsSubscribedToDataChangedEvent = false;
            MaterialSnackbarItem = MaterialSnackbarItem.CloseMaterialSnackbarItems();

            _PreferenceService.SetIsPreferenceOESCouplerConvertedToDefault();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (RegionContext != null)
                RegionContext.IsDataLoggingOrTimeLine = true;

            IsSubscribedToDataChangedEvent = true;

            // Returning while data is still loading shows LoadingView instead of the charts.
            if (_IsLoading)
            {
                _RegionManager.RequestNavigate("PatientMainContent", "LoadingView");
            }
            // The items are rebuilt because the products in the session may have changed since the
            // last visit.
            BuildNavigationItems();
        }

        private Task ShowSnackBar()
        {
            // Snackbars are suppressed until Initialize has completed; otherwise an already
            // completed task is returned.
            if (IsInitialized)
            {
                return ShowSnackBarsIfNeeded("DataLoggingView");
            }

            return Task.CompletedTask;
        }

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // The hook stays on only when the navigation target's original string is exactly
            // "DataLoggingView" (ordinal comparison); the request itself is always allowed.
            IsSubscribedToDataChangedEvent = string.Equals(navigationContext?.Uri?.OriginalString, "DataLoggingView", StringComparison.Ordinal);
            //Action<bool>() continuationCallback can be null! Let’s avoid NullReferenceException.
            continuationCallback?.Invoke(true);
        }

        /// <summary>
        /// This method contains the checks that will be made on whether the save can be performed.
        /// </summary>
        /// <returns></returns>
        private bool CanGenerateAndSave()
        {
            return true;
        }

        private Task OnGenerateAndSaveReport()
        {
            return _AdlReportService?.GenerateReportAndSaveAsPdf(ADLViewModel, GetPhysicalString(ADLLocalStrings.ADLReportTitle));
        }

        private void ADLViewModel_LoadingComplete(object sender, EventArgs e)
        {
            _IsLoading = false;
            NavigateToBasePage("DataLoggingView");
        }

        private void ADLViewModel_LoadingStart(object sender, EventArgs e)
        {
            _IsLoading = true;
            NavigateToBasePage("LoadingView");
        }

        private void ADLViewModel_DataChanged(object sender, EventArgs e)
        {
            // Non-null arguments are ignored here.
            if (e == null)
            {
                // Only in the case of a data change are the event args null.
                BuildNavigationItems();
                // A target that the rebuilt list no longer offers, such as "ObservationChart" or a
                // volume chart after the VC conditions stop holding, yields null here. The page
                // then falls back to the first item, which is always "UseTimePerProgram".
                var newNavigationId = DataLoggingNavigationItems?.FirstOrDefault(i => i?.NavigationID == _CurrentTarget);
                if (newNavigationId == null)
                {
                    // if the current target is not available - show the first available
                    newNavigationId = DataLoggingNavigationItems?.FirstOrDefault();
                    if (newNavigationId != null)
                        newNavigationId.IsSelected = true;
                }
                Navigate(newNavigationId?.NavigationID);
            }
        }

        /// <summary>
        /// header is a string id resolved through GetString. regionName serves both as the
        /// NavigationID and as the Navigate key that the item's action passes.
        /// </summary>
        private NavigationItem CreateNavigationItem(string header, string regionName)
        {
            var navItem = new NavigationItem();
            navItem.Header = GetString(header);
            navItem.NavigationID = regionName;
            navItem.NavigateAction = () => Navigate(regionName);
            // Each navigation id registers a view factory with the navigation region only once,
            // although BuildNavigationItems runs on every navigation to this view.
            if (_RegisteredNavigationIds.Add(regionName))
                _RegionManager.RegisterViewWithRegion("DataLoggingNavigation", () => navItem);
            return navItem;
        }

        /// <summary>
        /// Both parts must hold: CROS/BiCROS enabled and a transmitter side other than None.
        /// </summary>
        private bool IsCrosSession { get { return _CrosHandler.CrosBiCrosEnabled() && (_CrosHandler.TxSide != EarSide.None); } }

        private bool ShowBinauralProcessingNavigation()
        {
            var retValue = false;
            var rightProduct = _SessionProperties?.GetActiveProduct(EarSide.Right)?.ProductStore;
            var leftProduct = _SessionProperties?.GetActiveProduct(EarSide.Left)?.ProductStore;

            // Both ears need a product store that is dual-microphone and E2E-supported. The CROS
            // check comes last, so _CrosHandler is consulted only when both products qualify.
            if (rightProduct != null && leftProduct != null && rightProduct.IsDualMicroPhoneDevices && leftProduct.IsDualMicroPhoneDevices && rightProduct.IsE2ESupported && leftProduct.IsE2ESupported && !IsCrosSession)
                retValue = true;

            return retValue;
        }

        private bool ShowVCRelatedNavigation()
        {
            bool retValue = false;
            // One qualifying ear is enough for all three volume entries.
            if (ShowVCRelatedNavigationOnSide(EarSide.Right) || ShowVCRelatedNavigationOnSide(EarSide.Left))
                retValue = true;
            return retValue;
        }

        private bool ShowVCRelatedNavigationOnSide(EarSide side)
        {
            bool retValue = false;
            // Both the active product's store and the side's active product must be present, or
            // the side does not qualify.
            var product = _SessionProperties?.GetActiveProduct(side)?.ProductStore;
            var activeProduct = (side == EarSide.Right) ? _SessionProperties?.RightActiveProduct : _SessionProperties?.LeftActiveProduct;
            if (product != null && activeProduct != null)
            {
                const int VCOption = 0x01;
                // Only bit 0 is tested, e.g. Options 0x05 gives 0x05 & 0x01 = 0x01 (qualifies),
                // while 0x04 gives 0 and falls through to the accessory check.
                if ((activeProduct.Options & VCOption) == VCOption)
                {
                    retValue = true;
                }
                else
                {
                    if (product.IsWireless)
                    {
                        // A wireless product also qualifies when it supports a valid accessory of
                        // type RemoteControl.
                        var vcAccessory = product.SupportedAccessories?.Find(acc => acc.Type == FuseAccessoryType.RemoteControl && acc.IsValid);
                        if (product.SupportedAccessories != null && vcAccessory != null)
                        {
                            return true;
                        }
                    }
                }
            }

            return retValue;
        }

        public override void Dispose()
        {
            base.Dispose();


            // part of the unsubscribe mechanism. Not really useful unless we have legacy tabs subscribing to the same event.
            IsSubscribedToDataChangedEvent = false;

            // The controller is disposed before the ADLViewModel it wraps.
            _DataloggingController?.Dispose();
            _DataloggingController = null;

            DataLoggingNavigationItems?.Clear();
            DataLoggingNavigationItems = null;

            if (ADLViewModel != null)
            {
                ADLViewModel.DataChanged -= ADLViewModel_DataChanged;
                ADLViewModel.LoadingStart -= ADLViewModel_LoadingStart;
                ADLViewModel.LoadingComplete -= ADLViewModel_LoadingComplete;
                ADLViewModel.Dispose();
                ADLViewModel = null;
            }

            // Removes only this instance's subscription, using the token kept in Initialize.
            _EventAggregator?.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(_ConnectionStatusChangedToken);
        }

        /// <summary>
        /// String ids registered with AddStrings in Initialize; BuildNavigationItems and
        /// OnGenerateAndSaveReport look up the same ids.
        /// </summary>
        private static class ADLLocalStrings
        {
            public const string Programs = "7671";
            public const string VolOverTime = "3992";
            public const string VolPerProgram = "3993";
            public const string VolPerEnv = "3994";
            public const string BinauralProcessing = "6399";
            public const string Observations = "2872";
            public const string NoObservations = "9365";
            public const string ADLReportTitle = "Data Logging";
            public const string SaveAsPDF = "11074";
        }
    }
}
