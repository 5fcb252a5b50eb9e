/*
 * View state that shows ReconfigurationFailedView and, through a single always-true transition,
 * hands control back to ReconfigurationSuperState, the same target used by the other
 * reconfiguration views.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class ReconfigurationFailedState : ExpressFitViewState
    {
        #region Constructor

        public ReconfigurationFailedState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation) : base(context, logger, regionManager, navigation)
        {
        }

        #endregion

        #region Overrides

        protected override SortedSet<Transition> BuildTransitions()
        {
            // There is only one transition and it has no condition, so leaving this view always
            // reenters the reconfiguration super state.
            var transitions = new SortedSet<Transition> { new Transition(1)
                    {
                    Condition = Transition.Always,
                    State = typeof(ReconfigurationSuperState)
                    }
            };
            return transitions;
        }

        protected override string ViewName() => "ReconfigurationFailedView";

        #endregion

    }
}
