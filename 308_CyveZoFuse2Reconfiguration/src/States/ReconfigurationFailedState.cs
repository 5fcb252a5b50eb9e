/*
 * Shows ReconfigurationFailedView and then returns unconditionally to ReconfigurationSuperState,
 * whose transition 2 leads here when the ReconfigurationFailed parameter is present.
 */
using System.Collections.Generic;

using Prism.Regions;

using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Reconfiguration.States
{
    public class ReconfigurationFailedState : BaseViewState<IReconfigurationContext>
	{
        public ReconfigurationFailedState(IReconfigurationContext context, ICyveZoLogger logger, IRegionManager regionManager)
            : base(context, logger, regionManager)
        {
        }

        /// <summary>
        /// Going back to ReconfigurationSuperState, not forward, means the flow re-enters that
        /// super state's transitions after the failure view.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(ReconfigurationSuperState),
                }
            };
        }

        protected override string ViewName()
        {
            return "ReconfigurationFailedView";
        }
    }
}
