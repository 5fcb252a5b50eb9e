/*
 * Picks where to go next after a receiver event by comparing each ear's receiver data with the
 * selected product. Initialize must run first, because it fetches device information for both ears
 * once from the connection handler. Every transition condition then reads that stored data
 * together with flags from the context's parameters. On activation the state hands control to the
 * base transition logic. Its four conditions cover a side change, an incompatible receiver, a
 * changed receiver and a calibration request, each with its own target state.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FittingApiConnection = CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.States
{
    /// <summary>
    /// This state is used to evaluate the connection and verify the receiver connection.
    /// </summary>
    [Milestone(200)]
    public class ReceiverMismatchEvaluationSuperState : FuseState<IReceiverConnectionLostContext>
    {
        #region Private Fields

        /// <summary>
        /// Used only in Initialize to fetch the per-ear device information.
        /// </summary>
        private readonly FittingApiConnection.IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// Stays null until Initialize runs, so evaluating any condition before then throws. The
        /// stored objects are not fetched again later.
        /// </summary>
        private Dictionary<EarSide, IDeviceInformation> _DeviceInfos;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverMismatchEvaluationSuperState"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The logger.</param>
        public ReceiverMismatchEvaluationSuperState(
            IReceiverConnectionLostContext context,
            ICyveZoLogger logger,
            FittingApiConnection.IFittingAPIConnectionValidation connectionValiadator,
            FittingApiConnection.IFittingAPIConnectionHandler connectionHandler) : base(context, logger)
        {
            _ConnectionHandler = connectionHandler;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize().ConfigureAwait(false);

            // Both keys are always added, so the _DeviceInfos[side] lookups below never throw. A
            // value can still be null, which is why the checks use ?. on it.
            _DeviceInfos = new Dictionary<EarSide, IDeviceInformation>
            {
                { EarSide.Left, _ConnectionHandler.GetDeviceInformation(EarSide.Left) },
                { EarSide.Right, _ConnectionHandler.GetDeviceInformation(EarSide.Right) }
            };
        }
        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Builds the transitions.
        /// </summary>
        /// <returns></returns>
        protected override SortedSet<Transition> BuildTransitions()
        {
            // The post-increment gives the four transitions the ids 0, 1, 2 and 3, in the order
            // listed.
            var milestoneId = 0;

            return
                new SortedSet<Transition>()
                    {
                        new Transition(milestoneId++)
                        {
                            // This is true when either ear reports a side change in its receiver
                            // data.
                            Condition = IsSideMismatch,
                            State = typeof(TroubleshootRequestedState),
                            TrailLog = "Receiver Side Mismatch State",
                        },
                        new Transition(milestoneId++)
                        {
                            Condition = () => IsReceiverNotCompatible(),
                            State = typeof(NonCompatibleReceiverState),
                            TrailLog = "Receiver Not Compatible State",
                        },
                        new Transition(milestoneId++)
                        {
                            Condition = IsReceiverMismatch,
                            State = typeof(ReceiverMismatchState),
                            TrailLog = "Receiver Mismatch State requested",
                        },
                        new Transition(milestoneId++)
                        {
                            Condition = IsCalibrationReqested,
                            State = typeof(ReceiverChangedCalibrationState),
                            TrailLog = "Receiver Changed Calibration Required",
                        }
                    };
        }
        /// <summary>
        /// Handles the state activation.
        /// </summary>
        /// <returns></returns>
        protected override Task HandleStateActivation()
        {
            // The base class chooses and runs the transition whose condition holds.
            return PerformCurrentActiveTransition();
        }

        #endregion Protected Methods

        #region Private Methods
        private bool IsReceiverNotCompatible()
        {
            // The || chain short-circuits. A set NotCompatibleReceiver flag decides at once, and
            // otherwise the three receiver-versus-product checks run, each testing Left before
            // Right.
            bool isIncomaptible = Context.Parameters.Has(ReceiverConnectionLost.Common.ReceiverConnectionLostParameter.NotCompatibleReceiver)
                                        || IsUPReceiverCrosTxIncompatible()
                                        || IsMarieReceiverPPIncompatible()
                                        || IsReceiverIncompatibleForOTC();

            return isIncomaptible;
        }
        private bool IsUPReceiverCrosTxIncompatible()
        {
            return IsUPReceiverCrosTxIncompatible(EarSide.Left) || IsUPReceiverCrosTxIncompatible(EarSide.Right);
        }

        private bool IsUPReceiverCrosTxIncompatible(EarSide side)
        {
            bool isIncompatible = false;
            // The product is read from a side-specific parameter. A null entry leaves the product
            // null, and the result then stays false.
            var parameterName = (side == EarSide.Left) ? "LeftProduct" : "RightProduct";
            var product = Context.Parameters[parameterName]?.GetValueAs<IProduct>();

            // Comparing with == true turns a null anywhere in the chain into false. Only a side
            // with a valid receiver attached is evaluated.
            if (_DeviceInfos[side]?.ReceiverData?.IsValidReceiverAttached() == true)
            {
                var receiverData = _DeviceInfos[side].ReceiverData;
                var receiverType = receiverData?.CurrentReceiverData?.ReceiverType ?? ReceiverType.Undefined;
                // Only a UniversalPower receiver at Full power level qualifies. A missing
                // CurrentReceiverData gives Undefined, which falls through.
                if (receiverType == ReceiverType.UniversalPower && receiverData.CurrentReceiverData.PowerLevel == CyveZo.XPlatform.HardwareExtensions.PowerLevel.Full)
                {
                    // For example, a full-power UniversalPower receiver with a product whose
                    // IsCrosTxSupported is true gives incompatible. A null product gives false.
                    isIncompatible = product?.IsCrosTxSupported == true;
                }
            }

            return isIncompatible;
        }

        private bool IsMarieReceiverPPIncompatible()
        {
            return IsMarieReceiverPPIncompatibleSide(EarSide.Left) || IsMarieReceiverPPIncompatibleSide(EarSide.Right);
        }

        private bool IsMarieReceiverPPIncompatibleSide(EarSide side)
        {
            bool isIncompatible = false;
            var parameterName = (side == EarSide.Left) ? "LeftProduct" : "RightProduct";
            var product = Context.Parameters[parameterName]?.GetValueAs<IProduct>();

            if (_DeviceInfos[side]?.ReceiverData?.IsValidReceiverAttached() == true)
            {
                var receiverData = _DeviceInfos[side].ReceiverData;
                var receiverType = receiverData?.CurrentReceiverData?.ReceiverType ?? ReceiverType.Undefined;
                if (receiverType == ReceiverType.MaRIE)
                {
                    // Comparing with == false means a null product counts as compatible. Only a
                    // product that explicitly lacks MaRIE support makes a MaRIE receiver
                    // incompatible.
                    isIncompatible = product?.IsMaRIEReceiverSupported == false;
                }
            }

            return isIncompatible;
        }

        private bool IsReceiverIncompatibleForOTC()
        {
            return IsReceiverIncompatibleForOTCSide(EarSide.Left) || IsReceiverIncompatibleForOTCSide(EarSide.Right);
        }

        private bool IsReceiverIncompatibleForOTCSide(EarSide side)
        {
            bool isIncompatible = false;
            var parameterName = (side == EarSide.Left) ? "LeftProduct" : "RightProduct";
            var product = Context.Parameters[parameterName]?.GetValueAs<Product>();

            // Only an OTC product with a valid receiver attached is checked.
            if (_DeviceInfos[side]?.ReceiverData?.IsValidReceiverAttached() == true && (product?.IsOTCDevice()) == true)
            {
                // The side is incompatible when no power-level entry has a DeviceConfig equal to
                // its current configuration. An empty DevicePowerLevels list therefore always
                // gives incompatible, because Any returns false and the negation makes it true.
                isIncompatible = !product.DevicePowerLevels.Any(dc => dc.DeviceConfig == _DeviceInfos[side].CurrentConfiguration);
            }

            return isIncompatible;
        }

        private bool IsSideMismatch()
        {
            return IsChanged(receiver => receiver.IsSideChanged());
        }

        private bool IsReceiverMismatch()
        {
            return IsChanged(receiver => receiver.IsReceiverChanged());
        }

        private bool IsChanged(Func<DetectableReceiverData, bool> expression)
        {
            // An ear with null device information or null receiver data is skipped. A match on
            // either ear is enough.
            return _DeviceInfos.Any(deviceInfo => deviceInfo.Value?.ReceiverData != null && expression(deviceInfo.Value.ReceiverData));
        }

        private bool IsCalibrationReqested()
        {
            // Only the presence of the key counts.
            return Context.Parameters.Has(ReceiverConnectionLost.Common.ReceiverConnectionLostParameter.CalibrationRequested);
        }

        #endregion
    }
}
