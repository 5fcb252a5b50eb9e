/*
 * Connection state that shows the communication device verification view and then leads
 * unconditionally back into DeviceDetectionSuperState through a single order-1 transition.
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
    public class VerifyCommunicationDeviceState : ConnectionViewState
    {
        public VerifyCommunicationDeviceState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, 
            IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, 
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler) { }

        /// <summary>
        /// The one transition is unconditional and sets no TrailLog, unlike the detection states'
        /// transitions.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(DeviceDetectionSuperState)
                }
            };
        }

        /// <summary>
        /// Name of the view the base class shows for this state.
        /// </summary>
        protected override string ViewName()
        {
            return "VerifyCommunicationDeviceView";
        }
    }
}
