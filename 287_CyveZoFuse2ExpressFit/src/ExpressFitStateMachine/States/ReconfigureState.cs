/*
 * View state that shows ReconfigureView during reconfiguration. Its navigation id is
 * "ExpressFitReconfiguration", and a single unconditional transition returns control to
 * ReconfigurationSuperState.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using CyveZo.Fuse3.Shared.Common;
using Unity;
using CyveZo.XPlatform.HardwareExtensions;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class ReconfigureState : ExpressFitViewState
    {
        #region Constructor

        public ReconfigureState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation) : base(context, logger, regionManager, navigation)
        {
        }

        #endregion

        #region Overrides

        protected override SortedSet<Transition> BuildTransitions()
        {
            // There is no condition to test, so whatever ends this view continues in the
            // reconfiguration super state.
            var transitions = new SortedSet<Transition> { new Transition(1)
                    {
                    Condition = Transition.Always,
                    State = typeof(ReconfigurationSuperState)
                    }
            };
            return transitions;
        }

        protected override string ViewName() => "ReconfigureView";

        /// <summary>
        /// ReconfigureSelectionState uses this same id, so both views are reported under one
        /// navigation entry.
        /// </summary>
        protected override string NavigationId() => "ExpressFitReconfiguration";

        #endregion

    }
}
