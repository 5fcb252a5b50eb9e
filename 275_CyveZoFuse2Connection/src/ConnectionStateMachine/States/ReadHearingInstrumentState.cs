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
    /// Asks the user if he wants to read the product if the device is detected in the setup device session but cannot be found in 
    /// the backing perstisted store.
    /// </summary>
    public class ReadHearingInstrumentState : ConnectionViewState
    {
        public ReadHearingInstrumentState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        /// <summary>
        /// The read choice is handled by session initialization, which this state always moves to
        /// next.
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
            return "ReadHearingInstrumentView";
        }
    }
}
