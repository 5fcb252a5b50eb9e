/*
 * View state that shows VerifyCommunicationDeviceView and then always continues to
 * ConnectionSuperState through its single transition.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class VerifyCommunicationDeviceState : ExpressFitViewState
    {
        #region Constructor
        public VerifyCommunicationDeviceState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation) : base(context, logger, regionManager, navigation)
        {
        }
        #endregion

        #region Overrides

        protected override SortedSet<Transition> BuildTransitions()
        {
            // The transition has Transition.Always and no TrailLog, so leaving this view always
            // reenters the connection super state.
            var transitions = new SortedSet<Transition> { new Transition(1)
            {
            Condition = Transition.Always,
            State = typeof(ConnectionSuperState)
            }
            };
            return transitions;
        }

        protected override string ViewName() => "VerifyCommunicationDeviceView";
        #endregion
    }
}
