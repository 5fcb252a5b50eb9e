/*
 * Shows CompressionSelectionView, and its one transition, marked Transition.Always, leads to
 * ReconfigurationSuperState.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class CompressionSelectionState : ExpressFitViewState
    {
        public CompressionSelectionState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
            : base(context, logger, regionManager, navigation)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // A single transition with no trail text, so leaving this view always goes to
            // ReconfigurationSuperState.
            var transitions = new SortedSet<Transition> {
                                                            new Transition(1)
                                                            {
                                                                Condition = Transition.Always,
                                                                State = typeof (ReconfigurationSuperState),
                                                            },
                                                        };
            return transitions;
        }

        /// <summary>
        /// The name returned here picks the view shown for this state; it must match the registered
        /// view name.
        /// </summary>
        protected override string ViewName()
        {
            return "CompressionSelectionView";
        }
    }
}
