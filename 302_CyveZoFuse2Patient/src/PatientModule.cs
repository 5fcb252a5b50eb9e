/*
 * Registers the patient services and dialogs, then the patient views, navigation items and menu
 * provider. Prism calls RegisterTypes before OnInitialized. RegisterTypes also chains a
 * continuation onto the background LoadPreferences task that reads the RFT and live-assist flags.
 * OnInitialized awaits that continuation before registering views, so flag-gated views follow the
 * loaded preferences. The Patient and Profile navigation items first load PatientPage when its
 * nested region is missing.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Patient.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.Patient.ViewModels;
using CyveZo.Fuse2.Patient.Views;
using CyveZo.Fuse2.Patient.Views.LegalConsent;
using CyveZo.Fuse2.Patient.Views.Profile;
using CyveZo.Fuse2.Patient.Views.SpeechTestResult;
using CyveZo.Fuse2.Summary.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Patient
{
    public class PatientModule : IModule
    {
        private class StringIDs
        {
            public const string Patient = "3243";
            public const string Profile = "3244";
            public const string TimeLine = "9650";
            public const string DataLogging = "1989";
        }

        private const string SaveRemoteServiceRegion = "SaveRemoteServiceRegion";
        private const string SaveMainRegion = "SaveMainRegion";

        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly IConfigMan _ConfigMan;
        private readonly ISyneNia _SyneNia;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
        /// <summary>
        /// Both flags gate view registration. RegisterTypes reads them once the preferences have
        /// loaded.
        /// </summary>
        private bool _IsRftServiceEnabled;
        private bool _IsLiveAssistEnabled;
        /// <summary>
        /// Null until RegisterTypes runs; OnInitialized skips the wait when it is still null.
        /// </summary>
        private Task _RegisterTypes = null;

        public PatientModule(IRegionManager regionManager, ICyveZoLogger logger, ISyneNia syneNia, IConfigMan configMan, IMenuProviderRegistry menuProviderRegistry)
        {
            this._RegionManager = regionManager;
            this._Logger = logger;
            this._SyneNia = syneNia;
            this._ConfigMan = configMan;
            _MenuProviderRegistry = menuProviderRegistry;
        }

        /// <summary>
        /// The providers and services the patient views resolve, and the dialogs they open by name.
        /// The remote-service flags depend on the preferences, so they are read when those have
        /// loaded; OnInitialized waits for that.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Transient, so each resolution creates a new provider that resolves its own services;
            // the timeline services are one shared instance.
            containerRegistry.Register<IPatientMenusProvider, PatientMenusProvider>();
            containerRegistry.RegisterSingleton<ITimelineCloudServices, TimelineCloudServices>();
            containerRegistry.Register<IADLReportService, ADLReportService>();
            // The report service saves its PDF through the XPS runner.
            containerRegistry.Register<IXpsToPdfService, XpsToPdfRunner>();

            // Dialogs registered without a name are keyed by their view type name, so
            // PatientMenusProvider's "SpeechTestResultView" finds SpeechTestResultView; the two
            // with explicit names open under those names.
            containerRegistry.RegisterDialog<ChangeAudiogramDialogView>();
            containerRegistry.RegisterDialog<AudiogramConfirmRecalculateView>();
            containerRegistry.RegisterDialog<ConfirmRecalculateView>("ConfirmRecalculateWindow");
            containerRegistry.RegisterDialog<ConfirmExperienceLevelView>("ConfirmExperienceLevel");
            containerRegistry.RegisterDialog<SpeechTestResultView>();
            containerRegistry.RegisterDialog<SendRFTView>();

            // The continuation runs once LoadPreferences finishes, whatever its outcome; with no
            // config manager both flags default to false.
            _RegisterTypes = JALLERIXBackgroundService.GetTask("LoadPreferences").ContinueWith(_ =>
            {
                _IsRftServiceEnabled = _ConfigMan?.IsRftServiceEnabled() ?? false;
                _IsLiveAssistEnabled = _ConfigMan?.IsLiveAssistEnabled() ?? false;
            });
        }

        public async void OnInitialized(IContainerProvider containerProvider)
        {
            if (_RegisterTypes is not null)
            {
                // Deferring everything below until the flags are set keeps a disabled feature from
                // getting its views.
                await _RegisterTypes;
            }

            RegisterPatientViews();
            RegisterDataLoggingViews();
            RegisterSaveViews();
            RegisterPatientNavigation();
            _MenuProviderRegistry.RegisterProvider<IPatientMenusProvider>();

            _Logger.Log("PatientModule loaded successfully", XPlatform.Logging.Interfaces.Category.UI);
        }

        private void RegisterDataLoggingViews()
        {
            // Each type is added when the region is created, and navigation chooses among them.
            // LoadingView also goes into PatientMainContent.
            _RegionManager.RegisterViewWithRegion("DataLoggingChartsContent", typeof(LoadingView));
            _RegionManager.RegisterViewWithRegion("DataLoggingChartsContent", typeof(ChartsView));
            _RegionManager.RegisterViewWithRegion("DataLoggingChartsContent", typeof(ChartsPerEnvView));
            _RegionManager.RegisterViewWithRegion("DataLoggingChartsContent", typeof(ObservationChartView));
            _RegionManager.RegisterViewWithRegion("DataLoggingChartsContent", typeof(BinauralProcessingView));
        }

        private void RegisterSaveViews()
        {
            // Example: with RFT enabled, ServiceNotAvailableView and SendRFTFullScreenView go into
            // both the save regions and ConnectionFlowRootRegion; with it disabled, none of these
            // regions gets a view from this module.
            if (_IsRftServiceEnabled)
            {
                _RegionManager.RegisterViewWithRegion(SaveRemoteServiceRegion, typeof(ServiceNotAvailableView));
                _RegionManager.RegisterViewWithRegion(SaveMainRegion, typeof(SendRFTFullScreenView));
                _RegionManager.RegisterViewWithRegion("ConnectionFlowRootRegion", typeof(ServiceNotAvailableView));
                _RegionManager.RegisterViewWithRegion("ConnectionFlowRootRegion", typeof(SendRFTFullScreenView));
            }
        }

        private void RegisterPatientViews()
        {
            _RegionManager.RegisterViewWithRegion("MainContent", typeof(PatientPage));
            _RegionManager.RegisterViewWithRegion("PatientMainContent", typeof(ProfileView));
            // Either feature needs TimeLineView: with RFT off and live assist on it is still
            // registered, while the save views are not.
            if (_IsRftServiceEnabled || _IsLiveAssistEnabled)
            {
                _RegionManager.RegisterViewWithRegion("PatientMainContent", typeof(TimeLineView));
            }
            _RegionManager.RegisterViewWithRegion("PatientMainContent", typeof(LoadingView));
            _RegionManager.RegisterViewWithRegion("PatientMainContent", typeof(DataLoggingView));
        }

        private void RegisterPatientNavigation()
        {
            _SyneNia.SetupNavigationItem("Patient", () =>
            {
                // PatientMainContent exists only once PatientPage has been created. When it
                // exists, only the outer region is navigated and the nested one keeps its current
                // view. Otherwise PatientPage loads first, then ProfileView goes into the new
                // nested region.
                if (_RegionManager.Regions.ContainsRegionWithName("PatientMainContent"))
                {
                    Navigate("MainContent", "PatientPage");
                }
                else
                {
                    _RegionManager.NavigateTo("PatientPage")
                        .In("MainContent")
                        .ThenTo("ProfileView")
                        .In("PatientMainContent");
                }
            }, "PatientPage");
            _SyneNia.SetupNavigationItem("Profile", () =>
            {
                if (_RegionManager.Regions.ContainsRegionWithName("PatientMainContent"))
                {
                    Navigate("PatientMainContent", "ProfileView");
                }
                else
                {
                    _RegionManager.NavigateTo("PatientPage")
                        .In("MainContent")
                        .ThenTo("ProfileView")
                        .In("PatientMainContent");
                }
            }, "ProfileView");


            const string ASSIST_NAVIGATIONITEM = "Assist";
            const string ASSIST_TARGET = "TimeLineView";

            // The Assist item is fetched from _SyneNia and filled in place. Unlike Patient and
            // Profile, its action has no fallback that loads PatientPage first; it navigates only
            // within PatientMainContent.
            var assistNavigationItem = _SyneNia.GetNavigationItem(ASSIST_NAVIGATIONITEM);
            assistNavigationItem.NavigateAction = () =>
            {
                Navigate("PatientMainContent", "TimeLineView");
            };
            assistNavigationItem.Target = ASSIST_TARGET;
            // Its ToastNotification starts as null.
            assistNavigationItem.Data = new ToastItemViewModel();
            assistNavigationItem.DataType = NavigationDataType.Toast;


            _SyneNia.SetupNavigationItem("DataLogging", () =>
            {
                Navigate("PatientMainContent", "DataLoggingView");
            }, "DataLoggingView");

            _Logger.Log("Patient module loaded successfully", XPlatform.Logging.Interfaces.Category.UI);
        }

        private void Navigate(string regionName, string target)
        {
            // The relative URI holds only the view name, which Prism resolves to the view
            // registered under that name.
            _RegionManager.RequestNavigate(regionName, new Uri(target, UriKind.Relative));
        }

    }
}
