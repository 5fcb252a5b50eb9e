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
    /// State representing the scenario where the connected receiver is non-compatible with the hearing instrument.
    /// The user is informed and asked to replace the receiver to proceed.
    /// </summary>
    public class NonCompatibleReceiverState : ConnectionViewState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NonCompatibleReceiverState"/> class.
        /// </summary>
        public NonCompatibleReceiverState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // This is the only exit, taken for any action. Detection runs again, so a
                    // replaced receiver is evaluated by a full new detection pass and not checked
                    // here.
                    Condition = Transition.Always,
                    State = typeof(DeviceDetectionSuperState),
                    TrailLog = "Retry Detection"
                },
            };
        }

        protected override string ViewName()
        {
            // The name is ordered differently from the class name ("ReceiverNonCompatible"), so
            // search for this exact string when tracing the screen.
            return "ReceiverNonCompatibleView";
        }
    }
}
