/*
 * Backs the AudiogramMismatchView screen of the connection state machine and adds no action
 * handlers of its own. Apart from its single transition and its view name, all behaviour comes
 * from ConnectionViewState. The transition leads to ClientDataEvaluationSuperState and carries the
 * trail text "Audiogram selected".
 */
using System.Collections.Generic;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class AudiogramMismatchState : ConnectionViewState
    {
        public AudiogramMismatchState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            // Index 1 is the only key in the set. SortedSet rejects an element that its comparer
            // treats as equal, so any further transition added here needs a distinct key or it
            // will be dropped.
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(ClientDataEvaluationSuperState),
                TrailLog = "Audiogram selected",
            });

            return transitions;
        }

        protected override string ViewName()
        {
            return "AudiogramMismatchView";
        }
    }
}
