/*
 * Backs the ReconfigurationFailedView and overrides only the transition list and the view name, so
 * action handling comes unchanged from ConnectionViewState. Its single transition leads to
 * DeviceSetupSuperState, the same destination as the physical-properties and gain-adjustment
 * states.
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
    /// Let the user know that the hearing system could not be reconfigured.
    /// </summary>
    public class ReconfigurationFailedState : ConnectionViewState
    {
        /// <summary>
        /// All seven services go straight to the base constructor; this state stores none of them
        /// itself.
        /// </summary>
        public ReconfigurationFailedState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            // No TrailLog is set, so this move carries no trail message, unlike the audiogram
            // states that label theirs.
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(DeviceSetupSuperState)
            });

            return transitions;
        }

        protected override string ViewName()
        {
            return "ReconfigurationFailedView";
        }
    }
}
