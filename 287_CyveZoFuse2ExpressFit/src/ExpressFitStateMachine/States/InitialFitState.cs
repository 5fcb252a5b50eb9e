/*
 * Shows the initial fit view in the ExpressFit content region. On any external action that isn't a
 * back request, it always moves on to the fitting super state.
 */
using System.Collections.Generic;

using Prism;
using Prism.Regions;

using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class InitialFitState : ExpressFitViewState
    {
        public InitialFitState(IExpressFitContext context, Fuse3.Logging.Interfaces.ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
        : base(context, logger, regionManager, navigation)
        { }

        protected override SortedSet<Transition> BuildTransitions()
        {
            SortedSet<Transition> result = new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(FittingSuperState)
                }
            };
            return result;
        }

        protected override string ViewName() => "InitialFitView";

        /// <summary>
        /// On Back, the base disables the navigation item with this id before the context goes
        /// back, so it must match that item's id.
        /// </summary>
        protected override string NavigationId() => "ExpressFitInitialFit";
    }
}
