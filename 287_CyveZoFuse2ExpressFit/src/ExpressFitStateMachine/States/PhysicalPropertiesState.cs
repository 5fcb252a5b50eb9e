/*
 * View state for the physical properties step. The ExpressFitViewState base shows
 * PhysicalPropertiesView under its own navigation id, and one unconditional transition leads on to
 * PhysicalPropertiesSuperState.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class PhysicalPropertiesState : ExpressFitViewState
    {
        #region Constructor

        public PhysicalPropertiesState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation) : base(context, logger, regionManager, navigation)
        {
        }

        #endregion

        #region Overrides

        protected override SortedSet<Transition> BuildTransitions()
        {
            // The transition has Transition.Always and no TrailLog, so it carries no extra trail
            // text.
            var transitions = new SortedSet<Transition> { new Transition(1)
                    {
                    Condition = Transition.Always,
                    State = typeof(PhysicalPropertiesSuperState)
                    }
            };
            return transitions;
        }

        protected override string ViewName() => "PhysicalPropertiesView";

        /// <summary>
        /// This id is handed to the base class. Some sibling states, such as
        /// PinCodeValidationState, do not override it.
        /// </summary>
        protected override string NavigationId() => "ExpressFitPhysicalProperties";
        #endregion
    }
}
