/*
 * Shows the gain adjustment properties view in the ExpressFit content region. On any external
 * action that isn't a back request, it moves unconditionally to the gain adjustment properties
 * super state.
 */
using System.Collections.Generic;

using Prism;
using Prism.Regions;

using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class GainAdjustmentPropertiesState : ExpressFitViewState
    {
        public GainAdjustmentPropertiesState(IExpressFitContext context, Fuse3.Logging.Interfaces.ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
        : base(context, logger, regionManager, navigation)
        { }

        protected override SortedSet<Transition> BuildTransitions()
        {
            SortedSet<Transition> result = new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(GainAdjustmentPropertiesSuperState)
                }
            };
            return result;
        }

        protected override string ViewName() => "GainAdjustmentPropertiesView";

        /// <summary>
        /// On a back request the base looks up the navigation item with this id and disables it, so
        /// the id has to match the registered item.
        /// </summary>
        protected override string NavigationId() => "ExpressFitGainAdjustmentProperties";
    }
}
