/*
 * Shows SatisfyVerificationView and then always continues to FittingSuperState, the same target as
 * the compression-selection and DFS calibration states. Only the view name and the transition
 * table are defined here, and services pass unchanged to ConnectionViewState.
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
    public class SatisfyVerificationState : ConnectionViewState
    {
        public SatisfyVerificationState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService, 
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // The set has one transition with the Always condition and no trail-log label, so
            // leaving this state leads straight to FittingSuperState.
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(FittingSuperState) });
            return transitions;
        }

        protected override string ViewName()
        {
            return "SatisfyVerificationView";
        }
    }
}
