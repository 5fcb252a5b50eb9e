/*
 * Backs the SessionUpdateFromDeviceView and relies on ConnectionViewState for all action handling,
 * adding only one transition and its view name. That transition leads to
 * SessionInitializationSuperState, the same target used by ChangeFittingTypeRequestedState.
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
    /// Asks the user to transfer the physical gains from the device to the fitting session or the other way around.
    /// </summary>
    public class SessionUpdateFromDeviceState : ConnectionViewState
    {
        /// <summary>
        /// All seven services go directly to the base constructor; the state keeps no fields.
        /// </summary>
        public SessionUpdateFromDeviceState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            // The set holds a single entry at index 1, so this state offers no alternative
            // destination, whatever the user picks in the view.
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(SessionInitializationSuperState)
            });

            return transitions;
        }

        protected override string ViewName()
        {
            return "SessionUpdateFromDeviceView";
        }
    }
}
