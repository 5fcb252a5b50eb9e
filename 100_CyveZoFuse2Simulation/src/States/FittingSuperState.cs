/*
 * Chooses the next step of a simulated fitting from ear-side values held in the shared context
 * parameters. Each transition condition reads sides from Context.Parameters, and some write
 * derived sides back. NewActiveProductSide is read by later conditions, and
 * InitializeFittingFromSessionSide by PostFittingSuperState. On activation the state runs the base
 * activation and then performs the current active transition, so it has no work of its own beyond
 * choosing a transition. The five transitions include two unconditional ones, leading to
 * CompleteFittingState and SimulationCompletedState.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Simulation.States
{
    [Milestone(20)]
    public class FittingSuperState : FuseState<ISimulationContext>
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// Supplies the host's fitted side, used to derive the new product side, and the per-side
        /// session fitting types.
        /// </summary>
        private readonly IFittingAPIHostHandler _HostHandler;
        /// <summary>
        /// Used only to recompute the CROS transmitter side, which is compared with the stored
        /// CrosTxSide parameter.
        /// </summary>
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        public FittingSuperState(ISimulationContext context, ICyveZoLogger logger,
            IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIHostHandler hostHandler, IFittingAPICrosBiCrosHandler crosHandler) : base(context, logger)
        {
            _SessionHandler = sessionHandler;
            _HostHandler = hostHandler;
            _CrosBiCrosHandler = crosHandler;
        }
        protected override SortedSet<Transition> BuildTransitions()
        {
            // Post-increment gives the transitions priorities 0, 1, 2, 3 and 4 in the order
            // written. The SortedSet then orders them through Transition's own comparison.
            var transitioningStatePriority = 0;
            var transitions = new SortedSet<Transition>
            {
                new Transition(transitioningStatePriority++)
                {
                    // Only the first three transitions set ShouldReEvaluationCondition to false;
                    // the last two keep the Transition default.
                    Condition = ShouldInitializeFittingFromDefaults,
                    State = typeof(InitialFitState),
                    ShouldReEvaluationCondition = false,
                    TrailLog = "Perform Initial Fit"
                },
                new Transition(transitioningStatePriority++)
                {
                    Condition = ShouldInitializeFittingFromSession,
                    State = typeof(InitializeFittingFromSessionState),
                    ShouldReEvaluationCondition = false,
                    TrailLog = "Transfer settings"
                },
                new Transition(transitioningStatePriority++)
                {
                    Condition = Transition.Always,
                    State = typeof(CompleteFittingState),
                    ShouldReEvaluationCondition = false,
                    TrailLog = "Complete Fitting State"
                },
                new Transition(transitioningStatePriority++)
                {
                    Condition = ShouldHandlePostFitting,
                    State = typeof(PostFittingSuperState),
                    TrailLog = string.Empty
                },
                new Transition(transitioningStatePriority++)
                {
                    Condition = Transition.Always,
                    State = typeof(SimulationCompletedState),
                    TrailLog = string.Empty
                }
            };

            return transitions;
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private bool ShouldInitializeFittingFromDefaults()
        {
            // A parameter that the indexer returns as null falls back to EarSide.None through the
            // null-conditional chain.
            var useSessionSide = Context.Parameters["UseSessionSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            var initialFitSide = Context.Parameters["InitialFitSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            var simulationSide = Context.Parameters["SimulateSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            var hostFittedSide = _HostHandler.GetFittedSide();
            var fittingType = Context.Parameters["FittingType"]?.GetValueAs<FittingTypes>() ?? default(FittingTypes);

            // Starts from SimulateSide and applies ReturnExcluding with the host's fitted side,
            // then ReturnExcluding with UseSessionSide, then ReturnIncluding with InitialFitSide.
            // A None result stores nothing.
            var newEarSide = simulationSide
                .ReturnExcluding(hostFittedSide)
                .ReturnExcluding(useSessionSide)
                .ReturnIncluding(initialFitSide);
            if (newEarSide != EarSide.None)
            {
                Context.Parameters.Add("NewActiveProductSide", newEarSide);
            }
            // Tests the collection rather than newEarSide. A NewActiveProductSide already present
            // from an earlier call therefore still makes this return true, even when the side
            // computed now is None.
            return Context.Parameters.Has("NewActiveProductSide");
        }

        private bool ShouldInitializeFittingFromSession()
        {
            // Reads SimulateSide together with the NewActiveProductSide that
            // ShouldInitializeFittingFromDefaults stores. When that key is absent, None is passed
            // to ReturnExcluding.
            var usingSessionSide = Context.Parameters["SimulateSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            var newActiveProductSide = Context.Parameters["NewActiveProductSide"]?.GetValueAs<EarSide>() ?? EarSide.None;

            var leftOverSide = usingSessionSide.ReturnExcluding(newActiveProductSide);

            var shouldInitializeFittingFromSession = leftOverSide != EarSide.None;
            if (shouldInitializeFittingFromSession)
            {
                // PostFittingSuperState checks for this key and skips compression selection when
                // it is present.
                Context.Parameters.Add("InitializeFittingFromSessionSide", leftOverSide);
            }
            return shouldInitializeFittingFromSession;
        }

        private bool ShouldHandlePostFitting()
        {
            var fittingDataMismatchEarSide = Context.Parameters["FittingDataMismatchSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            // Post-fitting applies when a new product side was recorded or when
            // FittingDataMismatchSide holds a side other than None.
            return Context.Parameters.Has("NewActiveProductSide")
                || fittingDataMismatchEarSide != EarSide.None;

        }

        private bool HasFittingTypeChanged(EarSide hostFittedSide, FittingTypes targetFittingType)
        {
            var isFittingTypeChanged = false;
            if (hostFittedSide != EarSide.None)
            {
                // A fitted side containing Right uses the right session's fitting type, otherwise
                // the left session's. A None fitted side returns false without consulting the
                // host.
                var hostFittingType = hostFittedSide.ContainsSide(EarSide.Right)
                    ? _HostHandler.RightSessionInformation.FittingType : _HostHandler.LeftSessionInformation.FittingType;
                // A change means crossing into or out of CROS. Host CROS with target CROS gives
                // false, while host CROS with any other target gives true, and the same holds in
                // reverse.
                isFittingTypeChanged = (hostFittingType == FittingTypes.CROS && targetFittingType != FittingTypes.CROS)
                    || (hostFittingType != FittingTypes.CROS && targetFittingType == FittingTypes.CROS);
            }
            return isFittingTypeChanged;
        }

        private bool HasTxSideChanged(FittingTypes targetFittingType)
        {
            var hasTxSideChanged = false;
            // CrosTxSide is read only for a CROS target and compared with the side the CROS/BiCROS
            // handler calculates now. Any other target returns false.
            if (targetFittingType == FittingTypes.CROS)
            {
                var currentTxSide = Context.Parameters["CrosTxSide"].GetValueAs<EarSide>();
                var calculatedTxSide = _CrosBiCrosHandler.DetermineTxSide();
                hasTxSideChanged = calculatedTxSide != currentTxSide;
            }
            return hasTxSideChanged;
        }
    }
}
