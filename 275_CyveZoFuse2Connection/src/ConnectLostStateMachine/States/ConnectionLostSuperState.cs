/*
 * Routes the flow after initiation. The always-true transition leads to LostConnectionState, which
 * shows the view and then returns here. A second transition leads to ReplaceInstrumentState when a
 * ReplaceInstrument key exists in the shared parameters. Activation only performs the current
 * active transition.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectLostStateMachine.States
{
	public class ConnectionLostSuperState : FuseState<IConnectionLostContext>
	{
		public ConnectionLostSuperState(IConnectionLostContext context, ICyveZoLogger logger)
			: base(context, logger)
		{
		}

		protected override SortedSet<Transition> BuildTransitions()
		{
			var transitions = new SortedSet<Transition>
			{
				new Transition(1) { Condition = Transition.Always, State = typeof(LostConnectionState), TrailLog = "Lost Connection"},
				new Transition(2) { Condition = IsReplaceInstrumentRequested, State = typeof(ReplaceInstrumentState), TrailLog = "Lost Connection"},
			};

			return transitions;
		}

		protected override Task HandleStateActivation()
		{
			return PerformCurrentActiveTransition();
		}

		private bool IsReplaceInstrumentRequested()
		{
			return Context.Parameters.Has("ReplaceInstrument");
		}
	}
}
