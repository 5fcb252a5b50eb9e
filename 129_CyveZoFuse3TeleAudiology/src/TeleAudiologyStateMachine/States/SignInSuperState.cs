/*
 * Decides whether the user must sign in before a session is created. Transition 1 enters
 * SignInState only when the status is RequiresLogin, and transition 2 goes to SignInFailedState
 * when the IsSignedIn key is absent. Transition 3 always continues to CreateSessionSuperState.
 * IsSignInNeeded adds that key itself when sign-in is skipped, so the two conditions share state
 * through Context.Parameters.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Milestone 20 follows PrerequisiteSuperState (10) and comes before CreateSessionSuperState
    /// (30).
    /// </summary>
    [Milestone(20)]
    public class SignInSuperState : FuseState<ITeleAudiologyContext>
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        public SignInSuperState(ITeleAudiologyContext context, ICyveZoLogger logger,
                                IFittingAPISessionPropertiesHandler sessionPropertiesHandler)
            : base(context, logger)
        {
            _SessionPropertiesHandler = sessionPropertiesHandler;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = () => IsSignInNeeded(),
                    State = typeof(SignInState),
                    TrailLog = $"Sign In"
                },
                new Transition(2)
                {
                    Condition = () => !IsSignedIn(),
                    State = typeof(SignInFailedState),
                    TrailLog = $"Sign In Failed"
                },
                new Transition(3)
                {
                    Condition = Transition.Always,
                    State = typeof(CreateSessionSuperState),
                    TrailLog = $"Begin Create Session"
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private bool IsSignInNeeded()
        {
            // Example: any status other than RequiresLogin gives isNeeded false. The method then
            // adds IsSignedIn and returns false, so transition 1's condition is false and
            // transition 2's !IsSignedIn() is false too.
            var isNeeded = _SessionPropertiesHandler.TeleaudiologyStatus == TeleaudiologyStatus.RequiresLogin;
            if (!isNeeded)
            {
                Context.Parameters.Add("IsSignedIn", true);
            }

            return isNeeded;
        }

        /// <summary>
        /// Key presence only; the stored true is never read.
        /// </summary>
        private bool IsSignedIn() => Context.Parameters.Has("IsSignedIn");
    }
}
