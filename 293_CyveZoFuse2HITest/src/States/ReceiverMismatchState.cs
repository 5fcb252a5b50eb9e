/*
 * Shows the receiver mismatch view and picks one of three outcomes after an external action.
 * Connected receivers send the context back. Otherwise, if the context's own parameters carry
 * ReplaceRequestedSide, the flow is terminated and a RequestConnectionEvent is published through
 * the event aggregator. In the remaining case the flow is terminated and the context then goes
 * back. The only transition leads to ReceiverMismatchEvaluationSuperState.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using Prism.Regions;

namespace CyveZo.Fuse2.HITest.States
{
    public class ReceiverMismatchState : BaseViewState<IHITestContext>
    {
        private ISystemStateService _SystemStateService;
        private IConnectionInvoker _ConnectionInvoker;
        /// <summary>
        /// Overwritten on every external action from that action's parameters, so it reflects only
        /// the latest one; it is false when they are null or lack ReceiversConnected.
        /// </summary>
        private bool _IsReceiverConnected;
        private IEventAggregator _EventAggregator;

        public ReceiverMismatchState(IHITestContext context, 
            ICyveZoLogger logger, IRegionManager regionManager, 
            IFittingAPISessionPropertiesHandler sessionHandler,
            ISystemStateService systemStateService, IConnectionInvoker connectionInvoker, IEventAggregator eventAggregator)
            : base(context, logger, regionManager)
        {
            _SystemStateService = systemStateService;
            _ConnectionInvoker = connectionInvoker;
            _EventAggregator = eventAggregator;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(ReceiverMismatchEvaluationSuperState),
                    TrailLog = "Transition to Receiver Connection Evaluation SuperState"
                }
            };
        }

        private bool IsReceiverConnected()
        {
            return _IsReceiverConnected;
        }

        protected override string ViewName()
        {
            return "ReceiverMismatchView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
           _IsReceiverConnected = parameters?.Has("ReceiversConnected") ?? false;
            if (_IsReceiverConnected)
            {
                await Context.GoBack();
            }
            else if (Context.Parameters.Has("ReplaceRequestedSide"))
            {
                // Termination is awaited first, so the event is raised only after the flow has
                // been asked to end; Publish carries no payload.
                await Context.RequestTermination();
                _EventAggregator.GetEvent<RequestConnectionEvent>().Publish();
            }
            else
            {
                await Context.RequestTermination();
                await Context.GoBack();
            }
        }
    }
}
