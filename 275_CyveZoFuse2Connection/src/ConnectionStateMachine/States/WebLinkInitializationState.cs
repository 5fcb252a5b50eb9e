/*
 * Shows the weblink initialization view and inherits ConnectionViewState's main-view navigation
 * and back handling. Its single transition always leads to InitiateLiveAssistanceSuperState
 * whenever the active transition is performed, for example on an external action that carries no
 * "Back" parameter.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Regions;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class WeblinkInitializationState : ConnectionViewState
    {
        public WeblinkInitializationState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
                                    IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
                                    : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var result = new SortedSet<Transition>();

            // The condition is always true, so InitiateLiveAssistanceSuperState is the only
            // target.
            result.Add(new Transition(1) { Condition = Transition.Always, State = typeof(InitiateLiveAssistanceSuperState) });

            return result;
        }

        protected override string ViewName()
        {
            // The name of the view this state displays.
            return "WeblinkInitializationView";
        }
    }
}
