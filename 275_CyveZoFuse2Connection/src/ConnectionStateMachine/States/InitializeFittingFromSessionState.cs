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
    /// If the fitting data from the connected product is the same type as the proper technology level, but does not match the states in
    /// the setup device session, the user can decide if he wants to override the states in the setup device with the states from the device.
    /// </summary>
    public class InitializeFittingFromSessionState : ConnectionViewState
    {
        public InitializeFittingFromSessionState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        /// <summary>
        /// Whether or not the device states override the session, session initialization runs next
        /// and applies the choice.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(SessionInitializationSuperState)
            });

            return transitions;
        }

        /// <summary>
        /// Must match a registered view name for region navigation to succeed.
        /// </summary>
        protected override string ViewName()
        {
            return "InitializeFittingFromSessionView";
        }
    }
}
