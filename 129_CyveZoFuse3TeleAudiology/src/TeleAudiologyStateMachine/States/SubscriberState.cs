using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Calls the patient and waits for the answer; its view reports "IsSubscriberCreated", the cloud's refusal, a time-out or a cancel.
    /// </summary>
    public class SubscriberState : TeleAudiologyViewState
    {
        public SubscriberState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager)
            : base(context, logger, regionManager)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(SubscriberSuperState)
                }
            };
        }

        protected override string ViewName() => "SubscriberView";
    }
}
