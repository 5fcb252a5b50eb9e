/*
 * A super state entered when the connection is lost. It offers an unconditional transition to
 * LostConnectionState and a transition to InitiateExpressFitSuperState that applies when a
 * reconnect is requested.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class ConnectionLostSuperState : FuseState<IExpressFitContext>
    {
        public ConnectionLostSuperState(IExpressFitContext context, ICyveZoLogger logger) : base(context, logger) { }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1) { Condition = Transition.Always, State = typeof(LostConnectionState), TrailLog = "Lost Connection" },
                new Transition(2) { Condition = IsReconnectRequested, State = typeof(InitiateExpressFitSuperState), TrailLog = "InitiateExpressFitSuperState" },
            };
        }
        /// <summary>
        /// Goes straight to the active transition without calling base.HandleStateActivation, as
        /// ReceiverReconnectSuperState does. The DFS, in-situ and save super states await the base
        /// first.
        /// </summary>
        protected override Task HandleStateActivation()
        {
            return base.PerformCurrentActiveTransition();
        }
        private bool IsReconnectRequested()
        {
            // Uses the literal "Reconnect", which must stay equal to
            // ExpressFitParameter.Reconnect.
            return Context.Parameters.Has("Reconnect");
        }
    }
}
