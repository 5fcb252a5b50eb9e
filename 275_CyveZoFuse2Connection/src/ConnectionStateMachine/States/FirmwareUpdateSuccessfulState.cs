/*
 * Shows HIFirmwareUpdateSuccessfulView and then always hands control back to
 * FirmwareUpdateSuperState, like the other firmware-update result screens. No actions are
 * intercepted here. Services go straight to the ConnectionViewState constructor, and this class
 * supplies only the view name and the transition table.
 */
using System.Collections.Generic;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class FirmwareUpdateSuccessfulState : ConnectionViewState
    {
        public FirmwareUpdateSuccessfulState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, 
            IRegionManager regionManager, ISystemStateService systemStateService, 
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // The single transition fires unconditionally and, unlike the validation-mismatch
            // states, carries no trail-log label.
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(FirmwareUpdateSuperState) });
            return transitions;
        }

        protected override string ViewName()
        {
            return "HIFirmwareUpdateSuccessfulView";
        }
    }
}
