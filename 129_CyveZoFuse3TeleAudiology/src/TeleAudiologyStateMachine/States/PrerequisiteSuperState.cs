/*
 * Checks connectivity and prepares parameters before sign-in. Transition 1 always runs
 * VerifyInternetConnectionState, and transition 2 goes to NoInternetConnectionState when the
 * HasInternet key is absent. Transition 3 always runs InitializationState, and transition 4 always
 * hands over to SignInSuperState.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Milestone 10 follows the root TeleAudiologySuperState (00), whose only transition leads
    /// here.
    /// </summary>
    [Milestone(10)]
    public class PrerequisiteSuperState : FuseState<ITeleAudiologyContext>
    {
        public PrerequisiteSuperState(ITeleAudiologyContext context, ICyveZoLogger logger)
            : base(context, logger)
        { }

        /// <summary>
        /// The connectivity failure check (2) is numbered before initialization (3).
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(VerifyInternetConnectionState),
                    TrailLog = $"Verify Internet Connection"
                },
                new Transition(2)
                {
                    Condition = () => !HasInternetConnection(),
                    State = typeof(NoInternetConnectionState),
                    TrailLog = $"No Internet Connection"
                },
                new Transition(3)
                {
                    Condition = Transition.Always,
                    State = typeof(InitializationState),
                    TrailLog = $"Initialize Parameters"
                },
                new Transition(4)
                {
                    Condition = Transition.Always,
                    State = typeof(SignInSuperState),
                    TrailLog = $"Begin Sign In"
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        /// <summary>
        /// Presence alone counts: a HasInternet entry stored with any value, including false, reads
        /// as connected.
        /// </summary>
        private bool HasInternetConnection() => Context.Parameters.Has("HasInternet");
    }
}
