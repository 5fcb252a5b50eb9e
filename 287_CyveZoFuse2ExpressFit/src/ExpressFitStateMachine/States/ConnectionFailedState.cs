/*
 * Shows ConnectionFailedView, and its single transition, marked Transition.Always, returns the
 * flow to ConnectionSuperState to try the connection again.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class ConnectionFailedState : ExpressFitViewState
    {
        public ConnectionFailedState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
            : base(context, logger, regionManager, navigation)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // Only one transition is offered, with no trail text, so leaving the failure view
            // always goes to ConnectionSuperState.
            var transitions = new SortedSet<Transition> {
                                                            new Transition(1)
                                                            {
                                                                Condition = Transition.Always,
                                                                State = typeof (ConnectionSuperState),
                                                            },
                                                        };
            return transitions;
        }

        /// <summary>
        /// The name returned here picks the view shown for the failed connection.
        /// </summary>
        protected override string ViewName()
        {
            return "ConnectionFailedView";
        }
    }
}
