/*
 * Backs the ChangeFittingTypeInSessionView screen and moves on to SessionInitializationSuperState
 * through its single transition. Unlike most sibling states, it takes the concrete
 * ConnectionContext rather than IConnectionContext, so the context supplied must be a
 * ConnectionContext or a type derived from it.
 */
using Prism.Commands;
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
    public class ChangeFittingTypeRequestedState : ConnectionViewState
    {
        public ChangeFittingTypeRequestedState(ConnectionContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService stateService, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler)
            : base(context, logger, regionManager, stateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            // No TrailLog is set on this transition, unlike states such as AudiogramMismatchState
            // that attach one.
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(SessionInitializationSuperState)
            });

            return transitions;
        }

        protected override string ViewName()
        {
            return "ChangeFittingTypeInSessionView";
        }
    }
}
