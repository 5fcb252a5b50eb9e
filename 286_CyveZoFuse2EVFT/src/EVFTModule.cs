using System.Threading.Tasks;
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.EVFT.Views;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.EVFT
{
    public class EVFTModule : IModule
    {
        private readonly ICyveZoLogger _Logger;
        private readonly IRegionManager _RegionManager;
        private readonly IStringServiceManager _StringService;
        private readonly ISyneNia _SyneNia;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;

        public EVFTModule(
            IRegionManager regionManager,
            IStringServiceManager stringService,
            ICyveZoLogger logger,
            ISyneNia syneNia,
            IMenuProviderRegistry menuProviderRegistry)
        {
            _RegionManager = regionManager;
            _StringService = stringService;
            _Logger = logger;
            _SyneNia = syneNia;
            _MenuProviderRegistry = menuProviderRegistry;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<IEVFTMenuProvider, EVFTMenuProvider>();
            _MenuProviderRegistry.RegisterProvider<IEVFTMenuProvider>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Runs only after the framework initialization task finishes, because the fitting
            // handlers resolved below are not usable before it.
            JALLERIXBackgroundService.GetTask("HandleFrameworkInitialization").ContinueWith(t =>
            {
                var sessionHandler = containerProvider.Resolve<IFittingAPISessionPropertiesHandler>();
                var featuresHandler = containerProvider.Resolve<IFittingAPIFeaturesHandler>();
                var crosBiCrosHandler = containerProvider.Resolve<IFittingAPICrosBiCrosHandler>();

                // The continuation runs off the UI thread, so creating the navigation item and
                // registering the view must be marshalled to the dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var evftNav = _SyneNia.SetupNavigationItem("EnvironmentalOptimizer", () => Navigate(), "EVFTView");
                    // A null result means no navigation item was set up, and then the title, view
                    // registration and log entry are all skipped.
                    if (evftNav != null)
                    {
                        var evftName = new EVFTName(sessionHandler, _StringService, featuresHandler, crosBiCrosHandler);
                        // The header is set asynchronously once the feature name is built from the
                        // fitted devices.
                        evftName.InitializeFeatureName().Await(p => evftNav.Header = p);
                        _RegionManager.RegisterViewWithRegion("FittingAdjustments", typeof(EVFTView));
                        _Logger.Log("EVFTModule loaded successfully", Category.Info);
                    }
                });
            });
        }

        /// <summary>
        /// Unlike the menu provider's route, this starts below MainContent and stops at
        /// FittingAdjustments, so it assumes the fitting page is already shown.
        /// </summary>
        private void Navigate()
        {
            // Prism wants the active view to be de-activated when you move away from it.
            // The cleanest way to do this is using DeactivateCurrentViewInRegion, which will invoke
            // that correctly. However, there are some issues with ctrl-tabs - and that is a known bug in Prism.
            // T his means that it can be hard to use Tabs inside a region properly.
            // See:  https://github.com/PrismLibrary/Prism/issues/927
            // For now, we have explicitely allowe one combination, because we felt it was ok for a start.
            if (_RegionManager.IsCurrentActiveViewInRegion("FittingContent", "SatisfySettingsView"))
            {
                // Only this one view is explicitly deactivated before navigating away; other
                // active views in FittingContent are left as they are.
                _RegionManager.DeactivateCurrentViewInRegion("FittingContent");
            }

            _RegionManager
                .NavigateTo("FittingPageMainContent")
                .In("FittingWholePage")
                .ThenTo("FittingSectionsView")
                .In("FittingContent")
                .ThenTo("EVFTView")
                .In("FittingAdjustments");
        }
    }
}
