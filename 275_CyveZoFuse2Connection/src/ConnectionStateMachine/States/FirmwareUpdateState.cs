/*
 * A firmware-update state that shows HIFirmwareUpdateView and has one unconditional transition to
 * FirmwareUpdateSuperState. It adds no action handling of its own. The constructor forwards all
 * services to ConnectionViewState, and the class only supplies the view name and the transition
 * table.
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
    public class FirmwareUpdateState : ConnectionViewState
    {
        public FirmwareUpdateState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService, 
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // A one-entry set: with the Always condition, every exit from this state goes to
            // FirmwareUpdateSuperState.
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(FirmwareUpdateSuperState) });
            return transitions;
        }

        protected override string ViewName()
        {
            return "HIFirmwareUpdateView";
        }

    }
}
