/*
 * Represents the invalid-audiogram screen, which shows InvalidAudiogramView and offers one
 * transition to PreFittingSuperState guarded by Transition.Always. When an external action carries
 * an Exit parameter, it requests an application shutdown. Any other action is deferred to the base
 * state's handling.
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
    public class InvalidAudiogramState : SimulationViewState
    {
        public InvalidAudiogramState(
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
            return "InvalidAudiogramView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Only the presence of the Exit key matters, not its value, and null parameters make
            // the comparison false and fall through to the base call. On the shutdown path the
            // base handler is not called.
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
