/*
 * Prism module that plugs the CROS feature into the shell. RegisterTypes maps ICrosMenuProvider to
 * CrosMenuProvider in the container and records the interface with the menu-provider registry.
 * OnInitialized then binds views to named regions, adds a navigation item on the advanced-features
 * page and logs that loading worked. Choosing that item runs NavigateToCrosBiCros, which shows the
 * sections view inside the advanced-features page.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.Cros.Views;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.ProgramStrip.Views;
using CyveZo.Fuse2.ProgramStrip;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse2.GainAdjustment;
using CyveZo.Fuse2.GainAdjustment.Views;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Cros
{
    public class CrosModule : IModule
    {
        private readonly ICyveZoLogger _Logger;
        private readonly IRegionManager _RegionManager;
        private readonly IStringServiceManager _StringService;
        private readonly ISyneNia _SyneNia;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
        private readonly IConfigMan _ConfigMan;
        /// <summary>
        /// String-service key for the navigation item's header; it is passed to GetString as it
        /// stands.
        /// </summary>
        private readonly string _CROS = "10974";

        public CrosModule(IRegionManager regionManager,
                            IStringServiceManager stringService,
                            ICyveZoLogger logger,
                            ISyneNia syneNia,
                            IMenuProviderRegistry menuProviderRegistry,
                            IConfigMan configMan)
        {
            _RegionManager = regionManager;
            _StringService = stringService;
            _Logger = logger;
            _SyneNia = syneNia;
            _MenuProviderRegistry = menuProviderRegistry;
            _ConfigMan = configMan;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register the CrosMenuProvider implementation
            containerRegistry.Register<ICrosMenuProvider, CrosMenuProvider>();
            // The registry gets only the interface type. The concrete class is tied to it only by
            // the container mapping on the line above.
            _MenuProviderRegistry.RegisterProvider<ICrosMenuProvider>();
        }


        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each call binds a view type to a region name. CrosSectionsView lists
            // CrosChartsContent, CrosPrograms and CrosProgramStrip among the regions it hosts, so
            // three of these views fill regions inside that page.
            _RegionManager.RegisterViewWithRegion("AdvancedFeaturesContent", typeof(CrosSectionsView));
            _RegionManager.RegisterViewWithRegion("CrosAdjustments", typeof(CrosView));
            _RegionManager.RegisterViewWithRegion("CrosChartsContent", typeof(GainChartsView));
            _RegionManager.RegisterViewWithRegion("CrosPrograms", typeof(ProgramStripView));
            _RegionManager.RegisterViewWithRegion("CrosProgramStrip", typeof(ProgramToolsBar));


            // The result is nullable and checked. If it is null, no header is set and the item is
            // not enabled here. The lambda delays navigation until the item is chosen.
            NavigationItem? cros = _SyneNia.SetupNavigationItem("CrosBiCros", () => NavigateToCrosBiCros(), "AdvancedFeaturesPage");
            if (cros != null)
            {
                cros.Header = _StringService.GetString(_CROS);
                cros.IsEnabled = true;
            }
            _Logger.Log("CrosModule loaded successfully", Category.Info);
        }
        private void NavigateToCrosBiCros()
        {
            // Puts the outer page into MainContent first, then CrosSectionsView into
            // AdvancedFeaturesContent, the same region OnInitialized binds that view to.
            _RegionManager.NavigateTo("AdvancedFeaturesPage")
                           .In("MainContent")
                           .ThenTo("CrosSectionsView")
                           .In("AdvancedFeaturesContent");
        }
    }
}
