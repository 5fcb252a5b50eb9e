/*
 * Handles the screen for mismatching Marie receivers: MismatchingMarieReceiversView is displayed,
 * and the only built transition returns to PreFittingSuperState under Transition.Always. An
 * external action carrying an Exit key asks SystemStateService to shut down instead of being
 * passed to the base state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;

namespace CyveZo.Fuse2.Simulation.States
{
    public class MismatchingMarieReceiversState : SimulationViewState
    {
        public MismatchingMarieReceiversState(
            ISimulationContext context,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            ISystemStateService systemStateService,
            IWebpageActionRequest webpageActionRequest) : base(context, logger, regionManager, systemStateService, webpageActionRequest)
        {
            
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(PreFittingSuperState),
            });
            return transitions;
        }

        protected override string ViewName()
        {
            return "MismatchingMarieReceiversView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // The null-conditional check treats missing parameters as no exit request. Shutdown
            // and base handling are exclusive here, so an exit action is not forwarded to the base
            // handler.
            if (parameters?.Has("Exit") == true)
            {
                await SystemStateService.RequestShutDown(false, true).ConfigureAwait(false);
            }
            else
            {
                await base.OnExternalActionPerformed(parameters).ConfigureAwait(false);
            }
        }
    }
}
