/*
 * Backs the FittingDataMismatchView and labels its single transition to
 * ClientDataEvaluationSuperState with trail text that names the user's choice. The label is set
 * from each external action's parameters before the action is passed on to the base handler. This
 * way the transition's TrailLog reflects an initial fit, an instrument read or a CROS conversion
 * request at the moment the base handler runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
    public class FittingDataMismatchState : ConnectionViewState
    {
        public FittingDataMismatchState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // Post-increment gives the single transition index 0 and leaves the counter at 1,
            // ready for a further entry.
            var transitionIndex = 0;

            var transitions = new SortedSet<Transition>();

            transitions.Add(new Transition(transitionIndex++)
            {
                Condition = Transition.Always,
                State = typeof(ClientDataEvaluationSuperState)
            });

            return transitions;
        }

        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // A null collection skips labelling but is still forwarded to the base handler.
            if (parameters != null)
            {
                SetAppropriateTrailLog(parameters);
            }

            return base.OnExternalActionPerformed(parameters);
        }

        protected override string ViewName()
        {
            return "FittingDataMismatchView";
        }

        private void SetAppropriateTrailLog(ParameterCollection parameters)
        {
            // First() takes the first entry of the state's Transitions collection and would throw
            // if that collection were empty.
            var currentActiveTransition = Transitions.First();

            // The checks run in priority order: InitialFitSide wins over ReadSide, which wins over
            // the CROS flag. When none applies, TrailLog keeps whatever value it already had.
            if (parameters.Has("InitialFitSide"))
            {
                currentActiveTransition.TrailLog = $"Initial fit requested for {parameters["InitialFitSide"].GetValueAs<EarSide>()}";
            }
            else if (parameters.Has("ReadSide"))
            {
                currentActiveTransition.TrailLog = $"Read instrument requested for {parameters["ReadSide"].GetValueAs<EarSide>()}";
            }
            else if (parameters.Has("UsingMonauralCrosDevice") && parameters["UsingMonauralCrosDevice"].GetValueAs<bool>())
            {
                currentActiveTransition.TrailLog = "Conversion of CROS instrument to standard Hearing Instrument requested";
            }
        }
        private bool IsSimulating()
        {
            return Context.Parameters.Has("Simulate");
        }
    }
}
