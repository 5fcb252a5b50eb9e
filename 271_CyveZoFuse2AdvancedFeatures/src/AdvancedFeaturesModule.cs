/*
 * Wires the Advanced Features screen into the Prism shell. RegisterTypes runs first and puts the
 * menu provider and a dialog in the container; OnInitialized then places views into named regions
 * and gives ISyneNia three navigation callbacks. The regions nest: MainContent holds the page, the
 * page's AdvancedFeaturesMainContent holds the main content, that hosts AdvancedFeaturesContent
 * with the sections view, and the sections view's AdvancedFeaturesAdjustments region receives the
 * speech or comfort view. The speech and comfort callbacks only switch that view while the
 * sections view is active.
 */
using System;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.AdvancedFeatures.Views;
using CyveZo.Fuse2.FittingInfrastructure.Views;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures
{
    public class AdvancedFeaturesModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly ISyneNia _SyneNia;
        private readonly IConfigMan _ConfigMan;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;

        /// <summary>
        /// Standard constructor
        /// </summary>
        public AdvancedFeaturesModule(
            ICyveZoLogger logger,
            IRegionManager regionManager,
            ISyneNia syneNia,
            IConfigMan configMan,
            IMenuProviderRegistry menuProviderRegistry)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _SyneNia = syneNia;
            _ConfigMan = configMan;
            _MenuProviderRegistry = menuProviderRegistry;
        }

        /// <summary>
        /// The module's menu provider, registered with the menu provider registry.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Prism's Register is transient, so each resolve of the interface builds a new
            // AdvancedFeaturesMenuProvider.
            containerRegistry.Register<IAdvancedFeaturesMenuProvider, AdvancedFeaturesMenuProvider>();
            _MenuProviderRegistry.RegisterProvider<IAdvancedFeaturesMenuProvider>();
            // The noise tracker dialog the feature list opens by name.
            containerRegistry.RegisterDialog<AdvancedFeaturesNoiseTrackerView>(nameof(AdvancedFeaturesNoiseTrackerView));
        }

        /// <summary>
        /// IModule Method
        /// </summary>
        /// <param name="containerProvider"></param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Prism view discovery: each type is created and added when its named region appears,
            // so inner regions fill as their parent views load.
            this._RegionManager.RegisterViewWithRegion("MainContent", typeof(AdvancedFeaturesPage));
            this._RegionManager.RegisterViewWithRegion(
                "AdvancedFeaturesMainContent",
                typeof(AdvancedFeaturesPageMainContent));
            this._RegionManager.RegisterViewWithRegion(
                "AdvancedFeaturesContent",
                typeof(Views.AdvancedFeaturesSectionsView));
            // Speech and comfort share one region; the callbacks below use RequestNavigate to
            // choose which one is active.
            this._RegionManager.RegisterViewWithRegion(
                        "AdvancedFeaturesAdjustments",
                        typeof(Views.AdvancedFeaturesSpeechView));
            this._RegionManager.RegisterViewWithRegion(
                "AdvancedFeaturesAdjustments",
                typeof(Views.AdvancedFeaturesComfortView));
            // Read once at initialisation, so the footer region gets the RFT indicator only if the
            // service was enabled then.
            if (this._ConfigMan.IsRftServiceEnabled())
            {
                this._RegionManager.RegisterViewWithRegion(
                    "AdvancedFeaturesFooterContent",
                    typeof(IndicateRFTView));
            }

            // Each entry pairs a name with one of the callbacks below and the view that callback
            // targets.
            _SyneNia.SetupNavigationItem("AdvancedFeatures", NavigateToAdvancedFeatures, "AdvancedFeaturesPage");
            _SyneNia.SetupNavigationItem("Speech", NavigateToSpeech, "AdvancedFeaturesSpeechView");
            _SyneNia.SetupNavigationItem("Comfort", NavigateToComfort, "AdvancedFeaturesComfortView");
            _Logger.Log("AdvancedFeaturesModule loaded successfully", Category.Info);
        }

        private void NavigateToAdvancedFeatures()
        {
            // Steps go from the outer region to the inner: page, then main content, then sections
            // view, matching the nesting of the regions.
            _RegionManager
                .NavigateTo("AdvancedFeaturesPage")
                .In("MainContent")
                .ThenTo("AdvancedFeaturesPageMainContent")
                .In("AdvancedFeaturesMainContent")
                .ThenTo("AdvancedFeaturesSectionsView")
                .In("AdvancedFeaturesContent");
        }

        private void NavigateToSpeech()
        {
            // When another view fills AdvancedFeaturesContent, this call only brings back the main
            // content and sections view and returns; the speech view is requested only on a call
            // made while the sections view is active.
            if (!_RegionManager.IsCurrentActiveViewInRegion("AdvancedFeaturesContent", "AdvancedFeaturesSectionsView"))
            {
                _RegionManager
                    .NavigateTo("AdvancedFeaturesPageMainContent")
                    .In("AdvancedFeaturesMainContent")
                    .ThenTo("AdvancedFeaturesSectionsView")
                    .In("AdvancedFeaturesContent");
                return;
            }

            // Relative URI by view name; Prism resolves the view and activates it in the
            // adjustments region.
            _RegionManager.RequestNavigate("AdvancedFeaturesAdjustments", new Uri("AdvancedFeaturesSpeechView", UriKind.Relative));
        }

        private void NavigateToComfort()
        {
            // Same guard as the speech callback: outside the sections view it only navigates back
            // there and does not open comfort on this call.
            if (!_RegionManager.IsCurrentActiveViewInRegion("AdvancedFeaturesContent", "AdvancedFeaturesSectionsView"))
            {
                _RegionManager
                    .NavigateTo("AdvancedFeaturesPageMainContent")
                    .In("AdvancedFeaturesMainContent")
                    .ThenTo("AdvancedFeaturesSectionsView")
                    .In("AdvancedFeaturesContent");
                return;
            }

            _RegionManager.RequestNavigate("AdvancedFeaturesAdjustments", new Uri("AdvancedFeaturesComfortView", UriKind.Relative));
        }
    }
}
