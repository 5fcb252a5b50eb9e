/*
 * Prism module that wires the accessories feature into the shell. RegisterTypes makes four dialogs
 * resolvable by their type names, registers the accessories page for navigation, and maps the menu
 * provider interface. OnInitialized runs afterwards: it captures the Unity container, attaches the
 * accessory views to their named regions, registers an "Accessories" navigation item, and hands
 * the menu provider type to the registry.
 */
using CyveZo.Fuse2.Accessories.Accessories.Views;
using CyveZo.Fuse2.Accessories.Accessories.Views.LegacyPairing;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Unity;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Accessories
{

    public class AccessoriesModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
        
        private readonly ICyveZoLogger _Logger;

        private IUnityContainer _Container;
        private ISyneNia _SyneNia;

        public AccessoriesModule(IRegionManager regionManager, ISyneNia syneNia, IMenuProviderRegistry menuProviderRegistry, ICyveZoLogger logger)
        {
            _RegionManager = regionManager;
            
            _SyneNia = syneNia;

            _MenuProviderRegistry = menuProviderRegistry;
            
            _Logger = logger;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // register the window for pairing from this module
            containerRegistry.RegisterDialog<PairAccessoryBLEView>(nameof(PairAccessoryBLEView));

            containerRegistry.RegisterDialog<LegacyAccessoryPopupView>(nameof(LegacyAccessoryPopupView));

            containerRegistry.RegisterDialog<LegacyAccessorySearchDialog>(nameof(LegacyAccessorySearchDialog));
            
            containerRegistry.RegisterDialog<EditNameView>(nameof(EditNameView));

            // The page the module and its menu navigate to by name, and the menu it hands the registry.
            containerRegistry.RegisterForNavigation<AccessoriesPageView>();
            // Register maps the interface as transient in Prism, so each resolve creates a new
            // provider, and each new provider subscribes to host-load events in its constructor.
            containerRegistry.Register<IAccessoriesMenuProvider, AccessoriesMenuProvider>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            _Container = containerProvider.GetContainer();

            // _Container has to be set before this point, because the navigation callback
            // registered inside RegisterView resolves services from it.
            RegisterView();
            _MenuProviderRegistry.RegisterProvider<IAccessoriesMenuProvider>();
        }

        private void RegisterView()
        {
            // RegisterViewWithRegion uses view discovery, so each view is created when its named
            // region is shown, not at this call.
            _RegionManager.RegisterViewWithRegion(nameof(DeviceControlsRegionNames.DeviceControlsContentRegion), typeof(AccessoriesPageView));

            _RegionManager.RegisterViewWithRegion(nameof(RegionNames.AccessoryPairingBar), typeof(AccessoryPairingBarView));
            _RegionManager.RegisterViewWithRegion(nameof(RegionNames.AccessoryToolBar), typeof(AccessoryToolBarView));
            _RegionManager.RegisterViewWithRegion(nameof(RegionNames.AccessoryCenter), typeof(AccessoriesCenterView));
            _RegionManager.RegisterViewWithRegion(nameof(RegionNames.AccessoryFeatures), typeof(AccessoryFeaturesView));
            _RegionManager.RegisterViewWithRegion(nameof(RegionNames.AccessoryFeaturesStrip), typeof(AccessoryFeaturesStripView));

            SetupAccessoriesNavigation();

        }
        
        private void SetupAccessoriesNavigation()
        {
            // This passes the "Accessories" key, the callback below, and the page's navigation
            // name.
            _SyneNia.SetupNavigationItem("Accessories", NavigateToAccessoriesFromPage, nameof(AccessoriesPageView));
        }
        
        private void NavigateToAccessoriesFromPage()
        {
            // The handler is resolved on every call rather than stored, so the check uses the
            // current session. A missing handler or product is treated as not wireless. When
            // neither side is wireless, the method does nothing.
            var sessionHandler = _Container.Resolve<IFittingAPISessionPropertiesHandler>();
            if (sessionHandler?.RightActiveProduct?.IsWireless == true || sessionHandler?.LeftActiveProduct?.IsWireless == true)
            {
                _RegionManager.NavigateTo(nameof(AccessoriesPageView)).In(nameof(DeviceControlsRegionNames.DeviceControlsContentRegion));
            }
        }
    }
}
