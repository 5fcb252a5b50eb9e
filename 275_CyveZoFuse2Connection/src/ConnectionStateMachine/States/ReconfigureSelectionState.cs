/*
 * Shows ReconfigureSelectionView and then always moves on to DeviceSetupSuperState. Services are
 * forwarded unchanged to ConnectionViewState, so only the view name and the transition table are
 * specific to this state.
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
    public class ReconfigureSelectionState : ConnectionViewState
    {
        public ReconfigureSelectionState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // A single unconditional transition with no trail-log label. ReconfigureState uses the
            // same target, so both reconfigure screens continue into DeviceSetupSuperState.
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(DeviceSetupSuperState) });
            return transitions;
        }

        protected override string ViewName()
        {
            return "ReconfigureSelectionView";
        }
    }
}
