/*
 * Wires the instrument screens into the application shell. RegisterTypes maps view-model and
 * helper interfaces to their classes. OnInitialized places views into named regions, sets up
 * navigation items whose callbacks drive region navigation, and registers the instruments menu
 * provider. The views nest: InstrumentDetailsMain goes into MainContent and hosts
 * InstrumentSetupWholeRegion, which holds either InstrumentSetupMainContent or DFSCalibrationView,
 * and InstrumentSetupMainContent hosts InstrumentSetupContentRegion, where the property pages and
 * DetailsView are swapped. Each navigation callback therefore fills the outer region before the
 * inner one, and the Calibration item's enabled flag is recomputed on top-level navigation and
 * checked before calibration opens.
 */
using System;

using DRANOZA.Fitting.Preferences;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

using Cyvezo.Fuse2.Instruments;
using Cyvezo.Fuse2.Instruments.ViewModels;
using Cyvezo.Fuse2.Instruments.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Instruments.ViewModels;
using CyveZo.Fuse2.Instruments.ViewModels.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.Instruments.Views;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Instruments
{
    public class InstrumentModule : IModule
    {
        private const string INSTRUMENT_MODULE_LOG = "Instrument module loaded successfully";
        public const string INSTRUMENT_DETAILS = "InstrumentDetails";

        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly ISyneNia _SyneNia;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
        private readonly IPreferenceService _PreferenceService;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        /// <summary>
        /// Services are stored as given, with no null checks; only _SessionHandler is read through
        /// null-conditional operators, in NavigateToInstrumentsSetup.
        /// </summary>
        public InstrumentModule(IRegionManager regionManager, ICyveZoLogger logger, IStringServiceManager stringService, ISyneNia syneNia, IMenuProviderRegistry menuProviderRegistry, IPreferenceService preferenceService, IFittingAPISessionPropertiesHandler sessionPropertiesHandler)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _SyneNia = syneNia;
            _MenuProviderRegistry = menuProviderRegistry;
            _PreferenceService = preferenceService;
            _StringService = stringService;
            _SessionHandler = sessionPropertiesHandler;
        }

        /// <summary>
        /// Registers what the module's views and menu take.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Plain Register makes each mapping transient, so every resolve creates a new instance
            // rather than sharing one.
            containerRegistry.Register<IDFSCalibrationViewModel, DFSCalibrationViewModel>();
            containerRegistry.Register<IReadHIPincodeVerificationViewModel, ReadHIPincodeVerificationViewModel>();
            containerRegistry.Register<IRestoreInstrumentViewModel, RestoreInstrumentViewModel>();
            containerRegistry.Register<IRestoreContentViewModel, RestoreContentViewModel>();
            containerRegistry.Register<IRestoreInstrumentsLayout, RestoreInstrumentsLayout>();
            containerRegistry.Register<IHIReadLogicHandler, HIReadLogicHandler>();
            containerRegistry.Register<IRestoreHearingInstrumentInvoker, RestoreHearingInstrumentInvoker>();
            containerRegistry.Register<IInstrumentsMenuProvider, InstrumentsMenuProvider>();
        }

        /// <summary>
        /// Prism calls this after RegisterTypes, so the IInstrumentsMenuProvider mapping exists
        /// before the provider is registered below; the success message is logged only if every
        /// earlier step returned without throwing.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            RegisterTopLevelInstrumentNavigation();
            RegisterInstrumentDetailsViews();
            RegisterSecondaryInstrumentNavigation();
            RegisterViews();
            _MenuProviderRegistry.RegisterProvider<IInstrumentsMenuProvider>();

            _Logger.Log("InstrumentModule loaded successfully", Category.Info);
        }

        private void RegisterViews()
        {
            _RegionManager.RegisterViewWithRegion("ShellContent", typeof(RestoreInstrumentView));
        }

        private void RegisterInstrumentDetailsViews()
        {
            // InstrumentSetupMainContent and DFSCalibrationView share one region; the navigation
            // callbacks decide which is active.
            _RegionManager.RegisterViewWithRegion("MainContent", typeof(InstrumentDetailsMain));
            _RegionManager.RegisterViewWithRegion("InstrumentSetupWholeRegion", typeof(InstrumentSetupMainContent));
            _RegionManager.RegisterViewWithRegion("InstrumentSetupWholeRegion", typeof(DFSCalibrationView));

            // These pages share the content region hosted by InstrumentSetupMainContent;
            // DetailsView in turn hosts DetailsLowerRegion, which receives
            // InstrumentsInformationView.
            RegisterViewsInRegion("InstrumentSetupContentRegion", typeof(PhysicalPropertiesPage), typeof(DetailsView), typeof(GainAdjustmentPropertiesPage));
            RegisterViewsInRegion("DetailsLowerRegion", typeof(InstrumentsInformationView));

            // When the preference is true, the early return leaves DetailsTabRegion with only
            // FittingRangeView; when false, the features and specification views are added too.
            // The value is read once, during initialization.
            var featureFile = _PreferenceService.GetValue<bool>("FeaturesAndSpecsAsPDF");
            if (featureFile)
            {
                RegisterViewsInRegion("DetailsTabRegion", typeof(FittingRangeView));
                return;
            }

            RegisterViewsInRegion("DetailsTabRegion", typeof(FittingRangeView), typeof(DetailsFeaturesView), typeof(DetailsSpecificationView));
        }

        private void RegisterTopLevelInstrumentNavigation()
        {
            _SyneNia.SetupNavigationItem("Instruments", NavigateToInstrumentsSetup, nameof(InstrumentDetailsMain));
        }

        private void RegisterSecondaryInstrumentNavigation()
        {
            _SyneNia.SetupNavigationItem("PhysicalProperties", NavigateToPhysicalProperties, nameof(PhysicalPropertiesPage));
            // GetNavigationItem looks items up by these keys, so "Calibration" must match the
            // literal used in NavigateToCalibration and NavigateToInstrumentsSetup.
            _SyneNia.SetupNavigationItem(INSTRUMENT_DETAILS, NavigateToInstrumentDetails, nameof(DetailsView));
            _SyneNia.SetupNavigationItem("Calibration", NavigateToCalibration, nameof(DFSCalibrationView));
            _SyneNia.SetupNavigationItem("GainAdjustmentProperties", NavigateToGainAdjustmentProperties, nameof(GainAdjustmentPropertiesPage));
        }

        private void NavigateToInstrumentDetails()
        {
            // The outer view is navigated first because InstrumentSetupContentRegion exists only
            // inside InstrumentSetupMainContent, as its Regions list shows.
            _RegionManager.NavigateTo(nameof(InstrumentSetupMainContent))
                .In("InstrumentSetupWholeRegion")
                .ThenTo(nameof(DetailsView))
                .In("InstrumentSetupContentRegion");
        }

        private void NavigateToPhysicalProperties()
        {
            _RegionManager.NavigateTo(nameof(InstrumentSetupMainContent))
                .In("InstrumentSetupWholeRegion")
                .ThenTo(nameof(PhysicalPropertiesPage))
                .In("InstrumentSetupContentRegion");
        }

        private void NavigateToCalibration()
        {
            // Relies on the flag last set by NavigateToInstrumentsSetup, so calibration opens only
            // if a product was connected when that navigation ran.
            if (!_SyneNia.GetNavigationItem("Calibration").IsEnabled) return;

            // The calibration view replaces the setup content in the whole region instead of going
            // into the inner content region.
            _RegionManager.NavigateTo(nameof(DFSCalibrationView))
                .In("InstrumentSetupWholeRegion");
        }

        private void NavigateToInstrumentsSetup()
        {
            // Enabled if either side's active product reports IsConnected; a null handler or
            // product counts as not connected. Example: left null and right connected gives true;
            // both null gives false.
            var calibrationNavigationItem = _SyneNia.GetNavigationItem("Calibration");
            calibrationNavigationItem.IsEnabled = _SessionHandler?.LeftActiveProduct?.IsConnected == true || _SessionHandler?.RightActiveProduct?.IsConnected == true;

            // Walks all three levels from MainContent down and lands on PhysicalPropertiesPage as
            // the default page.
            _RegionManager.NavigateTo(nameof(InstrumentDetailsMain))
                .In("MainContent")
                .ThenTo(nameof(InstrumentSetupMainContent))
                .In("InstrumentSetupWholeRegion")
                .ThenTo(nameof(PhysicalPropertiesPage))
                .In("InstrumentSetupContentRegion");
        }

        private void NavigateToGainAdjustmentProperties()
        {
            _RegionManager.NavigateTo(nameof(InstrumentSetupMainContent))
                          .In("InstrumentSetupWholeRegion")
                          .ThenTo(nameof(GainAdjustmentPropertiesPage))
                          .In("InstrumentSetupContentRegion");
        }

        private void RegisterViewsInRegion(string regionName, params Type[] viewTypes)
        {
            foreach (var viewType in viewTypes)
                _RegionManager.RegisterViewWithRegion(regionName, viewType);
        }

        private class StringIDs
        {
            public const string Instruments = "3628";
            public const string InstrumentDetails = "9109";
            public const string PhysicalProperties = "1987";
            public const string GainAdjustmentProperties = "10663";
        }
    }
}
