/*
 * Shows the view for a receiver that is not compatible and waits for an external action. When the
 * action reports connected receivers, it activates a fitting session and then asks the context to
 * end the flow. Any other action is handed to the base handling, and the single transition names
 * ReceiverReconnectSuperState as the next state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using Prism.Regions;

namespace CyveZo.Fuse2.HITest.States
{
    public class NonCompatibleReceiverState : BaseViewState<IHITestContext>
    {
        private ISystemStateService _SystemStateService;

        public NonCompatibleReceiverState(IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager,ISystemStateService systemStateService)
            : base(context, logger, regionManager)
        {
            _SystemStateService = systemStateService;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof (ReceiverReconnectSuperState),
                    TrailLog = "Transition to Receiver Evaluation SuperState"
                }
            };
        }
        protected override string ViewName()
        {
            return "ReceiverNonCompatibleView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // A null parameter collection yields null from the conditional call, which the
            // coalescing turns into false, so null input takes the base branch.
            if (parameters?.Has("ReceiversConnected") ?? false)
            {
                // The session activation is awaited before termination is requested, so the
                // session exists before the flow ends.
                await _SystemStateService.ActivateFittingSession();
                await Context.RequestTermination();
            }
            else
            {
                await base.OnExternalActionPerformed(parameters);
            }
        }
    }
}
