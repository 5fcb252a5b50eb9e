/*
 * Creates the publisher and routes on the outcome. Transition 1 always enters PublisherState.
 * Cancellation leads to CleanupSuperState, a missing IsPublisherCreated key leads to
 * PublisherFailedState, and an IsPublisherTimeOut key leads to PublisherTimeoutState. Otherwise
 * transition 5 continues to SubscriberSuperState. All outcomes are read from Context.Parameters by
 * key presence only.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Milestone 80 is the highest among these super states; SessionSuperState (70) leads here.
    /// </summary>
    [Milestone(80)]
    public class PublisherSuperState : FuseState<ITeleAudiologyContext>
    {
        public PublisherSuperState(ITeleAudiologyContext context, ICyveZoLogger logger)
            : base(context, logger)
        { }


        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    // Cancellation is numbered 2, ahead of the failure (3) and timeout (4) checks,
                    // which is the same place SessionSuperState gives it.
                    Condition = Transition.Always,
                    State = typeof(PublisherState),
                    TrailLog = $"Create Publisher"
                },
                new Transition(2)
                {
                    Condition = () => IsCallCanceled(),
                    State = typeof(CleanupSuperState),
                    TrailLog = $"Begin Call Canceled Cleanup"
                },
                new Transition(3)
                {
                    Condition = () => !IsPublisherCreated(),
                    State = typeof(PublisherFailedState),
                    TrailLog = $"Create Publisher Error"
                },
                new Transition(4)
                {
                    Condition = () => IsPublisherTimeout(),
                    State = typeof(PublisherTimeoutState),
                    TrailLog = $"Create Publisher Time Out"
                },
                new Transition(5)
                {
                    Condition = Transition.Always,
                    State = typeof(SubscriberSuperState),
                    TrailLog = $"Begin Subscriber"
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private bool IsCallCanceled() => Context.Parameters.Has("IsCallCanceled");

        private bool IsPublisherCreated() => Context.Parameters.Has("IsPublisherCreated");

        /// <summary>
        /// The key is spelled IsPublisherTimeOut, with a capital O, and the string must match
        /// exactly.
        /// </summary>
        private bool IsPublisherTimeout() => Context.Parameters.Has("IsPublisherTimeOut");
    }
}
