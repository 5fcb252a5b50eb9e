/*
 * Shows DFSCalibrationView with a custom navigation id, and continues to DFSCalibrationSuperState
 * through one transition marked Transition.Always.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States {
    public class DFSCalibrationState : ExpressFitViewState {
        public DFSCalibrationState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager,ISyneNia navigation)
            : base(context, logger, regionManager,navigation) {
        }

        protected override SortedSet<Transition> BuildTransitions() {
            // The only transition, logged as "Continue", always leads on to
            // DFSCalibrationSuperState.
            var transitions = new SortedSet<Transition> {
                                                            new Transition(1)
                                                            {
                                                                Condition = Transition.Always,
                                                                State = typeof(DFSCalibrationSuperState),
                                                                TrailLog = "Continue"
                                                            },
                                                        };
            return transitions;
        }

        protected override string ViewName() {
            return "DFSCalibrationView";
        }

        /// <summary>
        /// Overrides the navigation id with "ExpressFitCalibrate", so this state is identified by
        /// that id and not by the base class's choice.
        /// </summary>
        protected override string NavigationId()
        {
            return "ExpressFitCalibrate";
        }
    }
}
