/*
 * Shows PhysicalPropertiesView and returns unconditionally to PreReconfigurationSuperState, whose
 * transition 2 leads here when ShouldReconfigureDevices returns true.
 */
using System.Collections.Generic;

using Prism.Regions;

using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Reconfiguration.States
{
    public class PhysicalPropertiesState : BaseViewState<IReconfigurationContext>
    {

        public PhysicalPropertiesState(IReconfigurationContext context, ICyveZoLogger logger, IRegionManager regionManager) 
            : base(context, logger, regionManager)
        {
        }

        
        /// <summary>
        /// Unlike the super states' transitions, this one sets no TrailLog text.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(PreReconfigurationSuperState),                
                }
            };
        }

        /// <summary>
        /// View name literal passed to BaseViewState; no constant class holds it.
        /// </summary>
        protected override string ViewName()
        {
            return "PhysicalPropertiesView";
        }
    }
}
