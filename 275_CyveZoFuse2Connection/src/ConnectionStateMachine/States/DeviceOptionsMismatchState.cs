/*
 * A connection-workflow state that shows DeviceOptionsMismatchView and then hands control back to
 * ConnectedInstrumentsValidationSuperState. Only the view name and the transition table are
 * defined here, and everything else is inherited from ConnectionViewState.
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
    public class DeviceOptionsMismatchState : ConnectionViewState
    {
        public DeviceOptionsMismatchState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            // One unconditional transition, labelled Continue for the trail log.
            // PairedAccessoriesMismatchState, ProgramsMismatchState and
            // SatisfyCompletedWarningState use the same target and the same label.
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(ConnectedInstrumentsValidationSuperState), TrailLog="Continue" });
            return transitions;
        }

        protected override string ViewName()
        {
            return "DeviceOptionsMismatchView";
        }
    }
}
