/*
 * Chooses the follow-up steps of a simulated fitting: physical and gain adjustment properties,
 * compression mode, satisfy verification and program mismatch handling. Conditions read products
 * and sides from Context.Parameters and from the session, satisfy and connection-validation
 * handlers. They record the side each chosen step should act on as a new parameter, such as
 * CompressionSelectionSide. Compression selection depends on InitializeFittingFromSessionSide,
 * which FittingSuperState writes. Activation runs the base activation and then performs the
 * current active transition; only the satisfy condition is asynchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Simulation.States
{
    [Milestone(30)]
    public class PostFittingSuperState : FuseState<ISimulationContext>
    {
        /// <summary>
        /// Decides from the two device calibrations which side, if any, offers a choice of
        /// compression mode.
        /// </summary>
        private IFittingAPIConnectionValidation _ConnectionValidator;
        private IFittingAPISatisfyHandler _SatisfyHandler;
        /// <summary>
        /// Supplies the patient, the monaural-to-binaural flag and the program mismatch state.
        /// </summary>
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        public PostFittingSuperState(ISimulationContext context, ICyveZoLogger logger,
            IFittingAPIConnectionValidation connectionValidator,
            IFittingAPISatisfyHandler satisfyHandler, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger)
        {
            _ConnectionValidator = connectionValidator;
            _SatisfyHandler = satisfyHandler;
            _SessionHandler = sessionHandler;
        }
        protected override SortedSet<Transition> BuildTransitions()
        {
            // Post-increment numbers the six transitions 0 to 5 in the order they are written.
            var transitioningStatePriority = 0;
            var transitions = new SortedSet<Transition>
            {
                new Transition(transitioningStatePriority++)
                {
                    // Only the first two transitions set ShouldReEvaluationCondition to false. The
                    // satisfy check is supplied as AsyncCondition rather than Condition.
                    Condition = IsPhysicalPropertiesSelectionRequired,
                    State = typeof(PhysicalPropertiesState),
                    ShouldReEvaluationCondition = false,
                    TrailLog = "Select Physical Properties"
                },
                new Transition(transitioningStatePriority++)
                {
                    Condition = IsGainAdjustmentPropertiesSelectionRequired,
                    State = typeof(GainAdjustmentPropertiesState),
                    ShouldReEvaluationCondition = false,
                    TrailLog = "Select Gain Adjustment Properties"
                },
                new Transition(transitioningStatePriority++)
                {
                    Condition = IsMultipleCompressionModesAvailable,
                    State = typeof(CompressionSelectionState),
                    TrailLog = "Select compression mode"
                },
                new Transition(transitioningStatePriority++)
                {
                    AsyncCondition = ShouldVerifySatisfy,
                    State = typeof(SatisfyVerificationState),
                    TrailLog = "Verify satisfy"
                },
                new Transition(transitioningStatePriority++)
                {
                    Condition = AreProgramsMismatched,
                    State = typeof(ProgramsMismatchState),
                    TrailLog = "Some programs are mismatched"
                },
                new Transition(transitioningStatePriority++)
                {
                    Condition = Transition.Always,
                    State = typeof(SimulationCompletedState),
                    TrailLog = "Simulation Completed"
                }
            };

            return transitions;
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        /// <summary>
        /// Always returns true and records SimulateSide, or None when that parameter is missing, as
        /// PhysicalPropertiesSide.
        /// </summary>
        private bool IsPhysicalPropertiesSelectionRequired()
        {
            var simulationSide = Context.Parameters["SimulateSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            Context.Parameters.Add("PhysicalPropertiesSide", simulationSide);
            return true;
        }

        private bool IsGainAdjustmentPropertiesSelectionRequired()
        {
            var isGainAdjustmentRequired = false;

            var leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>();
            var rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<IProduct>();

            // A null product or a null MaxGainList counts as having no gain list. For example, a
            // missing left product and a right list of two entries gives true.
            isGainAdjustmentRequired = (leftProduct?.MaxGainList != null && leftProduct.MaxGainList.Count > 0) || (rightProduct?.MaxGainList != null && rightProduct.MaxGainList.Count > 0);
            if (isGainAdjustmentRequired)
            {
                var simulationSide = Context.Parameters["SimulateSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
                Context.Parameters.Add("GainAdjustmentPropertiesSide", simulationSide);
            }
            return isGainAdjustmentRequired;
        }

        private bool IsMultipleCompressionModesAvailable()
        {
            var isMultipleCompressionModeAvailable = false;
            // When a side was initialized from the session, the compression check is skipped
            // entirely and the method returns false.
            if (!Context.Parameters.Has("InitializeFittingFromSessionSide"))
            {
                // A missing product yields a null calibration, which is passed to the validator as
                // it is.
                var leftDeviceCalibration = Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>()?.CurrentDeviceCalibration;
                var rightDeviceCalibration = Context.Parameters["RightProduct"]?.GetValueAs<IProduct>()?.CurrentDeviceCalibration; ;
                var earSide = _ConnectionValidator.GetCompressionSelectionAvailableSide(leftDeviceCalibration, rightDeviceCalibration);
                isMultipleCompressionModeAvailable = earSide != EarSide.None;
                // Besides an available side, selection needs an adult patient and a session that
                // is not monaural-to-binaural. The side is stored only when all three hold.
                isMultipleCompressionModeAvailable = isMultipleCompressionModeAvailable
                    && IsPatientAdult() && !_SessionHandler.IsMonauralToBinaural;
                if (isMultipleCompressionModeAvailable)
                {
                    Context.Parameters.Add("CompressionSelectionSide", earSide);
                }
            }
            return isMultipleCompressionModeAvailable;
        }

        private bool IsPatientAdult()
        {
            var isAdult = false;
            // A missing session handler or a missing patient counts as not adult.
            var patient = _SessionHandler?.Patient;
            if (patient != null)
            {
                var age = 0;
                var month = (short)0;
                // The age and month outputs are discarded, and a null result from the age query is
                // treated as adult.
                isAdult = patient.GetPatientAgeInYearsAndMonths(out age, out month).GetValueOrDefault(true);
            }

            return isAdult;
        }

        private async Task<bool> ShouldVerifySatisfy()
        {
            var satisfyEnabledSide = _SatisfyHandler.GetSatisfyEnabledSide();
            var shouldVerifySatisfy = false;
            // Without a satisfy-enabled side, the completion check is skipped and the result is
            // false.
            if (satisfyEnabledSide != EarSide.None)
            {
                // The completion check is awaited first, so IsMonauralToBinauralSatisfy is queried
                // only after that check has finished.
                await _SatisfyHandler.SatisfyCompletionCheck(satisfyEnabledSide);
                shouldVerifySatisfy = _SatisfyHandler.IsMonauralToBinauralSatisfy();
            }
            if (shouldVerifySatisfy)
            {
                // SatisfyEnabledSide is recorded only when verification is needed.
                Context.Parameters.Add("SatisfyEnabledSide", satisfyEnabledSide);
            }
            return shouldVerifySatisfy;
        }

        private bool AreProgramsMismatched()
        {
            // A null mismatch state counts as no mismatch.
            return _SessionHandler.ProgramMismatchState?.ShowMessage ?? false;
        }
    }
}
