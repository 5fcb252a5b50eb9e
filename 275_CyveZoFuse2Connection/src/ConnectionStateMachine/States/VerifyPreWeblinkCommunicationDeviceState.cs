/*
 * Shows a check of the communication device before live assistance, then hands the flow on to
 * InitiateLiveAssistanceSuperState.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// State in which the communication device is verified before a live assistance session is initiated.
    /// </summary>
    public class VerifyPreWeblinkCommunicationDeviceState : ConnectionViewState
    {
        public VerifyPreWeblinkCommunicationDeviceState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        /// <summary>
        /// The single transition leads forward into live assistance, not back to detection as the
        /// neighbouring error states do.
        /// </summary>
        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // No TrailLog is set here, unlike on the retry transitions, so this step has
                    // no trail label of its own.
                    Condition = Transition.Always,
                    State = typeof(InitiateLiveAssistanceSuperState)
                },
            };
        }

        protected override string ViewName()
        {
            // The view name matches the class name, with View in place of State.
            return "VerifyPreWeblinkCommunicationDeviceView";
        }
    }
}
