/*
 * Connection state for a detected device whose major version is not supported. It only supplies
 * its view name to the base ConnectionViewState and defines no outgoing transitions of its own.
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
    public class DetectedDeviceMajorVersionNotSupportedState : ConnectionViewState
    {
        public DetectedDeviceMajorVersionNotSupportedState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler) { }

        /// <summary>
        /// Returning null means this state adds no transitions, so nothing here moves the flow
        /// onward.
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
            return "DetectedDeviceMajorVersionNotSupportedView";
        }
    }
}
