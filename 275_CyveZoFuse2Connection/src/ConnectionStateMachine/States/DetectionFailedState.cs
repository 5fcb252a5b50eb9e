/*
 * Connection state for a failed device detection. It names its view for the base
 * ConnectionViewState and defines no outgoing transitions of its own.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class DetectionFailedState : ConnectionViewState
    {
        public DetectionFailedState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, 
            IFittingAPIHostHandler hostHandler, IRegionManager regionManager, 
            ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler) { }

        /// <summary>
        /// Null: this state adds no transitions, so nothing here moves the flow onward.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return null;
        }

        /// <summary>
        /// Name of the view the base class shows for this state.
        /// </summary>
        protected override string ViewName()
        {
            return "DetectionFailedView";
        }
    }
}
