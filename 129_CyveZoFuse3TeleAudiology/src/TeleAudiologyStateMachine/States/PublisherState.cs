using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Shows the publishing of the own stream; its view reports "IsPublisherCreated", a time-out or a cancel.
    /// </summary>
    public class PublisherState : TeleAudiologyViewState
    {
        public PublisherState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager)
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
                    State = typeof(PublisherSuperState)
                }
            };
        }

        protected override string ViewName() => "PublisherView";
    }
}
