using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using DRANOZA.Fitting.Preferences;

using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Menu;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.EarToEarCommunication
{
    /// <summary>
    /// E2E Menu Provider
    /// </summary>
    public sealed class E2EMenuProvider : IE2EMenuProvider
    {
        /// <summary>
        /// The ear to ear communication
        /// </summary>
        private const string EarToEarCommunication = "6943";
        /// <summary>
        /// The menu service
        /// </summary>
        private readonly IMenuService _MenuService;
        /// <summary>
        /// The cyvezo dialog service
        /// </summary>
        private readonly ICyveZoDialogService _CyveZoDialogService;
        /// <summary>
        /// The string service
        /// </summary>
        private readonly IStringServiceManager _StringService;
        /// <summary>
        /// The session
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _Session;
        /// <summary>
        /// The eventaggregator
        /// </summary>
        private readonly IEventAggregator _Eventaggregator;
        /// <summary>
        /// The config man
        /// </summary>
        private readonly IConfigMan _ConfigMan;
        /// <summary>
        /// The preference service
        /// </summary>
        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// The start E2E command
        /// </summary>
        private AnalyticsDelegateCommand _StartE2ECommand;


        /// <summary>
        /// Initializes a new instance of the <see cref="E2EMenuProvider" /> class.
        /// </summary>
        /// <param name="menuService">The menu service.</param>
        /// <param name="cyvezoDialogService">The cyvezo dialog service.</param>
        /// <param name="stringService">The string service.</param>
        /// <param name="session">The session.</param>
        /// <param name="events">The events.</param>
        /// <param name="preferenceService">The preference service.</param>
        /// <param name="configMan">The configuration man.</param>
        public E2EMenuProvider(IMenuService menuService, ICyveZoDialogService cyvezoDialogService,
            IStringServiceManager stringService, IFittingAPISessionPropertiesHandler session, IEventAggregator events,
            IPreferenceService preferenceService, IConfigMan configMan)
        {
            this._MenuService = menuService;
            this._CyveZoDialogService = cyvezoDialogService;
            this._StringService = stringService;
            this._Session = session;
            this._Eventaggregator = events;
            this._ConfigMan = configMan;
            this._PreferenceService = preferenceService;
        }

        /// <summary>
        /// Setups the menus.
        /// </summary>
        /// <returns>a value that may be tested and defines when the async operation completes </returns>
        public async Task SetupMenus()
        {
            // Subscribing before the command exists is harmless, because the handler uses a
            // null-conditional call and does nothing until BuildMenus has created the command.
            SubscribeToEvents();
            // BuildMenus is queued at ContextIdle on the UI dispatcher, so the menu is created on
            // the UI thread after higher-priority work has run. The returned task completes only
            // after BuildMenus has finished.
            await Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
        }
        /// <summary>
        /// Unsubscribes from events.
        /// </summary>
        public void Dispose()
        {
            // Only the event subscriptions are released here; a registered menu item is left in
            // place.
            UnsubscribeToEvents();
            GC.SuppressFinalize(this);
        }

        #region Events

        /// <summary>
        /// Subscribes to events.
        /// </summary>
        private void SubscribeToEvents()
        {
            _Eventaggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductClearedOrAdded);
            _Eventaggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductClearedOrAdded);
        }

        /// <summary>
        /// Unsubscribes to events.
        /// </summary>
        private void UnsubscribeToEvents()
        {
            _Eventaggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductClearedOrAdded);
            _Eventaggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductClearedOrAdded);
        }
        #endregion

        #region Menu Definition and event handlers

        #region Ear to Ear 




        /// <summary>
        /// Determines whether the ear to ear dialog can be enabled based on session state.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the ear to ear dialog can be enabled; otherwise, <c>false</c>.
        /// </returns>
        private bool CanEnableEarToEarDialog()
        {
            // All nine conditions must hold; the null checks run before any member access, so a
            // missing session or a missing product on either side gives false instead of throwing.
            // A bilateral fitting stays disabled even when the session reports binaural, and a
            // hidden product on either side also disables the entry.
            var canEnable = _Session != null && _Session.IsBinaural &&
                            _Session.IsEarToEarAvailable &&
                            _Session.FittingType != FittingTypes.Bilateral &&
                            _Session.LeftActiveProduct != null &&
                            _Session.LeftActiveProduct.IsWireless &&
                            _Session.LeftActiveProduct.State != ActiveProductState.Disabled &&
                            _Session.RightActiveProduct != null &&
                            _Session.RightActiveProduct.IsWireless &&
                            _Session.RightActiveProduct.State != ActiveProductState.Disabled;
            return canEnable;
        }

        /// <summary>
        /// Shows the interaction.
        /// </summary>
        /// <returns></returns>
        private Task ShowInteraction()
        {
            // The dialog title and the menu title use the same string key, so the two always
            // match.
            DialogParameters param = new DialogParameters()
            {
                {"Title", _StringService.GetString(EarToEarCommunication)}
            };
            // If there is no dialog service, a completed task is returned, so the command finishes
            // without showing anything.
            return _CyveZoDialogService?.ShowDialogAsync("EarToEarCommunicationView", param) ??
                   Task.CompletedTask;
        }
        #endregion


        #endregion

        #region Events

        /// <summary>
        /// Called when [product cleared or added].
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OnProductClearedOrAdded(CyveZo.Fuse3.Shared.Common.EventArgs<XPlatform.Common.EarSide> obj)
        {
            // Both product events share this handler, which only makes the command re-query
            // CanEnableEarToEarDialog. The ear side carried by the event is ignored because the
            // check always reads both sides.
            _StartE2ECommand?.RaiseCanExecuteChanged();
        }

        #endregion

        /// <summary>
        /// Builds the menus.
        /// </summary>
        private void BuildMenus()
        {
            // The preference is read once, when the menu is built. Changing it later does not add
            // or remove the entry during this provider's lifetime.
            var show = _PreferenceService.GetValue<bool>("ShowInstrumentE2EComm");

            if (show)
            {
                // The execute delegate blocks on the dialog task through Await. The can-execute
                // delegate is evaluated again whenever a product event raises CanExecuteChanged.
                _StartE2ECommand = new AnalyticsDelegateCommand(
                    () => ShowInteraction().Await(),
                    CanEnableEarToEarDialog,
                    InstrumentAutomationIds.EarToEarAction,
                    Category.Info);

                CyveZoMenuItem menu = new CyveZoMenuItem()
                {
                    Title = _StringService.GetString(EarToEarCommunication),
                    ParentID = "Instrument",
                    ID = "Ear2EarCommunication",
                    Command = _StartE2ECommand,
                    SortIndex = 19,
                    AutomationId = InstrumentAutomationIds.EarToEarAction
                };

                // The menu is registered only when the preference allows it. When it does not,
                // _StartE2ECommand stays null and product events have no effect.
                _MenuService.RegisterMenu(menu);
            }
        }
    }
}
