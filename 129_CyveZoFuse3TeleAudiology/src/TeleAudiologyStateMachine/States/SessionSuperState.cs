/*
 * Opens the call session. Transition 1 always enters SessionState, and transition 2 goes to
 * CleanupSuperState when IsCallCanceled is present. Transition 3 goes to SessionFailedState when
 * IsOpenTokSessionCreated is absent, and transition 4 always moves on to PublisherSuperState.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Milestone 70 follows DevicesSuperState (60), whose final transition leads here.
    /// </summary>
    [Milestone(70)]
    public class SessionSuperState : FuseState<ITeleAudiologyContext>
    {
        public SessionSuperState(ITeleAudiologyContext context, ICyveZoLogger logger)
            : base(context, logger)
        { }


        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    // The trail text Create Session is the same as in CreateSessionSuperState,
                    // though this step enters SessionState and checks a different success key.
                    Condition = Transition.Always,
                    State = typeof(SessionState),
                    TrailLog = $"Create Session"
                },
                new Transition(2)
                {
                    Condition = () => IsCallCanceled(),
                    State = typeof(CleanupSuperState),
                    TrailLog = $"Begin Call Canceled Cleanup"
                },
                new Transition(3)
                {
                    Condition = () => !IsSessionCreated(),
                    State = typeof(SessionFailedState),
                    TrailLog = $"Create Session Error"
                },
                new Transition(4)
                {
                    Condition = Transition.Always,
                    State = typeof(PublisherSuperState),
                    TrailLog = $"Begin Publisher"
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        /// <summary>
        /// Both this check and IsSessionCreated only test whether the key exists in
        /// Context.Parameters.
        /// </summary>
        private bool IsCallCanceled() => Context.Parameters.Has("IsCallCanceled");

        private bool IsSessionCreated() => Context.Parameters.Has("IsOpenTokSessionCreated");
    }
}
