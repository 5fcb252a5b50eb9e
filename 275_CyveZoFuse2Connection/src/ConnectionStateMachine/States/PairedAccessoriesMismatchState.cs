/*
 * Shows PairedAccessoriesMismatchView and then always returns to
 * ConnectedInstrumentsValidationSuperState. The constructor passes its services unchanged to
 * ConnectionViewState, so this class defines only which view to show and where the workflow goes
 * next.
 */
using System.Collections.Generic;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class PairedAccessoriesMismatchState : ConnectionViewState
    {
        public PairedAccessoriesMismatchState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // One transition with the Always condition and the trail-log label Continue. Because
            // it is the only entry, its position in the sorted set has no effect.
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(ConnectedInstrumentsValidationSuperState), TrailLog="Continue" });
            return transitions;
        }

        protected override string ViewName()
        {
            return "PairedAccessoriesMismatchView";
        }
    }
}
