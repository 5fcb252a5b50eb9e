/*
 * Represents the physical properties step. PhysicalPropertiesView is its view, and its single
 * transition, guarded by Transition.Always, goes to PostFittingSuperState. Action handling is not
 * overridden, so the base state's behavior applies.
 */
using System.Collections.Generic;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;


namespace CyveZo.Fuse2.Simulation.States
{
    public class PhysicalPropertiesState : SimulationViewState
    {
        public PhysicalPropertiesState(
            ISimulationContext context,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            ISystemStateService systemStateService,
            IWebpageActionRequest webpageActionRequest) : base(context, logger, regionManager, systemStateService, webpageActionRequest)
        {
        }

        /// <summary>
        /// This uses the same target as GainAdjustmentPropertiesState, so both property screens
        /// lead to PostFittingSuperState.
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
            return "PhysicalPropertiesView";
        }
    }
}
