/*
 * Adds a Reconfigure entry to the hamburger menu and keeps its state current. SetupMenus queues
 * BuildMenus on the WPF dispatcher. BuildMenus registers the item with a command gated by
 * CanReconfigure, then subscribes to ConnectionStatusChangedEvent. Each status change recomputes
 * whether the disabled item shows its tooltip, and Dispose removes that subscription. The session
 * and connection handlers supply every enable and tooltip decision.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.ContextClient;
using Menu = CyveZo.Fuse3.Automation.Menu;
using HamburgerMenu = CyveZo.Fuse3.Automation.HamburgerMenu;
using CyveZo.Fuse2.Reconfiguration.Views;

namespace CyveZo.Fuse2.Reconfiguration
{
    public sealed class ReconfigurationMenuProvider : IReconfigurationMenuProvider, IMenuProvider, IDisposable
    {
        #region Constructor

        private readonly IMenuService _MenuService;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IRegionManager _RegionManager;
        private readonly IPreferenceService _PreferenceService;
        private readonly IEventAggregator _EventAggregator;

        public ReconfigurationMenuProvider(IMenuService menuService, 
                                           IStringServiceManager stringService,
                                             IFittingAPISessionPropertiesHandler sessionHandler,
                                             IFittingAPIConnectionHandler connectionHandler,
                                             IEventAggregator eventAggregator, IRegionManager regionManager, IPreferenceService preferenceService)
        {
            _MenuService = menuService;
            _StringService = stringService;
            _SessionHandler = sessionHandler;
            _ConnectionHandler = connectionHandler;
            _EventAggregator = eventAggregator;
            _RegionManager = regionManager;
            _PreferenceService = preferenceService;
        }

        #endregion

        #region Private Methods

        public async Task SetupMenus()
        {
            // BuildMenus runs at ContextIdle priority, after higher-priority dispatcher work.
            // Awaiting the operation means SetupMenus completes only once the item is registered.
            await Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
        }

        private void BuildMenus()
        {
            // Add the Reconfigure menu item
            _MenuService.RegisterHamburgerMenu(new CyveZoToolTipMenuItem()
            {
                ID = "Reconfigure",
                Title = _StringService.GetString(StringIDs.Reconfigure),
                ToolTip = _StringService.GetString(StringIDs.ReconfigureTooltip),
                ShowToolTipOnDisabled = ShowReconfigureToolTip(),
                ShowToolTipOnEnabled = false,
                SortIndex = 203,
                Command = new AnalyticsDelegateCommand(
                        () =>
                                    {
                                        OnReconfigureRequested().Await();
                                    },
                    CanReconfigure,
                    HamburgerMenu.InstrumentAutomationIds.ReconfigureAction),
                AutomationId = Menu.InstrumentAutomationIds.ReconfigureAction,
            });

            // The subscription starts only after the item is registered, so status changes before
            // SetupMenus has run have nothing to update.
            SubscribeToEvents();
        }

        private bool ShowReconfigureToolTip()
        {
            return _SessionHandler.IsDetectableReceiverSupported && SessionNotSimulated();
        }

        /// <summary>
        /// A live connection counts as not simulated. Otherwise the result is false only when both
        /// sides have an active product in state Connected or CanSynchronizeOnly. For example, with
        /// no connection, the left side Connected and the right product null, the right check
        /// fails, the &amp;&amp; is false and the method returns true.
        /// </summary>
        private bool SessionNotSimulated()
        {
            if(_ConnectionHandler.IsConnected)
            {
                return true;
            }

            return !((_SessionHandler.LeftActiveProduct?.State == ActiveProductState.Connected ||
                            _SessionHandler.LeftActiveProduct?.State == ActiveProductState.CanSynchronizeOnly) &&
                            (_SessionHandler.RightActiveProduct?.State == ActiveProductState.Connected ||
                            _SessionHandler.RightActiveProduct?.State == ActiveProductState.CanSynchronizeOnly));
        }

        private bool CanCalibrate()
        {
            return _ConnectionHandler.IsConnected && _SessionHandler.CanModifySession;
        }

        /// <summary>
        /// Calibration opens DFSCalibrationView in MainSystemContent when IsTAInSession is true,
        /// and in ShellContent otherwise. Both regions have that view registered by
        /// ReconfigurationModule.
        /// </summary>
        private void OnCalibrationRequested()
        {
            var navigateRegion = _SessionHandler.IsTAInSession ?
                "MainSystemContent" : "ShellContent";

            _RegionManager.NavigateTo("DFSCalibrationView").In(navigateRegion);
        }
        
        private Task OnReconfigureRequested()
        {
            // The invoker is resolved from the container on each request rather than injected. The
            // module registers it with Register, so each click gets a new invoker and context.
            IReconfigurationInvoker reconfigurationInvoker = ContainerLocator.Container.Resolve<IReconfigurationInvoker>();
            return reconfigurationInvoker.BeginReconfiguration();
        }

        /// <summary>
        /// Four conditions must all hold: a live connection, no detectable-receiver support, at
        /// least one side whose product allows reconfiguration, and a modifiable session without a
        /// connected/simulated mix.
        /// </summary>
        private bool CanReconfigure()
        {
            return _ConnectionHandler.IsConnected &&
                    _SessionHandler.IsDetectableReceiverSupported == false &&
                   CanAnySideBeReconfigured() &&
                   CanModifySession();
        }

        private bool CanModifySession()
        {
            return !_SessionHandler.IsOneSideConnectedOneSideSimulated() &&
                _SessionHandler.CanModifySession;
        }

        private bool CanAnySideBeReconfigured()
        {
            return CanReconfigureSide(EarSide.Left) || CanReconfigureSide(EarSide.Right);
        }

        /// <summary>
        /// A side with no active product cannot be reconfigured. Otherwise the product's own
        /// CanBeReconfigured decides.
        /// </summary>
        private bool CanReconfigureSide(EarSide side)
        {
            bool canReconfigureSide = false;

            IActiveProduct? product = _SessionHandler.GetActiveProduct(side);

            if (product != null)
            {
                canReconfigureSide = product.CanBeReconfigured;
            }

            return canReconfigureSide;
        }

        /// <summary>
        /// Only the tooltip flag is refreshed here. The enabled state comes from the command's
        /// CanReconfigure.
        /// </summary>
        private void OnConnectionStatusChanged()
        {
            // If the item has not been registered yet, or is not a CyveZoMenuItem, the update is
            // skipped.
            CyveZoMenuItem? reconfigure = _MenuService.GetMenuItemById("Reconfigure",
                                _MenuService.HamburgerMenuItems) as CyveZoMenuItem;
            if (reconfigure != null)
            {
                reconfigure.ShowToolTipOnDisabled = ShowReconfigureToolTip();
            }
        }

        #endregion

        /// <summary>
        /// The values are string-service keys passed to GetString, not display text.
        /// </summary>
        private static class StringIDs
        {
            public const string Connect = "2162";

            // LOC : Reconfigure
            public const string Reconfigure = "3370";

            // LOC : Calibrate DFS
            public const string CalibrateDFS = "2957";

            // LOC : Reconfigure ToolTip
            public const string ReconfigureTooltip = "10545";
        }

        public void Dispose()
        {
            UnsubscribeFromEvents();

            GC.SuppressFinalize(this);
        }
        
        private void SubscribeToEvents()
        {
            // With a null aggregator, neither subscribing nor unsubscribing happens, so the
            // tooltip is never refreshed after registration.
            _EventAggregator?.GetEvent<ConnectionStatusChangedEvent>().Subscribe(HandleConnectionStatusChanged);
        }

        private void UnsubscribeFromEvents()
        {
            _EventAggregator?.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(HandleConnectionStatusChanged);
        }

        /// <summary>
        /// The side from the event is ignored because the tooltip depends on both sides.
        /// </summary>
        private void HandleConnectionStatusChanged(EarSide side)
        {
            OnConnectionStatusChanged();
        }
    }
}
