/*
 * Full-screen host for the Express Fit flow. It takes its navigation items from syneNia and picks
 * up the flow context from the "Context" navigation parameter. On first Initialize it passes both
 * to the navigation controller and sets up a header with an Exit button. Exit publishes a cancel
 * event while in-situ audiometry is the current state. Otherwise it calls the exit delegates the
 * current screen stored in the shared region context. OnNavigatedTo must run before Initialize, or
 * a null context reaches the controller.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class ExpressFitMainViewModel : FullScreenViewModel, IExpressFitMainViewModel, INavigationAware
    {
        private readonly ISyneNia _SyneNia;
        private readonly IEventAggregator _EventAggregator;
        private readonly IExpressFitNavigationController _NavigationController;
        /// <summary>
        /// Set by OnNavigatedTo; read by Initialize and OnExit.
        /// </summary>
        private IExpressFitContext _Context;
        /// <summary>
        /// Payload published on InsituTransitionEvent when exiting during in-situ audiometry.
        /// </summary>
        private const string Cancel = "Cancel";

        public ObservableCollection<NavigationItem> NavigationItems { get; }
        /// <summary>
        /// The same instance the screens write their exit delegates into.
        /// </summary>
        public IExpressFitRegionContext RegionContext { get; }

        public ExpressFitMainViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IFullScreenLayout screenLayout, ISyneNia syneNia,
            IEventAggregator eventAggregator, IExpressFitNavigationController navigationController, IExpressFitRegionContext regionContext) : 
            base(stringService, cyvezoDialogService, screenLayout)
        {
            _SyneNia = syneNia;
            _EventAggregator = eventAggregator;
            _NavigationController = navigationController;
            RegionContext = regionContext;
            // With no syneNia, NavigationItems stays null.
            if (syneNia == null) return;
            NavigationItems = new ObservableCollection<NavigationItem>(syneNia.GetNavigationItems("ExpressFitNavigation"));
        }

        public override void Initialize()
        {
            // The guard keeps repeated calls from initializing the navigation and header a second
            // time.
            if (!IsInitialized)
            {
                base.Initialize();
                _NavigationController.InitializeNavigation(NavigationItems, _Context);
                ScreenLayout.InitializeHeader(GetString(RuntimeStrings.AutoFit), new DelegateCommand(async () => await OnExit()),
                    GetString(RuntimeStrings.Exit), "");
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext != null)
            {
                // The "as" cast gives null when the parameter is missing or has another type.
                _Context = navigationContext.Parameters["Context"] as IExpressFitContext;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for every navigation request instead
            // of creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private static class RuntimeStrings
        {
            public const string AutoFit = "2165";
            public const string Exit = "2937";
        }

        private async Task OnExit()
        {
            // Exact type comparison, so a subclass of InsituAudiometryState takes the else branch.
            if (_Context.CurrentState.GetType() == typeof(InsituAudiometryState))
            {
                _EventAggregator.GetEvent<InsituTransitionEvent>().Publish(Cancel);
            }
            else
            {
                // "== true" handles a null context, a null delegate or a false result alike: the
                // exit is skipped.
                if (RegionContext?.CanExitExpressFitFunction?.Invoke() == true)
                {
                    await RegionContext.ExitExpressFitAction();
                }
            }
        }
    }
}
