/*
 * Runs session creation. Transition 1 always enters CreateSessionState, and transition 2 goes to
 * CreateSessionFailedState when the IsSessionCreated key is missing from the context parameters.
 * Transition 3 always moves on to ConsentSuperState.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    [Milestone(30)]
    public class CreateSessionSuperState : FuseState<ITeleAudiologyContext>
    {
        public CreateSessionSuperState(ITeleAudiologyContext context, ICyveZoLogger logger)
            : base(context, logger)
        { }


        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(CreateSessionState),
                    TrailLog = $"Create Session"
                },
                new Transition(2)
                {
                    Condition = () => !IsSesionCreated(),
                    State = typeof(CreateSessionFailedState),
                    TrailLog = $"Create Session Failed"
                },
                new Transition(3)
                {
                    Condition = Transition.Always,
                    State = typeof(ConsentSuperState),
                    TrailLog = $"Begin Consent"
                }
            };
        }

        /// <summary>
        /// Base activation runs first, then PerformCurrentActiveTransition acts on the set that
        /// BuildTransitions returns.
        /// </summary>
        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        /// <summary>
        /// Only the presence of IsSessionCreated counts. This key differs from
        /// IsOpenTokSessionCreated, which SessionSuperState checks.
        /// </summary>
        private bool IsSesionCreated() => Context.Parameters.Has("IsSessionCreated");
    }
}
