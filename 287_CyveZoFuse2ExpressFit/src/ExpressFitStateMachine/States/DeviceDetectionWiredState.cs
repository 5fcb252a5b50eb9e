/*
 * Shows DeviceDetectionWiredView for wired detection, then continues to ConnectionSuperState
 * through one transition marked Transition.Always.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class DeviceDetectionWiredState : ExpressFitViewState
    {
        public DeviceDetectionWiredState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
            : base(context, logger, regionManager, navigation)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // This is the only transition, logged as "Devices detected", so leaving wired
            // detection always moves on to ConnectionSuperState.
            var transitions = new SortedSet<Transition> {
                                                            new Transition(1)
                                                            {
                                                                Condition = Transition.Always,
                                                                State = typeof (ConnectionSuperState),
                                                                TrailLog = "Devices detected"
                                                            },
                                                        };
            return transitions;
        }

        /// <summary>
        /// The name returned here picks the view shown during wired detection.
        /// </summary>
        protected override string ViewName()
        {
            return "DeviceDetectionWiredView";
        }
    }
}
