using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Shows why the patient's side refused the call; once shown the call ends.
    /// </summary>
    public class SubscriberCloudFailedState : TeleAudiologyViewState
    {
        public SubscriberCloudFailedState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager)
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
                    State = typeof(CleanupSuperState)
                }
            };
        }

        protected override string ViewName() => "SubscriberCloudFailedView";
    }
}
