/*
 * Shows the programs mismatch view as a simulation step. Any external action other than Back
 * continues to PostFittingSuperState with no condition, and Back handling comes from
 * SimulationViewState.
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
	public class ProgramsMismatchState : SimulationViewState
	{
		public ProgramsMismatchState(ISimulationContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService, IWebpageActionRequest webpageActionRequest)
			: base(context, logger, regionManager, systemStateService, webpageActionRequest)
		{
		}

		protected override SortedSet<Transition> BuildTransitions()
		{
			var transitions = new SortedSet<Transition>();

			// This single, always-true transition is the state's only exit besides Back. It
			// carries the TrailLog text "Continue", which is attached when this transition is the
			// one taken.
			transitions.Add(new Transition(1)
			{
				Condition = Transition.Always,
				State = typeof(PostFittingSuperState),
				TrailLog = "Continue"
			});

			return transitions;
		}
		protected override string ViewName() => "ProgramsMismatchView";
	}
}
