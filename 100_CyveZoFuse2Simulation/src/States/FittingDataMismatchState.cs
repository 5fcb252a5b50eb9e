/*
 * Models the state that shows FittingDataMismatchView and leads back to PreFittingSuperState
 * through one transition guarded by Transition.Always. Before an external action is handed to the
 * base state, it labels that transition's trail log with what the action asked for. The label
 * comes from either an initial-fit side or a read side found in the action's parameters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Simulation.States
{
    public class FittingDataMismatchState : SimulationViewState
    {
        public FittingDataMismatchState(
            ISimulationContext context,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            ISystemStateService systemStateService,
            IWebpageActionRequest webpageActionRequest) : base(context, logger, regionManager, systemStateService, webpageActionRequest)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(PreFittingSuperState),
            });
            return transitions;
        }

        protected override string ViewName()
        {
            return "FittingDataMismatchView";
        }

        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Null parameters skip the labeling, because SetAppropriateTrailLog dereferences them,
            // but the base still receives the action.
            if (parameters != null) 
            {
                SetAppropriateTrailLog(parameters);
            }
            return base.OnExternalActionPerformed(parameters);
        }

        private void SetAppropriateTrailLog(ParameterCollection parameters)
        {
            // Transitions.First throws on an empty collection; BuildTransitions above adds exactly
            // one transition.
            var transition = Transitions.First();
            // InitialFitSide is checked first, so it wins when both keys are present; with neither
            // key the trail log keeps its previous value. For example, InitialFitSide holding
            // EarSide.Left yields "Initial fit requested for Left".
            if (parameters.Has("InitialFitSide"))
            {
                transition.TrailLog = $"Initial fit requested for {parameters["InitialFitSide"].GetValueAs<EarSide>()}";
            }
            else if (parameters.Has("ReadSide"))
            {
                transition.TrailLog = $"Read instrument requested for {parameters["ReadSide"].GetValueAs<EarSide>()}";
            }
        }
    }
}
