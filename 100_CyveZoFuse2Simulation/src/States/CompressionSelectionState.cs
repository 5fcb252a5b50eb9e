/*
 * Shows the compression selection view as one step of a simulation. Once any external action other
 * than Back arrives, it moves on to PostFittingSuperState with no condition. Back handling and the
 * view named by ViewName come from SimulationViewState.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Simulation.States
{
	public class CompressionSelectionState : SimulationViewState
    {
        public CompressionSelectionState(ISimulationContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService, IWebpageActionRequest webpageActionRequest)
            : base(context, logger, regionManager, systemStateService, webpageActionRequest)
        {
        }

        /// <summary>
        /// The set holds one transition whose condition always holds, so the first non-Back action
        /// always leaves for PostFittingSuperState and there is no other transition to choose
        /// between.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(PostFittingSuperState)
            });

            return transitions;
        }
		protected override string ViewName() => "CompressionSelectionView";
    }
}
