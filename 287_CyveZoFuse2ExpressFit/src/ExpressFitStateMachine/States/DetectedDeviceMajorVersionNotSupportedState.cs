/*
 * Shows DetectedDeviceMajorVersionNotSupportedView and defines no onward transitions.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class DetectedDeviceMajorVersionNotSupportedState : ExpressFitViewState
    {
        public DetectedDeviceMajorVersionNotSupportedState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
            : base(context, logger, regionManager, navigation)
        {
        }

        /// <summary>
        /// Returns null instead of a transition set, so the state offers no transition of its own.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return null;
        }

        protected override string ViewName()
        {
            return "DetectedDeviceMajorVersionNotSupportedView";
        }
    }
}
