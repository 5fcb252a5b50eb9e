/*
 * Backs the TechnologyLevelView and leads through its one transition to TechnologyLevelSuperState;
 * all remaining behaviour comes from ConnectionViewState. Of the states shown here, it is the only
 * one that targets this super state. The others lead to the device detection, device setup,
 * session initialization, PIN-code or client-data evaluation super states.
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
    /// Check if the communication product technology is different from the current session device technology.
    /// If yes - propose to change the technology, and therefore default session.
    /// </summary>
    public class TechnologyLevelState : ConnectionViewState
    {
        public TechnologyLevelState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }


        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            // No TrailLog is attached, and index 1 is the only key in the set.
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(TechnologyLevelSuperState)
            });

            return transitions;
        }


        protected override string ViewName()
        {
            return "TechnologyLevelView";
        }
    }
}
