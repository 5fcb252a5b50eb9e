/*
 * Shows the receiver side mismatch view and records whether a side swap was asked for. Connected
 * receivers activate the fitting session and then request termination. Any other action goes to
 * the base handler, after the swap flag is set when SwapSidesRequested is present. That flag is
 * what the first transition's condition reads, and the second transition holds unconditionally.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using Prism.Regions;

namespace CyveZo.Fuse2.HITest.States
{
    public class ReceiverSideMismatchState : BaseViewState<IHITestContext>
    {
        private ISystemStateService _SystemStateService;
        /// <summary>
        /// Starts false and is only ever set to true in this class.
        /// </summary>
        private bool _IsSideSwapRequested;

        public ReceiverSideMismatchState(IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager,ISystemStateService systemStateService)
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
                    // The lambda reads the field when the condition is evaluated, not when the set
                    // is built, so a flag set later in OnExternalActionPerformed still counts.
                    Condition = () => _IsSideSwapRequested,
                    State = typeof (ReceiverMismatchEvaluationSuperState),
                    TrailLog = "Transition to Receiver Connection Evaluation SuperState"
                },
                new Transition(2)
                {
                    Condition = Transition.Always,
                    State = typeof (ReceiverReconnectSuperState),
                    TrailLog = "Transition to Receiver Evaluation SuperState"
                },
            };
        }
        protected override string ViewName()
        {
            return "ReceiverSideMismatchView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            if (parameters?.Has("ReceiversConnected") ?? false)
            {
                await _SystemStateService.ActivateFittingSession();
                await Context.RequestTermination();
            }
            else
            {
                if (parameters?.Has("SwapSidesRequested") == true)
                {
                    // Set before the base call so the flag is already in place for whatever the
                    // base handler does next.
                    _IsSideSwapRequested = true;
                }
                await base.OnExternalActionPerformed(parameters);
            }
        }
    }
}
