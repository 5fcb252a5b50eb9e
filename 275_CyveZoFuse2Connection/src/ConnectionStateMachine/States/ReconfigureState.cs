/*
 * Shows ReconfigureView and then always continues to DeviceSetupSuperState. The class adds nothing
 * beyond its view name and transition table, and the constructor passes every service straight to
 * ConnectionViewState.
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
    public class ReconfigureState : ConnectionViewState
    {
        public ReconfigureState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // Transition.Always makes the one entry fire unconditionally, so the next state after
            // this one is always DeviceSetupSuperState, whatever the view reports.
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(DeviceSetupSuperState) });
            return transitions;
        }

        protected override string ViewName()
        {
            return "ReconfigureView";
        }
    }
}
