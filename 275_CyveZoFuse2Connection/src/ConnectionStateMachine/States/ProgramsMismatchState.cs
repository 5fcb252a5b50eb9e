/*
 * Shows ProgramsMismatchView and then always hands control back to
 * ConnectedInstrumentsValidationSuperState. All services go unchanged to ConnectionViewState, and
 * the class supplies just the view name and a single transition.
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
    public class ProgramsMismatchState : ConnectionViewState
    {
        public ProgramsMismatchState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // Transition.Always makes the only transition unconditional, and TrailLog records
            // Continue for it. This matches the other mismatch states that return to the same
            // validation super state.
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(ConnectedInstrumentsValidationSuperState), TrailLog="Continue" });
            return transitions;
        }

        protected override string ViewName()
        {
            return "ProgramsMismatchView";
        }
    }
}
