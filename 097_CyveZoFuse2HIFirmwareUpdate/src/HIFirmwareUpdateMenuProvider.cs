namespace CyveZo.Fuse2.HIFirmwareUpdate
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using DRANOZA.Fitting.Preferences;
    using Prism.Events;
    using Prism.Ioc;
    using Prism.Regions;
    using CyveZo.Fuse2.ContextClient;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.Automation.HamburgerMenu;
    using CyveZo.Fuse3.Automation.Menu;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.Fuse3.Presentation.Commands;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.XPlatform.Common;

    /// <summary>
    /// Provides hearing instrument firmware update menu items to the UI
    /// </summary>
    /// <seealso cref="CyveZo.Fuse2.HIFirmwareUpdate.IHIFirmwareUpdateMenuProvider" />
    public sealed class HIFirmwareUpdateMenuProvider : IHIFirmwareUpdateMenuProvider
    {
        /// <summary>
        /// The menu service
        /// </summary>
        private readonly IMenuService _MenuService;

        /// <summary>
        /// The region manager
        /// </summary>
        private readonly IRegionManager _RegionManager;

        /// <summary>
        /// The string service
        /// </summary>
        private readonly IStringServiceManager _StringService;

        /// <summary>
        /// The preference service
        /// </summary>
        private readonly IPreferenceService _PreferenceService;

        /// <summary>
        /// The event aggregator
        /// </summary>
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// The session handler
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        /// <summary>
        /// The connection handler
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        /// <summary>
        /// The firmware update handler
        /// </summary>
        private readonly IFittingAPIFirmwareUpdateHandler _FirmwareUpdateHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="HIFirmwareUpdateMenuProvider"/> class.
        /// </summary>
        /// <param name="menuService">The menu service.</param>
        /// <param name="stringService"></param>
        /// <param name="regionManager"></param>
        public HIFirmwareUpdateMenuProvider(
            IMenuService menuService,
            IStringServiceManager stringService,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIFirmwareUpdateHandler firmwareUpdateHandler,
            IRegionManager regionManager,
            IPreferenceService preferenceService,
            IEventAggregator eventAggregator)
        {
            this._RegionManager = regionManager;
            this._EventAggregator = eventAggregator;
            this._StringService = stringService;
            this._MenuService = menuService;
            this._PreferenceService = preferenceService;
            this._SessionHandler = sessionHandler;
            this._ConnectionHandler = connectionHandler;
            this._FirmwareUpdateHandler = firmwareUpdateHandler;
        }

        /// <summary>
        /// Handle any setup needed.
        /// </summary>
        /// <returns></returns>
        public async Task SetupMenus()
        {
            // this is the only way I could get this to load on startup
            await Application.Current.Dispatcher.InvokeAsync(() => this.BuildMenus().Await(), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Call this method during normal disposal for deterministic finalization.
        /// </summary>
        public void Dispose()
        {
            this.UnsubscribeFromEvents();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Builds the menus.
        /// </summary>
        private async Task BuildMenus()
        {
            // Menus and the notification count are only registered when this preference is true; a
            // missing service or value counts as off.
            var jallerixEnabled = this._PreferenceService?.GetValue<bool>("OfflineFirmwareUpdateJallerix") ?? false;
            if (jallerixEnabled == true)
            {
                // Dispatcher.Invoke runs the async lambda on the UI thread and returns its Task,
                // which is then awaited so registration finishes before subscribing.
                await Application.Current.Dispatcher.Invoke(async () =>
                {
                    this.RegisterHIFirmwareUpdateMenu();
                    this.RegisterHIFirmwareUpdateHamburgerMenu();
                    await this.UpdateNotificationHamburgerMenuItem();
                });
            }

            // Subscription happens even when the feature is off, so connection and product events
            // still reach the notification update.
            this.SubscribeToEvents();
        }

        /// <summary>
        /// Registers the hearing instrument firmware update menu.
        /// </summary>
        private void RegisterHIFirmwareUpdateMenu()
        {
            var preference = this._PreferenceService?.GetPreference("ShowHelpFirmwareUpdate");
            var updatePrefAllows = this._PreferenceService.GetValue<bool>("ShowHelpFirmwareUpdate");

            // A missing preference counts as allowed; only an existing preference set to false
            // hides the menu.
            if (preference == null || (preference != null && updatePrefAllows))
            {
                var updateInstrumentMenu = new CyveZoToolTipMenuItem
                {
                    ID = "Update",
                    ParentID = "Instrument",
                    Title = this._StringService.GetString(StringIDs.FirmwareUpdate),
                    ToolTip = this._StringService.GetString(StringIDs.FirmwareUpdateWarning),
                    ShowToolTipOnDisabled = true,
                    ShowToolTipOnEnabled = false,
                    SortIndex = 23,
                    Command = new AnalyticsDelegateCommand(
                        () => this.OnHIFirmwareUpdateRequested().Await(),
                        () => this.CanPerformHIFirmwareUpdate(),
                        CyveZo.Fuse3.Automation.Menu.InstrumentAutomationIds.FirmwareUpdateAction),
                    AutomationId = CyveZo.Fuse3.Automation.Menu.InstrumentAutomationIds.FirmwareUpdateAction,
                };

                // The command's CanExecute runs CanPerformHIFirmwareUpdate, which blocks on device
                // queries each time the menu re-evaluates.
                this._MenuService.RegisterMenu(updateInstrumentMenu);
            }
        }

        /// <summary>
        /// Registers the hearing instrument firmware update menu in the hamburger menu.
        /// </summary>
        private void RegisterHIFirmwareUpdateHamburgerMenu()
        {
            var preference = this._PreferenceService?.GetPreference("ShowHelpFirmwareUpdate");
            var updatePrefAllows = this._PreferenceService.GetValue<bool>("ShowHelpFirmwareUpdate");

            // Same rule as the instrument menu: no preference means show, an existing false
            // preference means hide.
            if (preference == null || (preference != null && updatePrefAllows))
            {
                var updateInstrumentHamburgerMenuItem = new CyveZoMenuItem
                {
                    Title = this._StringService.GetString(StringIDs.UpdateInstrument),
                    ID = "FirmwareUpdate",
                    Command = new AnalyticsDelegateCommand(
                        () => this.OnHIFirmwareUpdateRequested().Await(),
                        () => this.CanPerformHIFirmwareUpdate(),
                        NotificationsAutomationIds.FirmwareUpdateAction),
                    Location = HamburgerMenuLocation.Notifications,
                    SortIndex = 501,
                    AutomationId = NotificationsAutomationIds.FirmwareUpdateAction,
                };

                this._MenuService.RegisterHamburgerMenu(updateInstrumentHamburgerMenuItem);
            }
        }

        /// <summary>
        /// Starts the firmware update through the invoker.
        /// </summary>
        private Task OnHIFirmwareUpdateRequested()
        {
            // Resolved on each request rather than injected, so every update gets its own invoker
            // and context from the container.
            var composedEvent = ContainerLocator.Container.Resolve<IHIFirmwareUpdateInvoker>();

            return composedEvent.BeginHIFirmwareUpdate();
        }

        /// <summary>
        /// Determines whether this instance [can perform hearing instrument firmware update].
        /// </summary>
        /// <returns></returns>
        private bool CanPerformHIFirmwareUpdate()
        {
            var isFwUpdateAvailable = false;

            // CanExecute must be synchronous, so the async check runs on a pool thread and this
            // call blocks until it completes.
            Task.Run(async () =>
                {
                    isFwUpdateAvailable = await this.CanPerformHIFirmwareUpdateAsync();
                }).Wait();

            return isFwUpdateAvailable;
        }

        /// <summary>
        /// Determines whether this instance [can perform hi firmware update] async.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CanPerformHIFirmwareUpdateAsync()
        {
            // All of these must hold: connected, session editable, not half simulated, at least
            // one active product, and the handler permits updating.
            var isConnected = this._ConnectionHandler.IsConnected
                && this._SessionHandler.CanModifySession
                && !this._SessionHandler.IsOneSideConnectedOneSideSimulated()
                && (this._SessionHandler.LeftActiveProduct != null || this._SessionHandler.RightActiveProduct != null)
                && this._FirmwareUpdateHandler.CanUpdateFirmware();

            // The per-device availability query runs only when the connection checks pass, because
            // && short-circuits.
            return isConnected && await this.UpdateIsAvailableForConnectedInstruments();
        }

        /// <summary>
        /// Checks if an update is available for the connected instrument(s).
        /// </summary>
        /// <param name="side">The side to check.</param>
        /// <returns>
        ///   <c>true</c> if update is available; otherwise, <c>false</c>.
        /// </returns>
        private async Task<bool> UpdateIsAvailableForConnectedInstruments(EarSide side = EarSide.Both)
        {
            var isAvailable = false;

            // With no side there is nothing to update, so it reports false without querying the
            // handler.
            if (side == EarSide.None)
            {
                return false;
            }

            if (side == EarSide.Both)
            {
                // Both means either ear; Right is queried only when Left reports no update.
                isAvailable = await this.UpdateIsAvailableForConnectedInstruments(EarSide.Left) ||
                              await this.UpdateIsAvailableForConnectedInstruments(EarSide.Right);
            }
            else
            {
                // A side must be connected before its availability is queried, so disconnected
                // ears never count.
                if (this._ConnectionHandler.ConnectedSide.ContainsSide(side) == true &&
                    await this._FirmwareUpdateHandler.IsDeviceUpdateAvailable(side))
                {
                    isAvailable = true;
                }
            }

            return isAvailable;
        }

        /// <summary>
        /// Handles the connection status changed.
        /// </summary>
        /// <param name="e">Connection changed to event with earside parameter.</param>
        private Task HandleConnectionStatusChanged(EarSide e)
        {
            return this.UpdateNotificationHamburgerMenuItem();
        }

        /// <summary>
        /// Handles the Product cleared event
        /// </summary>
        /// <param name="obj">Instance of EarSide Event</param>
        private Task HandleProductCleared(EventArgs<EarSide> obj)
        {
            return this.UpdateNotificationHamburgerMenuItem();
        }

        /// <summary>
        /// Updates the firmware notification hamburger menu item.
        /// </summary>
        private async Task UpdateNotificationHamburgerMenuItem()
        {
            // When the handler does not allow updating, the badge is left untouched rather than
            // reset to zero.
            if (this._FirmwareUpdateHandler.CanUpdateFirmware() == true)
            {
                // GetMenuItemById returns a ICyveZoMenuItem so I cast it to a CyveZoMenuItem
                // CyveZoMenuItem hold the NotificationCount so I can update it
                if (this._MenuService.GetMenuItemById("NotificationsLocation", this._MenuService.HamburgerMenuItems) is CyveZoMenuItem notificationsMenuItem)
                {
                    // The count is per ear, so it ranges from 0 to 2; for example, only Left
                    // outdated gives 1.
                    var numberOfSidesToUpdate = 0;

                    // When the overall preconditions fail the count is set to 0, clearing any
                    // earlier badge.
                    if (await this.CanPerformHIFirmwareUpdateAsync() == true)
                    {
                        if (await this.UpdateIsAvailableForConnectedInstruments(EarSide.Left) == true)
                        {
                            numberOfSidesToUpdate++;
                        }

                        if (await this.UpdateIsAvailableForConnectedInstruments(EarSide.Right) == true)
                        {
                            numberOfSidesToUpdate++;
                        }
                    }

                    // Both sides are queried even if Left already has an update, so the badge
                    // reflects each ear separately.
                    notificationsMenuItem.NotificationCount = numberOfSidesToUpdate;
                }
            }
        }

        /// <summary>
        /// Subscribes to events.
        /// </summary>
        private void SubscribeToEvents()
        {
            this._EventAggregator?.GetEvent<ConnectionStatusChangedEvent>()
                .Subscribe(this.OnConnectionStatusChanged);

            // The ProductClearedEvent lookup is null-conditional, so a missing event type skips
            // subscription instead of throwing.
            this._EventAggregator?.GetEvent<ProductClearedEvent>()?
                .Subscribe(this.OnProductCleared);
        }

        /// <summary>
        /// Unsubscribes from events.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            this._EventAggregator?.GetEvent<ConnectionStatusChangedEvent>()
                .Unsubscribe(this.OnConnectionStatusChanged);

            // Unsubscribing uses the same delegates that were subscribed, so both handlers are
            // detached on dispose.
            this._EventAggregator?.GetEvent<ProductClearedEvent>()?
                .Unsubscribe(this.OnProductCleared);
        }

        /// <summary>
        /// Called when the connection status changed event is published.
        /// </summary>
        /// <param name="side">The ear side.</param>
        private void OnConnectionStatusChanged(EarSide side) => this.HandleConnectionStatusChanged(side).Await();

        /// <summary>
        /// Called when the product cleared event is published.
        /// </summary>
        /// <param name="e">The ear side event arguments.</param>
        private void OnProductCleared(EventArgs<EarSide> e) => this.HandleProductCleared(e).Await();

        /// <summary>
        /// String Id definitions
        /// </summary>
        private static class StringIDs
        {
            /// <summary>
            /// The firmware update
            /// </summary>
            public const string FirmwareUpdate = "10201";
            /// <summary>
            /// The firmware update warning
            /// </summary>
            public const string FirmwareUpdateWarning = "8909";
            /// <summary>
            /// The update instrument
            /// </summary>
            public const string UpdateInstrument = "10201";
            /// <summary>
            /// The update instrument warning
            /// </summary>
            public const string UpdateInstrumentWarning = "8909";
        }
    }
}
