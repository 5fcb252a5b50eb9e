/*
 * A connection-workflow state that shows CompressionSelectionView and then moves on to
 * FittingSuperState. All wiring comes from ConnectionViewState. The constructor only forwards its
 * services, and this class supplies the transition table and the view name.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class CompressionSelectionState : ConnectionViewState
    {
        public CompressionSelectionState(IConnectionContext context, CyveZo.Fuse3.Logging.Interfaces.ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService, 
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // The set holds one transition whose condition is Transition.Always, so leaving this
            // state always leads to FittingSuperState, whatever the view reports.
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(FittingSuperState) });
            return transitions;
        }

        protected override string ViewName()
        {
            return "CompressionSelectionView";
        }
    }
}
