/*
 * Drives the reconfiguration stage. Reconfigure selection and compression selection are each
 * entered only when the validator names a side, then reconfiguration always runs. A failure branch
 * follows, and the stage ends in PhysicalPropertiesSuperState. The selection checks store the side
 * they found in Context.Parameters, and the failure check only looks for a flag parameter. On
 * activation the base handling runs before the current transition is performed.
 */
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    [Milestone(30)]
    public class ReconfigurationSuperState : FuseState<IExpressFitContext>
    {
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

        public ReconfigurationSuperState(IExpressFitContext context, ICyveZoLogger logger,
                                         IFittingAPIConnectionValidation connectionValidator, IFittingAPISessionPropertiesHandler sessionProperties) : base(context, logger)
        {
            _ConnectionValidator = connectionValidator;
            _SessionProperties = sessionProperties;
        }

        /// <summary>
        /// The transitions are numbered one to five so that selection and compression come before
        /// reconfiguration, and the failure check comes after it.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            var sortedSet = new SortedSet<Transition>();

            // Reconfigure Selection
            sortedSet.Add(new Transition(1)
            {
                Condition = CanReconfigure,
                State = typeof(ReconfigureSelectionState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Reconfiguration supported"
            });

            // Multiple Compression Modes Available
            sortedSet.Add(new Transition(2)
            {
                Condition = IsMultipleCompressionModesAvailable,
                State = typeof(CompressionSelectionState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Select compression"
            });

            // Reconfiguration
            sortedSet.Add(new Transition(3)
            {
                Condition = Transition.Always,
                State = typeof(ReconfigureState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Reconfiguration Performed"
            });

            // Reconfiguration Failed
            sortedSet.Add(new Transition(4)
            {
                Condition = IsReconfigurationFailed,
                State = typeof(ReconfigurationFailedState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Reconfiguration failed"
            });

            // PhysicalProperties
            sortedSet.Add(new Transition(5)
            {
                Condition = Transition.Always,
                State = typeof(PhysicalPropertiesSuperState),
                TrailLog = "Proceed to Physical Properties"
            });

            return sortedSet;
        }

        /// <summary>
        /// The base activation is awaited before the current transition is performed.
        /// </summary>
        protected async override Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the side the validator recommends for reconfiguration. Session support for a
        /// detectable receiver overrides it to EarSide.None, so the selection is skipped. A
        /// remaining side is stored under ReconfigureSelectionSide.
        /// </summary>
        private bool CanReconfigure()
        {
            var reconfigureSelectionSide = _ConnectionValidator.ReconfigurationRecommendedExpressFit();
            if (_SessionProperties.IsDetectableReceiverSupported)
            {
                reconfigureSelectionSide = EarSide.None;
            }

            if (reconfigureSelectionSide != EarSide.None)
            {
                Context.Parameters.Add("ReconfigureSelectionSide", reconfigureSelectionSide);
            }

            return reconfigureSelectionSide != EarSide.None;
        }

        /// <summary>
        /// Either product may be missing. Its calibration is then passed as null, and the validator
        /// decides the side from whatever calibration is present.
        /// </summary>
        private bool IsMultipleCompressionModesAvailable()
        {
            bool hasMultipleCompressionModes = false;
            var leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<CyveZo.Fuse3.DomainSupport.Interfaces.IProduct>();
            var rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<CyveZo.Fuse3.DomainSupport.Interfaces.IProduct>();
            var compressionSelectionSide = _ConnectionValidator.GetCompressionSelectionAvailableSide(leftProduct?.CurrentDeviceCalibration, rightProduct?.CurrentDeviceCalibration);

            hasMultipleCompressionModes = compressionSelectionSide!= EarSide.None;

            // The side is stored under CompressionSelectionSide only when some side offers more
            // than one compression mode.
            if (hasMultipleCompressionModes)
            {
                Context.Parameters.Add("CompressionSelectionSide", compressionSelectionSide);
            }

            return hasMultipleCompressionModes;
        }

        /// <summary>
        /// Only the presence of the ReconfigurationFailed parameter is checked; its value is never
        /// read.
        /// </summary>
        private bool IsReconfigurationFailed()
        {
            return Context.Parameters.Has("ReconfigurationFailed");
        }
    }
}
