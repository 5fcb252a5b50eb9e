/*
 * Activates the instrument selection step. It loads the SmartLauncher module, navigates
 * ShellContent to InstrumentPage with SelectInstrumentView in InstrumentsMainContent, then closes
 * the ProgressView dialog and publishes PauseViewModelUpdatesEvent with true. The navigation
 * parameters come from Context.Parameters flags, which FittingSessionState removes when it
 * activates.
 */
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.EllaTor.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class InstrumentSelectionState : SystemState
    {
        private const string SmartLauncherModule = @"SmartLauncherModule";
        private const string ContainsLegacy = @"ContainsLegacy";
        private const string SelectInstrumentView = @"SelectInstrumentView";
        private const string SmartLauncherWebView = @"SmartLauncherWebView";
        private const string MainWebShell = @"MainWebShell";
        private const string InstrumentsMainContent = "InstrumentsMainContent";

        private readonly ModuleLoader _ModuleLoader;
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly IEventAggregator _EventAggregator;

        public InstrumentSelectionState(ISystemContext context,
            ICyveZoLogger logger,
            ModuleLoader moduleLoader,
            IRegionManager regionManager,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator): base(context, logger)
        {
            _RegionManager = regionManager;
            _ModuleLoader = moduleLoader;
            _CyveZoDialogService = cyvezoDialogService;
            _EventAggregator = eventAggregator;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return null;
        }

        protected override async Task HandleStateActivation()
        {
            // The module load comes after base activation and before navigation to the instrument
            // views; the dialog close and the pause event come last.
            await base.HandleStateActivation().ConfigureAwait(false);

            _ModuleLoader.Load("SmartLauncher");
            NavigateToInstrumentSelection();

            // With no dialog service, a completed task is awaited instead.
            await (_CyveZoDialogService?.RaiseRequestCloseDialogAsync("ProgressView", null) ?? Task.CompletedTask);
            _EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Publish(true);
        }

        private void NavigateToInstrumentSelection()
        {
            var parameters = new NavigationParameters();

            // When legacy exit conditions are present, ContainsLegacy is passed as true. When
            // they are absent, the parameter is left out completely.
            if (Context.Parameters.Has("LegacyExitConditions"))
            {
                parameters.Add(ContainsLegacy, true);
            }

            // IsInstrumentsChange is passed the same way: true when the context has the key, left
            // out otherwise.
            if (Context.Parameters.Has("IsInstrumentsChange"))
            {
                parameters.Add("IsInstrumentsChange", true);
            }

            // The parameters reach only SelectInstrumentView in InstrumentsMainContent, not
            // InstrumentPage in ShellContent.
            _RegionManager.
                NavigateTo("InstrumentPage").
                In("ShellContent").
                ThenTo(SelectInstrumentView).
                In(InstrumentsMainContent, parameters);
        }
    }
}
