using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Shows the internet check; its view reports "HasInternet" and the prerequisite checks go on.
    /// </summary>
    public class VerifyInternetConnectionState : TeleAudiologyViewState
    {
        public VerifyInternetConnectionState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager)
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

        protected override string ViewName() => "VerifyInternetConnectionView";
    }
}
