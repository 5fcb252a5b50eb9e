/*
 * Shows AudiogramSelectionView and offers a single transition, marked Transition.Always, back to
 * InitiateExpressFitSuperState.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States {
    public class AudiogramSelectionState : ExpressFitViewState {
        public AudiogramSelectionState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager,ISyneNia navigation)
            : base(context, logger, regionManager,navigation) {
        }

        /// <summary>
        /// This set holds the state's only transition, so leaving the audiogram selection always
        /// re-enters InitiateExpressFitSuperState with the trail text "Proceed with Express Fit".
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions() {
            var transitions = new SortedSet<Transition> {
                                                            new Transition(1)
                                                            {
                                                                Condition = Transition.Always,
                                                                State = typeof (InitiateExpressFitSuperState),
                                                                TrailLog = "Proceed with Express Fit"
                                                            },
                                                        };
            return transitions;
        }

        protected override string ViewName() {
            return "AudiogramSelectionView";
        }
        /// <summary>
        /// The view is placed in the "ShellContent" region, not a region chosen by the base class.
        /// </summary>
        protected override string RegionName()
        {
            return "ShellContent";
        }

    }
}
