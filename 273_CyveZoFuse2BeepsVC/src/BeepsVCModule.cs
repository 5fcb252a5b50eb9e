/*
 * Prism module that wires the beeps and device-controls feature into the shell. RegisterTypes maps
 * the menu provider in the container and hands its interface to the menu provider registry.
 * OnInitialized, which Prism calls after registration, places the views into named regions and
 * registers three navigation items with _SyneNia, each tied to a callback that drives region
 * navigation. The region names used here match the ones the views list in their Regions
 * properties.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.BeepsVC.Views;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.BeepsVC
{
    using Fuse3.Presentation.Interfaces;
    using System;
    using XPlatform.Logging.Interfaces;
    
    public class BeepsVCModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly ISyneNia _SyneNia;

        private readonly IMenuProviderRegistry _MenuProviderRegistry;

        public BeepsVCModule(
            IRegionManager regionManager,
            ICyveZoLogger logger,
            ISyneNia syneNia,
            IMenuProviderRegistry menuProviderRegistry)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _SyneNia = syneNia;
            _MenuProviderRegistry = menuProviderRegistry;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<IBeepsVCMenuProvider, BeepsVCMenuProvider>();
            // The registry receives only the interface type, and resolving it relies on the
            // container mapping on the line above.
            _MenuProviderRegistry.RegisterProvider<IBeepsVCMenuProvider>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            _RegionManager.RegisterViewWithRegion("MainContent", typeof(BeepsVCPage));
            _RegionManager.RegisterViewWithRegion("DeviceControlsMainContentRegion", typeof(DeviceControlsMainContent));
            _RegionManager.RegisterViewWithRegion("DeviceControlsContentRegion", typeof(ManualControlsView));
            // Three views share DeviceControlsContentRegion, and the StandardBeeps and
            // ManualControls navigation items below switch that region between two of them by view
            // name.
            _RegionManager.RegisterViewWithRegion("DeviceControlsContentRegion", typeof(StandardBeepsView));
            _RegionManager.RegisterViewWithRegion("DeviceControlsContentRegion", typeof(LEDView));
            
            // The DeviceControls item runs a two-level navigation through NavigateToBeepsVCPage,
            // while the other two items only swap the inner content region.
            _SyneNia.SetupNavigationItem("DeviceControls", NavigateToBeepsVCPage, "BeepsVCPage");
            _SyneNia.SetupNavigationItem("StandardBeeps", () =>
            {
                this.Navigate("DeviceControlsContentRegion", nameof(StandardBeepsView));
            }, nameof(StandardBeepsView));
            _SyneNia.SetupNavigationItem("ManualControls", () =>
            {
                this.Navigate("DeviceControlsContentRegion", nameof(ManualControlsView));
            }, nameof(ManualControlsView));

            _Logger.Log("BeepsVCModule loaded successfully", Category.Info);
        }
        
        private void Navigate(string regionName, string target)
        {
            // The target becomes a relative URI that Prism resolves by view name, so it has to
            // match the registered name, for example nameof(StandardBeepsView).
            _RegionManager.RequestNavigate(regionName, new Uri($"{target}", UriKind.Relative));
        }

        private void NavigateToBeepsVCPage()
        {
            // The chain pairs each target with a region: BeepsVCPage goes into MainContent, and
            // then DeviceControlsMainContent goes into DeviceControlsMainContentRegion, which is
            // the region BeepsVCPage lists.
            _RegionManager.NavigateTo("BeepsVCPage")
                .In("MainContent")
                .ThenTo("DeviceControlsMainContent")
                .In("DeviceControlsMainContentRegion");
        }
    }
}
