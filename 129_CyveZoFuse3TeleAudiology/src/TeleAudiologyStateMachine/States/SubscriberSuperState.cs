/*
 * Super state for creating the subscriber. On activation it runs the base activation and then the
 * current active transition, chosen from six numbered transitions. Besides the entry into
 * SubscriberState and a final move to ConnectedSuperState, four conditions each read a key from
 * the context parameters. They route to call-cancel cleanup, timeout, cloud failure or a generic
 * subscriber failure.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    [Milestone(90)]
    public class SubscriberSuperState : FuseState<ITeleAudiologyContext>
    {
        public SubscriberSuperState(ITeleAudiologyContext context, ICyveZoLogger logger)
            : base(context, logger)
        {
        }

        /// <summary>
        /// Example: with only IsSubscriberCreated among the keys, conditions 2 to 5 all evaluate
        /// false, leaving the two Always transitions 1 and 6. With no keys at all, condition 5 is
        /// true because the created key is missing.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition (1)                {
                Condition = Transition.Always,
                State = typeof(SubscriberState),
                TrailLog = $"Create Subscriber",
            },

            new Transition(2)
                    {
                        Condition = () => IsCallCanceled() ,
                        State = typeof(CleanupSuperState),
                        TrailLog = "Begin Call Canceled Cleanup",
                     },

                     new Transition(3)
                    {
                        Condition = () => IsSubscriberTimeout() ,
                        State = typeof(SubscriberTimeoutState),
                        TrailLog = "Create Subscriber Time Out",
                     },

                     new Transition(4)
                    {
                        Condition = () => IsSubscriberCloudError() ,
                        State = typeof(SubscriberCloudFailedState),
                        TrailLog = "Create Subscriber Cloud Error",
                     },

                 new Transition(5)
                {
                    Condition = () => IsSubscriberCreated() == false,
                    State = typeof(SubscriberFailedState),
                    TrailLog = "Create Subscriber Error",
                 },

                new Transition(6)
                {
                    Condition = Transition.Always,
                    State = typeof(ConnectedSuperState),
                    TrailLog = "Begin Subscriber",
                }

            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private bool IsCallCanceled()
        {
            return Context.Parameters.Has("IsCallCanceled");
        }

        /// <summary>
        /// Condition 5 negates this result, so an absent key marks creation as failed; a present
        /// key counts as created whatever its value.
        /// </summary>
        private bool IsSubscriberCreated()
        {
            return Context.Parameters.Has("IsSubscriberCreated");
        }

        private bool IsSubscriberTimeout()
        {
            return Context.Parameters.Has("IsSubscriberTimeout");
        }

        /// <summary>
        /// The key read here is IsSubscriberCloudFailed, which differs from this method's name.
        /// </summary>
        private bool IsSubscriberCloudError()
        {
            return Context.Parameters.Has("IsSubscriberCloudFailed");
        }
    }
}
