/*
 * Backs the GainAdjustmentPropertiesView and leads to DeviceSetupSuperState through a single
 * transition with no trail text. All handling of user actions is inherited from
 * ConnectionViewState; the class supplies only that transition and the view name.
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
    /// Used to collect information from the user about the wanted gain adjustment window and gain adjustment steps states.
    /// </summary>
    public class GainAdjustmentPropertiesState : ConnectionViewState
    {
        public GainAdjustmentPropertiesState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            // DeviceSetupSuperState is the only destination this state offers.
            // PhysicalPropertiesState and ReconfigurationFailedState build the same transition to
            // the same super state.
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(DeviceSetupSuperState)
            });

            return transitions;
        }

        protected override string ViewName()
        {
            return "GainAdjustmentPropertiesView";
        }
    }
}
