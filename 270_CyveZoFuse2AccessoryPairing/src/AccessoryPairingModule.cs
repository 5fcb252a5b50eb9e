/*
 * Prism module that wires up accessory pairing. RegisterTypes puts the view model, the menu
 * provider, the pairing page and the pairing popup into the container. OnInitialized then keeps
 * the Unity container, registers a navigation item for the accessories page and hands the menu
 * provider type to the registry. The navigation item's callback resolves session properties each
 * time it is invoked. It switches the setup region to the pairing page only while a wireless
 * product is active.
 */
using Prism.Ioc;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Windows;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.AccessoryPairing.ViewModels;
using CyveZo.Fuse2.AccessoryPairing.Views;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using Unity;

namespace CyveZo.Fuse2.AccessoryPairing
{
    public class AccessoryPairingModule : IModule
    {

        private readonly IRegionManager _RegionManager;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
        private readonly ISyneNia _SyneNia;
        private readonly ICyveZoLogger _Logger;

        #region Members




        #endregion
        #region Constructor

        /// <summary>
        /// Null until OnInitialized runs; NavigateToAccessoriesFromPage reads it, so the navigation
        /// item must not be invoked earlier.
        /// </summary>
        private IUnityContainer _Container;
        public AccessoryPairingModule(IRegionManager regionManager, ISyneNia syneNia, IMenuProviderRegistry menuProviderRegistry, ICyveZoLogger logger)
        {
            _RegionManager = regionManager;
            _SyneNia = syneNia;
            _MenuProviderRegistry = menuProviderRegistry;
            _Logger = logger;
        }

        /// <summary>
        /// Private copy of the provider's keys; only Accessories is used here, through nameof, so
        /// the navigation item key is the text "Accessories".
        /// </summary>
        private class StringIDs
        {
            // Instrument menu strings
            public const string Instrument = "2954";
            public const string ManageAccessories = "5455";
            public const string Accessories = "3758";
            public const string WirelessAccessories = "6634";
            public const string BLESmartDevices = "3759";
            public const string AccessoryUpdater = "6151";
            // Instrument Unite menu strings
            public const string UniteAccessories = "3758";

        }

        #endregion

        #region Implementation of IModule

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<AccessoryPairingViewModel>();
            containerRegistry.Register<IAccessoryPairingMenuProvider, AccessoryPairingMenuProvider>();
            containerRegistry.RegisterForNavigation<AccessoryPairingView>();
            // 271, 273 and 288 open the popup by this name.
            containerRegistry.RegisterDialog<AccessoriesPairingPopupView>(nameof(AccessoriesPairingPopupView));
        }


        public void OnInitialized(IContainerProvider containerProvider)
        {
            _Container = containerProvider.Resolve<IUnityContainer>();
            SetupAccessoriesNavigation();
            _MenuProviderRegistry.RegisterProvider<IAccessoryPairingMenuProvider>();
        }

        #endregion

        #region Private Methods
        private void RegisterView()
        {
        }

        #endregion

        #region Internal Methods
        private void SetupAccessoriesNavigation()
        {
            _SyneNia.SetupNavigationItem(nameof(StringIDs.Accessories), NavigateToAccessoriesFromPage, nameof(AccessoryPairingView));
        }

        private void NavigateToAccessoriesFromPage()
        {
            var value = _Container.Resolve<IFittingAPISessionPropertiesHandler>();
            // The null-conditional chain treats a missing handler or product as not wireless. For
            // example, left wireless and right null gives true and navigates, while both null does
            // nothing. This is the opposite condition from the provider's host-load handler.
            bool connectingOrConnected = value?.RightActiveProduct?.IsWireless == true || value?.LeftActiveProduct?.IsWireless == true;
            
            if (connectingOrConnected)
            {
                // Only the setup content region changes here, unlike the menu command, which first
                // loads InstrumentDetailsMain into the main content region.
                _RegionManager.NavigateTo(nameof(AccessoryPairingView))
                              .In(InstrumentNames.InstrumentSetupContentRegion);
            }
        }
        #endregion
    }
}
