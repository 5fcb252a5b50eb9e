/*
 * State for replacing an instrument. On activation it publishes RequestConnectionEvent and
 * completes at once, leaving the new connection to whatever handles that event. It builds no
 * transitions of its own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Events;

namespace CyveZo.Fuse2.Connection.ConnectLostStateMachine.States
{
	public class ReplaceInstrumentState : FuseState<IConnectionLostContext>
	{
		private IConnectionInvoker _ConnectionInvoker;
		private IEventAggregator _EventAggregator;

		public ReplaceInstrumentState(IConnectionLostContext context, ICyveZoLogger logger, IConnectionInvoker connectionInvoker, IEventAggregator eventAggregator)
			: base(context, logger)
		{
			_ConnectionInvoker = connectionInvoker;
			_EventAggregator = eventAggregator;
		}

		protected override SortedSet<Transition> BuildTransitions()
		{
			return null;
		}

		protected override Task HandleStateActivation()
		{
			_EventAggregator.GetEvent<RequestConnectionEvent>().Publish();
			return Task.CompletedTask;
		}
	}
}
