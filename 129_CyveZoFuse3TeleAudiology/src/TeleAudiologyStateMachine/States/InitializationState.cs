using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Shows the session's initialization; its view hands the patient's name, picture and handshake on.
    /// </summary>
    public class InitializationState : TeleAudiologyViewState
    {
        public InitializationState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager)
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
                    State = typeof(PrerequisiteSuperState)
                }
            };
        }

        protected override string ViewName() => "InitializationView";
    }
}
