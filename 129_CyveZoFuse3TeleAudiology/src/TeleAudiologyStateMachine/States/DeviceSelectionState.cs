using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Shows the camera and microphone selection; its view reports the devices chosen, missing, an error, a time-out or a cancel.
    /// </summary>
    public class DeviceSelectionState : TeleAudiologyViewState
    {
        public DeviceSelectionState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager)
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
                    State = typeof(DevicesSuperState)
                }
            };
        }

        protected override string ViewName() => "DeviceSelectionView";
    }
}
