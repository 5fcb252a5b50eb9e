using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Shows the creation of the OpenTok session; its view reports "IsOpenTokSessionCreated" or a cancel.
    /// </summary>
    public class SessionState : TeleAudiologyViewState
    {
        public SessionState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager)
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
                    State = typeof(SessionSuperState)
                }
            };
        }

        protected override string ViewName() => "SessionView";
    }
}
