/*
 * Adds a "TestDevice" entry to the instrument menu and to the hamburger menu, each only when the
 * ShowHelpTestDevice preference is true. Callers start this through SetupMenus, which queues the
 * menu build on the WPF dispatcher. Both entries launch the HI test through an IHITestInvoker
 * resolved from the Prism container. Both also share CanOpenHITestMode as their can-execute check.
 * That check reads session and connection state from the session handler each time it runs.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using DRANOZA.Fitting.Preferences;
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HITest.Views;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Menu;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;
using Application = System.Windows.Application;

namespace CyveZo.Fuse2.HITest
{
    public sealed class HITestMenuProvider : IHITestMenuProvider, IMenuProvider, IDisposable
    {
        private readonly IRegionManager _RegionManager;
        private readonly IMenuService _MenuService;
        private readonly ICyveZoLogger _Log;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly IConfigMan _ConfigMan;
        private readonly IPreferenceService _PreferenceService;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        public HITestMenuProvider(IRegionManager regionManager, IMenuService menuService, ICyveZoLogger log, IStringServiceManager stringService, IFittingAPISessionPropertiesHandler session, IFittingAPIDomainEventHandler events, ICyveZoDialogService cyvezoDialogService, IConfigMan configMan, IFittingAPICrosBiCrosHandler crosHandler, IPreferenceService preferenceService)
        {
            _RegionManager = regionManager;
            _MenuService = menuService;
            _Log = log;
            _StringService = stringService;
            _Session = session;
            _CyveZoDialogService = cyvezoDialogService;
            _ConfigMan = configMan;
            _PreferenceService = preferenceService;
            _CrosHandler = crosHandler;
        }
        public async Task SetupMenus()
        {
            // The DispatcherOperation from BeginInvoke is awaitable, so the returned task
            // completes after BuildMenus has run on the UI thread, not when it is queued.
            // ContextIdle priority runs it only after pending render, input and background work.
            await Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        private void BuildMenus()
        {
            // Each add method reads the preference on its own, so both entries appear together or
            // not at all as long as the value does not change between the two reads.
            AddInstrumentMenuItem();
            AddHamburgerMenuItem();
        }
        private void AddInstrumentMenuItem()
        {
            // The preference is read only when the menus are built, so later changes to it do not
            // add or remove the entry unless the build runs again.
            bool hitest = this._PreferenceService.GetValue<bool>("ShowHelpTestDevice");
            if (hitest)
            {
                // This entry uses the same ID as the hamburger entry. It is placed under the
                // "Instrument" parent at sort index 6 and registered through RegisterMenu rather
                // than RegisterHamburgerMenu. The command wraps the async launch with the Await
                // extension and uses CanOpenHITestMode as its enable check, tagged with the
                // instrument automation id.
                CyveZoToolTipMenuItem testMenuItem = new CyveZoToolTipMenuItem
                {
                    ID = "TestDevice",
                    ParentID = "Instrument",
                    Title = this._StringService.GetString(RuntimeStrings.TestDevice),
                    ToolTip = this._StringService.GetString(RuntimeStrings.Tooltip),
                    ShowToolTipOnDisabled = true,
                    ShowToolTipOnEnabled = false,
                    SortIndex = 6,
                    Command = new AnalyticsDelegateCommand(() => this.OnLaunchTestMode().Await(), this.CanOpenHITestMode, InstrumentAutomationIds.TestDeviceAction),
                    AutomationId = InstrumentAutomationIds.TestDeviceAction
                };
                this._MenuService.RegisterMenu(testMenuItem);
            }
        }
        private void AddHamburgerMenuItem()
        {
            bool hitest = this._PreferenceService.GetValue<bool>("ShowHelpTestDevice");
            if (hitest)
            {
                // Differs from the instrument entry only in having no ParentID, a Fitting
                // location, sort index 204 and automation ids taken from the HamburgerMenu
                // namespace.
                CyveZoToolTipMenuItem testMenuItem = new CyveZoToolTipMenuItem
                {
                    ID = "TestDevice",
                    Title = this._StringService.GetString(RuntimeStrings.TestDevice),
                    ToolTip = this._StringService.GetString(RuntimeStrings.Tooltip),
                    ShowToolTipOnDisabled = true,
                    ShowToolTipOnEnabled = false,
                    Location = HamburgerMenuLocation.Fitting,
                    SortIndex = 204,
                    Command = new AnalyticsDelegateCommand(() => this.OnLaunchTestMode().Await(), this.CanOpenHITestMode, CyveZo.Fuse3.Automation.HamburgerMenu.InstrumentAutomationIds.TestDeviceAction),
                    AutomationId = CyveZo.Fuse3.Automation.HamburgerMenu.InstrumentAutomationIds.TestDeviceAction
                };
                this._MenuService.RegisterHamburgerMenu(testMenuItem);
            }
        }
        private Task OnLaunchTestMode()
        {
            // The invoker is resolved on each launch rather than held in a field. HITestModeModule
            // registers the invoker and HITestContext with Register, which is transient in Prism,
            // so each launch gets new instances.
            var context = ContainerLocator.Container.Resolve<IHITestInvoker>();
            return context.BeginHITest();
        }
        private bool CanOpenHITestMode()
        {

            var isTAInSession = _Session.IsTAInSession;
            // The && chain short-circuits. For example, when CanModifySession is false, the result
            // is false and the connected-side checks are never made. When a TA is in session, the
            // result is also false even with a device connected.
            return _Session.CanModifySession
                   && !isTAInSession
                   && IsConnectionStateValidForHITest();

        }

        #region IsConnectionStateValidForHITest

        /// <summary>
        /// Returns true when any one of three conditions holds: one side connected with the other
        /// simulated, a connected side of Both, or a connected side of exactly Left or Right. For
        /// example, GetConnectedSide returning Left gives true even if the other two checks are
        /// false.
        /// </summary>
        public bool IsConnectionStateValidForHITest()
        {
            var leftSideState = GetActiveProductState(EarSide.Left);
            var rightSideState = GetActiveProductState(EarSide.Right);
            var isOneSideConnectedOneSideSimulated = _Session.IsOneSideConnectedOneSideSimulated();
            var isBinauralSimulated = _Session.GetConnectedSide() == EarSide.Both;
           // GetConnectedSide is called up to three times, so the result assumes it returns the
           // same side on each call.
           var isMonauralConnected = _Session.GetConnectedSide() == EarSide.Left || _Session.GetConnectedSide() == EarSide.Right;

			return (isOneSideConnectedOneSideSimulated
                       || isBinauralSimulated
                       || isMonauralConnected);
        }

        /// <summary>
        /// Returns None for a non-monaural side, for a transmitter side, or when the active
        /// product is missing or not an ActiveProduct.
        /// </summary>
        private ActiveProductState GetActiveProductState(EarSide side)
        {
            // None is the default whenever the side is skipped or no ActiveProduct is found.
            var state = ActiveProductState.None;
            if (side.IsMonaural() && !_CrosHandler.IsTxSide(side))
            {
                var activeProduct = _Session.GetActiveProduct(side) as ActiveProduct;
                if (activeProduct != null)
                {
                    state = activeProduct.State;
                }
            }

            return state;
        }
        #endregion

        /// <summary>
        /// Identifiers passed to the string service's GetString for the localized menu title and
        /// tooltip text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string TestDevice = "8248";
            public const string Cancel = "7726";
            public const string Continue = "7616";
            public const string Tooltip = "10704";
        }
    }
}
