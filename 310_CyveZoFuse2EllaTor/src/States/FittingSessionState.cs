/*
 * Runs the fitting session state's activation. It picks a start page from preferences and context
 * flags, loads the module for that page and initializes the menus. It then navigates the shell,
 * and on the first activation only, the chosen page. After that it closes open dialogs, rechecks
 * the receivers, shows the sidebar and publishes ConnectionTerminatedEvent. Context.Parameters is
 * state shared with the other states: activation clears flags such as IsNoPatientLaunch,
 * ShutDownCancelled, IsInstrumentsChange and LegacyExitConditions, and adds
 * IsFirstFitNavigationDone, which later activations read to skip the page-specific navigation. UI
 * work is posted to the main thread through PostOnMainThread.
 */
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.EllaTor.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.EllaTor.States
{
    
    public class FittingSessionState : SystemState
    {
        /// <summary>
        /// These views in ShellContent block the return navigation after a cancelled shutdown; if
        /// any of them is active, the shell is left as it is.
        /// </summary>
        private static readonly List<string> _DoNotNavigateList = new List<string>() { "MainView", "DFSCalibrationView", "ReceiverConnectionLostMainView", "MainConnectionView" };

        private const string MenuView = @"MenuView";
        private const string OpenedSideBar = @"SidebarOpenedView";
        private const string CollapsedSideBar = @"SidebarClosedView";
        private const string ProfileView = @"ProfileView";
        private const string TimeLineView = @"TimeLineView";
        private const string InSituMainAudiometryView = @"InSituMainAudiometryView";
        private const string AutoREMView = @"AutoREMView";
        private static bool _IsCefInitialized = false;

        private readonly ICyveZoLogger _Logger;
        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IPreferenceService _PreferenceService;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly ModuleLoader _ModuleLoader;
        private readonly ISyneNia _SyneNia;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IMenuService _MenuService;
        private readonly IConfigMan _ConfigMan;

        public FittingSessionState(ISystemContext context, ICyveZoLogger logger, ModuleLoader moduleLoader, IRegionManager regionManager,
            IFittingAPIHostHandler hostHandler, IPreferenceService preferenceService, ICyveZoDialogService cyvezoDialogService,
            IMenuProviderRegistry menuProviderRegistry, IFittingAPIConnectionHandler connectionHandler, IEventAggregator eventAggregator,
            ISyneNia syneNia, IFittingAPISessionPropertiesHandler sessionPropertiesHandler, IMenuService menuService
            , IConfigMan configMan) :
            base(context, logger)
        {
            _Logger = logger;
            _ModuleLoader = moduleLoader;
            _RegionManager = regionManager;
            _HostHandler = hostHandler;
            _PreferenceService = preferenceService;
            _CyveZoDialogService = cyvezoDialogService;
            _MenuProviderRegistry = menuProviderRegistry;
            _ConnectionHandler = connectionHandler;
            _EventAggregator = eventAggregator;
            _SyneNia = syneNia;
            _SessionHandler = sessionPropertiesHandler;
            _MenuService = menuService;
            configMan = _ConfigMan;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return null;
        }

        /// <summary>
        /// The steps run in a fixed order: the module for the chosen page is loaded and the menus
        /// initialized before any navigation, and the sidebar and ConnectionTerminatedEvent come
        /// last, after dialogs are closed and receivers verified.
        /// </summary>
        protected override async Task HandleStateActivation()
        {
            //Remove state specific data, this makes sure correct navigation is done
            Context.Parameters.Remove("IsNoPatientLaunch");

            await base.HandleStateActivation().ConfigureAwait(false);
            var preferredFirstPage = await GetPreferredFirstPage();
            _Logger.Log($"First page from preference is {preferredFirstPage}", Category.Debug);
            _ModuleLoader.LoadModule(GetModuleOfPreferredFirstPage(preferredFirstPage));
            await InitializeMenuProviders().ConfigureAwait(false);
            await HandlePreferredPageNavigation(preferredFirstPage);

            // RaiseRequestCloseAllDialogsAsync receives ConnectedDialogView. With no dialog
            // service, a completed task is awaited instead, so activation continues.
            await (_CyveZoDialogService?.RaiseRequestCloseAllDialogsAsync("ConnectedDialogView") ?? Task.CompletedTask);

            _ConnectionHandler.VerifyReceiversAfterReconnect();

            await ShowSideBar().ConfigureAwait(false);
            _EventAggregator.GetEvent<ConnectionTerminatedEvent>().Publish();
        }

        /// <summary>
        /// After a cancelled shutdown, navigation happens only if ShellContent shows none of the
        /// _DoNotNavigateList views; in every other case it happens. The closing steps then clear
        /// one-shot flags and record that the first navigation is done.
        /// </summary>
        private async Task HandlePreferredPageNavigation(string preferredFirstPage)
        {
            if (Context.Parameters.HasAnyOfTheseParameters("ShutDownCancelled"))
            {
                if (!_DoNotNavigateList.Any(page => _RegionManager.IsCurrentActiveViewInRegion("ShellContent", page)))
                {
                    await NavigateToPreferredPage(preferredFirstPage);
                }
            }
            else
            {
                await NavigateToPreferredPage(preferredFirstPage);
            }
            // The Home menu is disabled while IsTAInSession is true; the null-conditional call
            // skips this when no menu service was supplied.
            if (_SessionHandler.IsTAInSession)
            {
               _MenuService?.DisableMenu("Home");
            }
            // These flags are removed so a later activation does not reuse them;
            // InstrumentSelectionState reads IsInstrumentsChange and LegacyExitConditions to build
            // its navigation parameters.
            Context.Parameters.Remove("ShutDownCancelled");
            Context.Parameters.Remove("IsInstrumentsChange");
            Context.Parameters.Remove("LegacyExitConditions");
            // NavigateToPreferredPage checks this key, so only the first activation navigates to
            // the preferred page itself; later ones navigate the shell only.
            Context.Parameters.Add("IsFirstFitNavigationDone", true);
        }

        private async Task NavigateToPreferredPage(string preferredFirstPage)
        {
            // Shell navigation runs on the main thread on every call, filling ShellContent,
            // MainSystemContent and the sign-in button region.
            await PostOnMainThread(() =>
            {
                _Logger.Log($"Workflow:: Navigating to page {preferredFirstPage}", Category.Debug);
                _RegionManager.NavigateToViewInRegion("MainView", "ShellContent");
                _RegionManager.NavigateToViewInRegion("MainSystemContentView", "MainSystemContent");
                _RegionManager.RequestNavigate("MenuRightRegion", "SignInButtonView");
            }, System.Windows.Threading.DispatcherPriority.Normal);

            // Page-specific navigation happens only before IsFirstFitNavigationDone is set, and it
            // first waits for Phase4 of JALLERIXBackgroundService.
            if (!Context.Parameters.Has("IsFirstFitNavigationDone"))
            {
                await JALLERIXBackgroundService.Phase4;
                _Logger.Log($"Now requesting navigation to {preferredFirstPage}", Category.Info);
                if (preferredFirstPage == "FittingPage") await ShowFittingPage();
                else if (preferredFirstPage == "PatientPage") await ShowPatientProfilePage();
                else if (preferredFirstPage == "DataLoggingView") await ShowADLPage();
            }
        }

        /// <summary>
        /// A missing host counts as a valid session, so StartScrn_FineTune is read; otherwise
        /// HasValidFittingSession picks between StartScrn_FineTune and StartScrn_NewFitting.
        /// Example: a valid session with StartScrn_FineTune = "Fit" and no NavigateToTimeLine gives
        /// FittingPage, "Start" gives PatientPage, and any other value, including null, gives
        /// DataLoggingView.
        /// </summary>
        private async Task<string> GetPreferredFirstPage()
        {
            bool isConnected = await (_HostHandler.Host?.HasValidFittingSession() ?? Task.FromResult(true));
            var preference = isConnected ? _PreferenceService.GetValue<string>("StartScrn_FineTune") : _PreferenceService.GetValue<string>("StartScrn_NewFitting");

            // A true NavigateToTimeLine overrides the preference and leads to PatientPage. The key
            // is checked with Has before its Value is cast to bool.
            if (preference == "Start" ||
                (Context.Parameters.Has("NavigateToTimeLine") && (bool)Context.Parameters["NavigateToTimeLine"].Value))
                return "PatientPage";
            return preference == "Fit" ? "FittingPage" : "DataLoggingView";
        }

        /// <summary>
        /// Only PatientPage maps to PatientModule; FittingPage and DataLoggingView both load
        /// FittingModule.
        /// </summary>
        private string GetModuleOfPreferredFirstPage(string preferredFirstPage)
        {
            switch (preferredFirstPage)
            {
                case "PatientPage":
                    return "PatientModule";
                default:
                    return "FittingModule";
            }
        }
        
        private Task ShowFittingPage()
        {
            // The page and then its nested regions are navigated in sequence inside one
            // main-thread action.
            return PostOnMainThread(() =>
            {
                //Fix of PM-21224, workaround is to have this check here as when the surface view is closed you still end up with focus in the fitting service view.
                //Legitimate navigation to fittingservice view is still possible when module is loaded.
                if (_RegionManager.IsCurrentActiveViewInRegion("FittingContent", "SatisfySettingsView"))
                {
                    _RegionManager.DeactivateCurrentViewInRegion("FittingContent");
                }
                _RegionManager.NavigateToViewInRegion("FittingPage", "MainContent");
                _RegionManager.NavigateToViewInRegion("FittingPageMainContent", "FittingWholePage");
                _RegionManager.NavigateToViewInRegion("FittingSectionsView", "FittingContent");
                _RegionManager.NavigateToViewInRegion("GainChartsView", "ChartsContent");
                _RegionManager.NavigateToViewInRegion("GainGridView", "FittingAdjustments");
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        private Task ShowPatientProfilePage()
        {
            return PostOnMainThread(() =>
            {
                _RegionManager.NavigateToViewInRegion("PatientPage", "MainContent");
                _RegionManager.NavigateToViewInRegion(ProfileView, "PatientMainContent");
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
        
        private Task ShowADLPage()
        {
            return PostOnMainThread(() =>
            {
                _RegionManager.NavigateToViewInRegion("PatientPage", "MainContent");
                _RegionManager.NavigateToViewInRegion("DataLoggingView", "PatientMainContent");

                // When NavigateToTimeLine is true, TimeLineView is navigated into the same
                // PatientMainContent region after DataLoggingView. It carries the RsrID context
                // value, or null when the indexer yields no entry.
                if (Context.Parameters["NavigateToTimeLine"].GetValueAs<bool>())
                {
                    _RegionManager.NavigateToViewInRegion(TimeLineView, "PatientMainContent", new NavigationParameters { { "RsrID", Context.Parameters["RsrID"]?.Value } });
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        private Task ShowSideBar()
        {
            // Both sidebar regions are filled, with the opened view and the collapsed view, at
            // Render priority.
            return PostOnMainThread(() =>
            {
                _RegionManager.NavigateTo(OpenedSideBar).In("SidebarOpenedRegion");
                _RegionManager.NavigateTo(CollapsedSideBar).In("SidebarClosedRegion");
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// This runs only while the registry is not initialized; otherwise a completed task is
        /// returned. The provider task goes back to the caller, which awaits it. The navigation of
        /// Menu to MenuView is posted at Background priority and waited on here with Await before
        /// returning.
        /// </summary>
        private Task InitializeMenuProviders()
        {
            Task task = Task.CompletedTask;
            if (!_MenuProviderRegistry.IsInitialized)
            {
                _Logger.Log("Initializing Menus", Category.Debug);
                task = _MenuProviderRegistry.InitializeProviders();

                PostOnMainThread(() =>
                {
                    _RegionManager.RequestNavigate("Menu", new Uri(MenuView, UriKind.Relative));
                }, System.Windows.Threading.DispatcherPriority.Background).Await();
            }

            return task;
        }
    }
}
