/*
 * Describes the gain-adjustment properties step of the simulation. It displays
 * GainAdjustmentPropertiesView and declares one transition to PostFittingSuperState, whose
 * condition is Transition.Always. External action handling is inherited unchanged from
 * SimulationViewState.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Simulation.ViewModels;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Simulation.States
{
    public class GainAdjustmentPropertiesState : SimulationViewState
    {
        public GainAdjustmentPropertiesState(
            ISimulationContext context,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            ISystemStateService systemStateService,
            IWebpageActionRequest webpageActionRequest) : base(context, logger, regionManager, systemStateService, webpageActionRequest)
        {
        }

        /// <summary>
        /// A new set is built on every call, holding only the transition to PostFittingSuperState.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(PostFittingSuperState),
            });
            return transitions;
        }

        protected override string ViewName()
        {
            return "GainAdjustmentPropertiesView";
        }
    }
}
