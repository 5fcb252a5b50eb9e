/*
 * Adds a wireless-accessories entry to the application menu and switches the main content region
 * between instrument pages. SetupMenus queues BuildMenus on the UI dispatcher, which registers one
 * menu item. That item's command opens the pairing page, but only when accessories are available
 * and the session can be modified. Separately, the constructor subscribes to host load completion,
 * and the handler shows the details page unless either active product is wireless. Dispose removes
 * that subscription.
 */
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Automation.Menu;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Prism.Modularity;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.Fuse2.AccessoryPairing.Views;
using CyveZo.Fuse2.Instruments.Views;

namespace CyveZo.Fuse2.AccessoryPairing
{
    public sealed class AccessoryPairingMenuProvider : IAccessoryPairingMenuProvider
    {
        #region Members

        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly IMenuService _MenuService;
        private readonly IModuleManager _ModuleManager;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPIAccessoriesHandler _AccessoriesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly ISyneNia _SyneNia;

        #endregion

        #region Constructor     

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessoryPairingMenuProvider"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="menuService">The menu service.</param>
        /// <param name="moduleManager">The module manager.</param>
        /// <param name="stringService">The string service.</param>
        /// <param name="accessoriesHandler">The accessories handler.</param>
        /// <param name="syneNia">The navigation handler.</param>
        /// <param name="sessionHandler">The session properties handler.</param>
        /// <param name="events">The event aggregator.</param>
        public AccessoryPairingMenuProvider(ICyveZoLogger logger,
                                         IRegionManager regionManager,
                                         IMenuService menuService,
                                         IModuleManager moduleManager,
                                         IStringServiceManager stringService,
                                         IFittingAPIAccessoriesHandler accessoriesHandler,
                                         ISyneNia syneNia,
                                         IFittingAPISessionPropertiesHandler sessionHandler,
                                         IEventAggregator events)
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
            // Subscribe
            SuscribeToEvents();
        }

        private void SuscribeToEvents()
        {
            // The null-conditional operators let a null aggregator or event leave the provider
            // unsubscribed without throwing; Dispose then does nothing either.
            _EventAggregator?.GetEvent<HostLoadCompletedEvent>()?.Subscribe(OnHostLoadCompleted);
        }

        private void OnHostLoadCompleted(EventArgs obj)
        {
            // The property pattern is false for a null product, so with no active product on
            // either side the method falls through and navigates. Example: right wireless and left
            // null returns early; both wired or both null navigates to DetailsView.
            if (_SessionHandler.RightActiveProduct is { IsWireless: true } || _SessionHandler.LeftActiveProduct is { IsWireless: true })
            {
                return;
            }

            // InstrumentDetailsMain is loaded into the main content region before DetailsView is
            // placed in the instrument setup region; NavigateToAccessoriesPage uses the same chain
            // with a different final view.
            _RegionManager.NavigateTo(nameof(InstrumentDetailsMain))
                 .In(RegionNames.MainContent)
                 .ThenTo(nameof(DetailsView))
                 .In(InstrumentNames.InstrumentSetupContentRegion);
        }

        private void UnsuscribeToEvents()
        {
            _EventAggregator?.GetEvent<HostLoadCompletedEvent>()?.Unsubscribe(OnHostLoadCompleted);
        }

        #endregion
        #region Methods
        #region public

        /// <summary>
        /// Setups the menus.
        /// </summary>
        public async Task SetupMenus()
        {
            // BeginInvoke queues BuildMenus at ContextIdle priority, so it runs on the UI thread
            // after higher-priority dispatcher work. Awaiting the DispatcherOperation completes
            // the task only once BuildMenus has run. Application.Current must be set.
            await Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
        }


        #endregion
        #region IDisposable

        public void Dispose()
        {
            // Detaches OnHostLoadCompleted so later host-load events no longer trigger navigation
            // through this instance.
            UnsuscribeToEvents();
            GC.SuppressFinalize(this);
        }
        #endregion

        #region private

        private void BuildMenus()
        {
            // ID and ParentID use nameof, so they hold the constant names such as
            // "WirelessAccessories", while Title is looked up with the constant's value. The same
            // AutomationId is given to both the command and the item.
            var connectDisconnect = new CyveZoMenuItem
            {
                ID = nameof(StringIDs.WirelessAccessories),
                ParentID = nameof(StringIDs.Accessories),
                Title = _StringService.GetString(StringIDs.WirelessAccessories),
                Command = new AnalyticsDelegateCommand(NavigateToAccessoriesPage, CanNavigateToAccessory,ManageAccessoriesAutomationIds.WirelessAction),
                SortIndex = 28,
                AutomationId = ManageAccessoriesAutomationIds.WirelessAction
            };

            _MenuService.RegisterMenu(connectDisconnect);
        }

        private bool CanNavigateToAccessory()
        {
            // Both conditions must hold; this check decides whether the menu command can run.
            return _AccessoriesHandler.AreAccessoriesAvailable()  && _SessionHandler.CanModifySession;
        }

        #endregion

        /// <summary>
        /// Command action for the menu item; it navigates like OnHostLoadCompleted but ends on
        /// AccessoryPairingView.
        /// </summary>
        private void NavigateToAccessoriesPage()
        {
            _RegionManager.NavigateTo(nameof(InstrumentDetailsMain))
                 .In(RegionNames.MainContent)
                 .ThenTo(nameof(AccessoryPairingView))
                 .In(InstrumentNames.InstrumentSetupContentRegion);
        }

        /// <summary>
        /// Menu string keys, used by name through nameof as well as by value. Accessories and
        /// UniteAccessories hold the same value.
        /// </summary>
        class StringIDs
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

            // Pages
            public const string InstrumentDetailsView = nameof(DetailsView);

        }

        #endregion
    }
}
