/*
 * Backs the PhysicalPropertiesView and adds only two things to ConnectionViewState: one transition
 * to DeviceSetupSuperState with no trail text, and the view name. All other behaviour, including
 * the handling of user actions, is inherited unchanged.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// Collect information from the user about which physical properties should be configured for the fitting session and connected product.
    /// </summary>
    public class PhysicalPropertiesState : ConnectionViewState
    {
        public PhysicalPropertiesState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            // Index 1 is the only key in the set. GainAdjustmentPropertiesState and
            // ReconfigurationFailedState build an identical transition to the same super state.
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(DeviceSetupSuperState)
            });

            return transitions;
        }

        protected override string ViewName()
        {
            return "PhysicalPropertiesView";
        }
    }
}
