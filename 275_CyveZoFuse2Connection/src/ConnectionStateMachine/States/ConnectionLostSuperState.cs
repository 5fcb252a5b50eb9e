/*
 * Represents the connection-lost super state of a connection state machine, which on activation
 * only hands control to the base class's active-transition logic. Its transition table leads to
 * LostConnectionState unconditionally, to InitiateConnectionSuperState when the context parameters
 * hold "Reconnect", and to ClientDataEvaluationSuperState when they hold "Simulate".
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class ConnectionLostSuperState : FuseState<IConnectionContext>
    {
        private readonly ISystemStateService _SystemStateService;

        public ConnectionLostSuperState(IConnectionContext context,ICyveZoLogger logger, ISystemStateService systemStateService) : base( context,logger)
        {
            _SystemStateService = systemStateService;
        }

        protected override System.Collections.Generic.SortedSet<Transition> BuildTransitions()
        {
            // Each Transition takes the next value of i in declaration order (0, 1, 2), and the
            // SortedSet orders them by Transition's own comparison.
            var i = 0;

            // @formatter:off
            var transitions =
                new System.Collections.Generic.SortedSet<Transition>
                {
                    new Transition(i++)
                    {
                        // This entry's condition is always true, so it needs no context parameter.
                        Condition                 = Transition.Always,
                        State                     = typeof(LostConnectionState),
                        ShouldReEvaluationCondition  = false,
                        TrailLog = "Lost Connection"
                    },
                    new Transition(i++)
                    {
                        Condition                   = IsReconnectRequested,
                        State                       = typeof(InitiateConnectionSuperState),
                        ShouldReEvaluationCondition = false,
                        TrailLog = "InitiateConnectionSuperState"

                    },
                    new Transition(i++)
                    {
                        Condition                   = IsSimulateRequested,
                        State                       = typeof(ClientDataEvaluationSuperState),
                        TrailLog = "ClientDataEvaluationSuperState"

                    },
                };
            // @formatter:on

            return transitions;
        }

        protected override Task HandleStateActivation()
        {
            // The state does no work of its own on activation.
            return PerformCurrentActiveTransition();
        }

        private bool IsReconnectRequested()
        {
            // Only the presence of the "Reconnect" key counts, not its value.
            return Context.Parameters.Has("Reconnect");
        }

        private bool IsSimulateRequested()
        {
            // As with "Reconnect", only the presence of "Simulate" counts.
            return Context.Parameters.Has("Simulate");
        }
    }
}
