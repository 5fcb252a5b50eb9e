/*
 * A connection-workflow state that shows DFSCalibrationView and then always continues to
 * FittingSuperState. The constructor only forwards services to ConnectionViewState, and this class
 * contributes the view name and a one-entry transition table.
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
    public class DFSCalibrationState : ConnectionViewState
    {
        public DFSCalibrationState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService, 
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // The single transition has the Always condition, so it fires unconditionally. It
            // carries the trail-log label Continue along with its target, FittingSuperState.
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(FittingSuperState), TrailLog = "Continue" });
            return transitions;
        }

        protected override string ViewName()
        {
            return "DFSCalibrationView";
        }
    }
}
