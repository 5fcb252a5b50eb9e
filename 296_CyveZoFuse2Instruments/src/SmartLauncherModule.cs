/*
 * Adds an express-fit entry to the physical properties page. On initialization it sets up the
 * ExpressFitPhysicalProperties navigation item and registers PhysicalPropertiesPage with
 * ExpressFitContentRegion, the same page type InstrumentModule places in
 * InstrumentSetupContentRegion. It registers no container types.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

using CyveZo.Fuse2.Instruments.Views;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Instruments
{
    public class SmartLauncherModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly ISyneNia _SyneNia;

        public SmartLauncherModule(IRegionManager regionManager, ICyveZoLogger logger, ISyneNia syneNia)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _SyneNia = syneNia;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            RegisterExpressFitContent();

            _Logger.Log("SmartLauncherModule loaded successfully", Category.Info);
        }

        private void RegisterExpressFitContent()
        {
            _SyneNia.SetupNavigationItem("ExpressFitPhysicalProperties", NavigateToExpressFitPhysicalProperties, nameof(PhysicalPropertiesPage));
            _RegionManager.RegisterViewWithRegion("ExpressFitContentRegion", typeof(PhysicalPropertiesPage));
        }

        private void NavigateToExpressFitPhysicalProperties()
        {
            // Single-step navigation: unlike the instrument setup pages, no outer view is
            // navigated first.
            _RegionManager.NavigateTo(nameof(PhysicalPropertiesPage))
                .In("ExpressFitContentRegion");
        }
    }
}
