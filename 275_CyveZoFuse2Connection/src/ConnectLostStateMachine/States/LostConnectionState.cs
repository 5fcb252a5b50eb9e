/*
 * Shows ConnectionLostView and handles user actions. A Back action ends the whole flow through the
 * context's RequestTermination, and any other action is passed to the base view state. Its only
 * transition leads unconditionally back to ConnectionLostSuperState, where the conditions are
 * checked again.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectLostStateMachine.States
{
	public class LostConnectionState : StatemachinePresentation.States.BaseViewState<IConnectionLostContext>
	{
		public LostConnectionState(IConnectionLostContext context, ICyveZoLogger logger,
			Prism.Regions.IRegionManager regionManager)
			: base(context, logger, regionManager)
		{
		}

		protected override SortedSet<Transition> BuildTransitions()
		{
			var transitions = new SortedSet<Transition>
			{
				new Transition(1) {Condition = Transition.Always, State = typeof(ConnectionLostSuperState)}
			};

			return transitions;
		}

		protected override string ViewName()
		{
			return "ConnectionLostView";
		}

		protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
		{
			// Null parameters count as no Back and go to the base handler.
			if (parameters?.Has("Back") ?? false)
			{
				await Context.RequestTermination();
			}
			else
			{
				await base.OnExternalActionPerformed(parameters).ConfigureAwait(false);
			}
		}
	}
}
