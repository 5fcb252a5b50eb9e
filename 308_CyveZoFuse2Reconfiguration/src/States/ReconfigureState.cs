/*
 * Shows ReconfigureView and returns to ReconfigurationSuperState through a transition whose
 * condition is the lambda ()=> true instead of Transition.Always.
 */
using System.Collections.Generic;

using Prism.Regions;

using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Reconfiguration.States
{
	public class ReconfigureState : BaseViewState<IReconfigurationContext>
    {

        public ReconfigureState(IReconfigurationContext context, ICyveZoLogger logger, IRegionManager regionManager) 
            : base(context, logger, regionManager)
        {
        }


        /// <summary>
        /// Unlike the transition into this state, this one sets no TrailLog text.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = ()=> true,
                    State = typeof(ReconfigurationSuperState),
                }
            };
        }

        /// <summary>
        /// View name literal handed to BaseViewState to choose the view it displays.
        /// </summary>
        protected override string ViewName()
        {
            return "ReconfigureView";
        }        
    }
}
