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
    /// State representing the instruction to connect the hearing instruments or resume the connection process.
    /// The state is initiated from any of the detection states, where a hearing instrument is detected, but the connection process is still in progress.
    /// </summary>
    public class ConnectHearingInstrumentsState : ConnectionViewState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectHearingInstrumentsState"/> class.
        /// </summary>
        public ConnectHearingInstrumentsState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // This is the only exit and has no TrailLog label. Any action resumes the
                    // connection flow in ConnectionHandlingSuperState rather than restarting
                    // detection.
                    Condition = Transition.Always,
                    State = typeof(ConnectionHandlingSuperState)
                },
            };
        }

        protected override string ViewName()
        {
            // This string names the instruction screen shown while the connection is still in
            // progress.
            return "ConnectHearingInstrumentsView";
        }
    }
}
