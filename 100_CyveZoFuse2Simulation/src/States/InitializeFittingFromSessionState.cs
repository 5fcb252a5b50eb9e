/*
 * Shows the initialize-fitting-from-session view as a simulation step. On any external action
 * other than Back, it moves straight into FittingSuperState. The constructor keeps its own copy of
 * the region manager in a private field and also passes it to the base.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Simulation.States
{
	public class InitializeFittingFromSessionState : SimulationViewState
	{
		private IRegionManager _RegionManager;

		public InitializeFittingFromSessionState(ISimulationContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService, IWebpageActionRequest webpageActionRequest) : base(context, logger, regionManager, systemStateService, webpageActionRequest)
		{
			_RegionManager = regionManager;
		}

		/// <summary>
		/// There is one transition and it is always taken, so this state cannot branch to any
		/// target other than FittingSuperState.
		/// </summary>
		protected override SortedSet<Transition> BuildTransitions()
		{
			var transitions = new SortedSet<Transition>();

			transitions.Add(new Transition(1)
				              {
					              Condition = Transition.Always,
					              State = typeof(FittingSuperState)
				              });
			return transitions;
		}

		protected override string ViewName() => "InitializeFittingFromSessionView";

	}
}
