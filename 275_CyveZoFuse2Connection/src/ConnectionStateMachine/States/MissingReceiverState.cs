using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// State representing the scenario where a wireless production receiver is missing, and the hearing instrument exceeds the advanced limit. 
    /// The user is informed and asked to connect a receiver to proceed.
    /// </summary>
    public class MissingReceiverState : ConnectionViewState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MissingReceiverState"/> class.
        /// </summary>
        public MissingReceiverState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // This is the only exit. Whatever the user does on the screen, the machine
                    // returns to DeviceDetectionSuperState, so a newly connected receiver is found
                    // by a fresh detection pass rather than by this state. The TrailLog text
                    // labels the step in the trail.
                    Condition = Transition.Always,
                    State = typeof(DeviceDetectionSuperState),
                    TrailLog = "Retry Detection"
                },
            };
        }

        protected override string ViewName()
        {
            // The view name does not follow the class name pattern, so keep it in step with the
            // view it refers to.
            return "MissingReceiverView";
        }
    }
}
