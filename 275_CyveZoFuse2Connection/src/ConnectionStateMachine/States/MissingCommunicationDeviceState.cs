/*
 * Connection state for a missing communication device. It names its view for the base
 * ConnectionViewState and defines no outgoing transitions of its own, so nothing here moves the
 * flow onward.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;
using CyveZo.Fuse2.StateMachineCore;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class MissingCommunicationDeviceState : ConnectionViewState                                                                                
    {
        public MissingCommunicationDeviceState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, 
            IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, 
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler) { }
        
        /// <summary>
        /// Null: no transitions are built for this state.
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
            return "MissingCommunicationDeviceView";
        }
    }
}
