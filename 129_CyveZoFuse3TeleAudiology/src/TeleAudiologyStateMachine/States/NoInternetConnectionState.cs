using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Shows that there is no internet connection; once shown the call ends.
    /// </summary>
    public class NoInternetConnectionState : TeleAudiologyViewState
    {
        public NoInternetConnectionState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager)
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

        protected override string ViewName() => "NoInternetConnectionView";
    }
}
