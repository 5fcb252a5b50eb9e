/*
 * Describes the screen shown when a fitting is finished in the simulation workflow. It names
 * CompleteFittingView as its view and gives the state machine a single way out, to
 * FittingSuperState, guarded by Transition.Always. External actions go straight to the base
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
    public class CompleteFittingState : SimulationViewState
    {
        public CompleteFittingState(
            ISimulationContext context,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            ISystemStateService systemStateService,
            IWebpageActionRequest webpageActionRequest) : base(context, logger, regionManager, systemStateService, webpageActionRequest)
        {
        }

        /// <summary>
        /// A fresh set is returned on each call. It holds only this entry, so FittingSuperState is
        /// the only target this state offers.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(FittingSuperState),
            });
            return transitions;
        }

        protected override string ViewName()
        {
            return "CompleteFittingView";
        }

        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            return base.OnExternalActionPerformed(parameters);
        }
    }
}
