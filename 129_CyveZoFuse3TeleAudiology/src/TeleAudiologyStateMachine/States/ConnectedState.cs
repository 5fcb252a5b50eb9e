using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// The call with the patient; its view reports the end of the session, or that the patient left.
    /// </summary>
    public class ConnectedState : TeleAudiologyViewState
    {
        public ConnectedState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager)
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
                    State = typeof(ConnectedSuperState)
                }
            };
        }

        protected override string ViewName() => "ConnectedView";
    }
}
