/*
 * A super state with milestone 100 whose only transition, unconditional, goes to
 * ReceiverLostConnectionState. On activation it skips the base activation and performs that
 * transition at once. The connection handler and validator are injected and stored, but no shown
 * member reads them.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    [Milestone(100)]
    public class ReceiverReconnectSuperState : FuseState<IExpressFitContext>
    {
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;

        public ReceiverReconnectSuperState(IExpressFitContext context, ICyveZoLogger logger,
                                           IFittingAPIConnectionHandler connectionHandler,
                                           IFittingAPIConnectionValidation connectionValidator) : base(context, logger)
        {

            _ConnectionHandler = connectionHandler;
            _ConnectionValidator = connectionValidator;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1) { Condition = Transition.Always, State = typeof(ReceiverLostConnectionState), TrailLog = "Receiver Lost State Requested" },
            };
        }
        /// <summary>
        /// No base activation runs first, so activation reduces to the single receiver-lost
        /// transition.
        /// </summary>
        protected override Task HandleStateActivation()
        {
            return base.PerformCurrentActiveTransition();
        }
    }
}
