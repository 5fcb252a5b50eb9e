/*
 * View state that shows PinCodeValidationView and then, through one always-true transition,
 * continues to ConnectionSuperState.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class PinCodeValidationState : ExpressFitViewState
    {
        #region Constructor

        public PinCodeValidationState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation) : base(context, logger, regionManager, navigation)
        {
        }

        #endregion

        #region Overrides

        protected override SortedSet<Transition> BuildTransitions()
        {
            // With a single unconditional transition, leaving this view always leads back into the
            // connection flow.
            var transitions = new SortedSet<Transition> { new Transition(1)
                    {
                    Condition = Transition.Always,
                    State = typeof(ConnectionSuperState)
                    }
            };
            return transitions;
        }

        /// <summary>
        /// NavigationId is not overridden here, so the base class's value applies.
        /// </summary>
        protected override string ViewName() => "PinCodeValidationView";

        #endregion
    }
}
