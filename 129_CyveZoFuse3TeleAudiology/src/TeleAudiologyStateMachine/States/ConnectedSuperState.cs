/*
 * Super state for a connected session. On activation it runs the base activation, then has the
 * base perform the current active transition. It chooses among three numbered transitions: the
 * connected state, a disconnected state when the subscriber-disconnected key is present, and the
 * start of cleanup.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    [Milestone(100)]
    public class ConnectedSuperState : FuseState<ITeleAudiologyContext>
    {
        public ConnectedSuperState(ITeleAudiologyContext context, ICyveZoLogger logger)
            : base(context, logger)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition (1)                {
                    Condition = Transition.Always,
                    State = typeof(ConnectedState),
                    TrailLog = $"Connected",
                },

                new Transition(2)
                        {
                             Condition = () => IsSubscriberDisconnected() ,
                             State = typeof(DisconnectedState),
                             TrailLog = "Disconnected",
                        },

                new Transition(3)
                {
                    Condition = Transition.Always,
                    State = typeof(CleanupSuperState),
                    TrailLog = "Begin Cleanup",
                }


            };
        }

        /// <summary>
        /// Base activation is awaited before the transition is performed. ConfigureAwait(false)
        /// lets both continuations resume off the caller's synchronization context.
        /// </summary>
        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        /// <summary>
        /// True when the context parameters hold the SubscriberDisconnected key, whatever its
        /// value.
        /// </summary>
        private bool IsSubscriberDisconnected()
        {
            return Context.Parameters.Has("SubscriberDisconnected");
        }
    }
}
