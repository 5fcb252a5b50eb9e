/*
 * Registers two entries under the "Accessories" menu and reacts to the host finishing loading. The
 * constructor stores its services and subscribes to HostLoadCompletedEvent, and Dispose removes
 * that subscription. SetupMenus queues BuildMenus on the UI dispatcher. Both menu items share one
 * command target, which navigates to the accessories page, and one can-execute check. When the
 * host load completes and neither side's active product is wireless, the main content region goes
 * to the instrument details view.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;
using Prism.Modularity;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Events;
using CyveZo.Fuse3.Automation.Menu;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme.Interfaces;

namespace CyveZo.Fuse2.Accessories
{
    public class AccessoriesMenuProvider : IAccessoriesMenuProvider
    {
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly IMenuService _MenuService;
        private readonly IModuleManager _ModuleManager;
        private readonly IStringServiceManager _StringService;
        
        
        private readonly IFittingAPIAccessoriesHandler _AccessoriesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        
        private readonly IEventAggregator _EventAggregator;
        private readonly ISyneNia _SyneNia;
        
        public AccessoriesMenuProvider(ICyveZoLogger logger, 
                                        IRegionManager regionManager, 
                                        IMenuService menuService, 
                                        IModuleManager moduleManager, 
                                        IStringServiceManager stringService, 
                                        IFittingAPIAccessoriesHandler accessoriesHandler, 
                                        ISyneNia syneNia, 
                                        IFittingAPISessionPropertiesHandler sessionHandler, 
                                        IEventAggregator events
                                        )
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _MenuService = menuService;
            _ModuleManager = moduleManager;
            _StringService = stringService;

            _AccessoriesHandler = accessoriesHandler;
            _SyneNia = syneNia;

            _SessionHandler = sessionHandler;

            _EventAggregator = events;

            // Subscribing here means each instance reacts to host-load events from construction
            // until Dispose unsubscribes it.
            SuscribeToEvents();
        }

        private void SuscribeToEvents()
        {
            // If no aggregator is injected, or it returns no event, the null-conditionals skip the
            // subscription without throwing.
            _EventAggregator?.GetEvent<HostLoadCompletedEvent>()?.Subscribe(OnHostLoadCompleted);


        }

        private void UnsuscribeToEvents()
        {
            _EventAggregator?.GetEvent<HostLoadCompletedEvent>()?.Unsubscribe(OnHostLoadCompleted);
        }

        private void OnHostLoadCompleted(EventArgs obj)
        {
            // A side counts as wireless only when its active product exists and reports
            // IsWireless, and a null side counts as not wireless. For example, a null right and a
            // wireless left give true, so no navigation happens.
            var isActiveProductWireless = (_SessionHandler.RightActiveProduct != null && _SessionHandler.RightActiveProduct.IsWireless) || (_SessionHandler.LeftActiveProduct != null && _SessionHandler.LeftActiveProduct.IsWireless);

            if(!isActiveProductWireless)
            {
                // This is a two-step navigation: "InstrumentDetailsMain" goes into MainContent,
                // then the "DetailsView" name from StringIDs goes into the instrument setup
                // content region that the first view is expected to host.
                _RegionManager.NavigateTo("InstrumentDetailsMain")
                  .In(nameof(RegionNames.MainContent))
                  .ThenTo(StringIDs.InstrumentDetailsView)
                  .In(nameof(InstrumentNames.InstrumentSetupContentRegion));
            } 
        }

        public async Task SetupMenus()
        {
            // ContextIdle runs BuildMenus after pending higher-priority dispatcher work. Awaiting
            // the returned DispatcherOperation completes the task once the menus have been
            // registered. This requires Application.Current to be non-null.
            await Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
        }

        public void Dispose()
        {
            UnsuscribeToEvents();
            GC.SuppressFinalize(this);
        }

        private void BuildMenus()
        {
            // SortIndex 28 and 29 place the Wireless item just before the BLE item under the same
            // "Accessories" parent. Each item uses one automation id both for its analytics
            // command and for its AutomationId.
            var wirelessAccessoriesWirelessMenuItem = new CyveZoMenuItem
            {
                ID = "WirelessAccessories",
                ParentID = "Accessories",
                Title = _StringService.GetString(StringIDs.WirelessAccessories),
                Command = new AnalyticsDelegateCommand(NavigateToAccessoriesPage, CanNavigateToAccessory, ManageAccessoriesAutomationIds.WirelessAction),
                SortIndex = 28,
                AutomationId = ManageAccessoriesAutomationIds.WirelessAction
            };

            _MenuService.RegisterMenu(wirelessAccessoriesWirelessMenuItem);

            var wirelessShowBluetoothDevicesMenuItem = new CyveZoMenuItem
            {
                ID = "BLEDevices",
                ParentID = "Accessories",
                Title = _StringService.GetString(StringIDs.BLESmartDevices),
                Command = new AnalyticsDelegateCommand(NavigateToAccessoriesPage, CanNavigateToAccessory, ManageAccessoriesAutomationIds.BluetoothAction),
                SortIndex = 29,
                AutomationId = ManageAccessoriesAutomationIds.BluetoothAction
            };
            
            _MenuService.RegisterMenu(wirelessShowBluetoothDevicesMenuItem);
        }

        private bool CanNavigateToAccessory()
        {
            // The && short-circuits, so the session's CanModifySession is read only when
            // accessories are available.
            return _AccessoriesHandler.AreAccessoriesAvailable() && _SessionHandler.CanModifySession;
        }

        private void NavigateToAccessoriesPage()
        {
            // nameof yields "AccessoriesPageView", which matches the name that
            // RegisterForNavigation<AccessoriesPageView>() registers by default.
            _RegionManager.NavigateTo(nameof(CyveZo.Fuse2.Accessories.Accessories.Views.AccessoriesPageView))
                          .In(nameof(DeviceControlsRegionNames.DeviceControlsMainContentRegion));
        }


        /// <summary>
        /// These numeric strings are keys passed to the string service's GetString. Accessories and
        /// UniteAccessories hold the same value, so both keys look up the same text.
        /// </summary>
        private class StringIDs
        {
            public const string Instrument = "2954";
            public const string ManageAccessories = "5455";
            public const string Accessories = "3758";
            public const string WirelessAccessories = "6634";
            public const string BLESmartDevices = "3759";
            public const string UniteAccessories = "3758";

            /// <summary>
            /// Unlike the other constants, this is a view name used as a navigation target, not a
            /// string-service key.
            /// </summary>
            public const string InstrumentDetailsView = "DetailsView";
        }
    }
}
