/*
 * Shows a view when the detected ears are swapped and then sends the connection flow back to
 * device detection, so the user can reconnect the instruments on the correct sides.
 */
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// State representing the scenario where the detected ears are swapped, and the user is asked to reconnect the correct HIs.
    /// </summary>
    public class DetectedDevicesSwappedState : ConnectionViewState
    {
        public DetectedDevicesSwappedState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        /// <summary>
        /// There is only one transition, so nothing branches here: unlike the mismatch states, this
        /// class keeps no request flag and reads no action parameters.
        /// </summary>
        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // Transition.Always is the sole condition, so the flow moves to
                    // DeviceDetectionSuperState and the step is logged as a retry.
                    Condition = Transition.Always,
                    State = typeof(DeviceDetectionSuperState),
                    TrailLog = "Retry Detection"
                }
            };
        }

        protected override string ViewName()
        {
            return "DetectedDevicesSwappedView";
        }
    }
}
