/*
 * Shows SatisfyCompletedWarningView and then always returns to
 * ConnectedInstrumentsValidationSuperState. It adds no action handling. Services go unchanged to
 * ConnectionViewState, and the class supplies only the view name and the transition table.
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
    public class SatisfyCompletedWarningState : ConnectionViewState
    {
        public SatisfyCompletedWarningState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // One unconditional transition labelled Continue for the trail log. It targets the
            // same validation super state as the device-options, paired-accessories and programs
            // mismatch states.
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(ConnectedInstrumentsValidationSuperState), TrailLog="Continue" });
            return transitions;
        }

        protected override string ViewName()
        {
            return "SatisfyCompletedWarningView";
        }
    }
}
