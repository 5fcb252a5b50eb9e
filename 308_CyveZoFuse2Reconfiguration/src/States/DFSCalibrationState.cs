/*
 * Shows DFSCalibrationView through BaseViewState and leaves by one unconditional transition to
 * PostReconfigurationSuperState, which in turn lists this state as its transition 1.
 */
using System.Collections.Generic;

using Prism.Regions;

using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Reconfiguration.States
{
    public class DFSCalibrationState : BaseViewState<IReconfigurationContext>
    {

        public DFSCalibrationState(IReconfigurationContext context, ICyveZoLogger logger, IRegionManager regionManager) 
            : base(context, logger, regionManager)
        {
        }


        /// <summary>
        /// Transition.Always keeps this state from branching: whatever happens in the view, the
        /// only exit is back to PostReconfigurationSuperState.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(PostReconfigurationSuperState),
                    TrailLog = "Continue",
                }
            };
        }

        protected override string ViewName()
        {
            return "DFSCalibrationView";
        }
    }
}
