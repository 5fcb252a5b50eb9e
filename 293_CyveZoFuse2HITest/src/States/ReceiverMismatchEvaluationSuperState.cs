/*
 * Evaluates the receivers attached to the left and right devices and routes to the matching state:
 * a side mismatch, a receiver the product does not support, or a changed receiver; otherwise it
 * returns to ReceiverReconnectSuperState. Initialize snapshots the device information for both
 * sides into _DeviceInfos, and every condition reads that snapshot, so Initialize must run before
 * the transitions are evaluated. Compatibility is checked per side against the product stored in
 * the context parameters under LeftProduct or RightProduct.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.HITest.States
{
    [Milestone(200)]
    public class ReceiverMismatchEvaluationSuperState : FuseState<IHITestContext>
    {
        private readonly IFittingAPIConnectionValidation _ConnectionValiadator;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// Snapshot keyed by ear side, filled in Initialize. An entry may hold null device
        /// information, and the checks below treat that as a side with no receiver.
        /// </summary>
        private Dictionary<EarSide, IDeviceInformation> _DeviceInfos;


        public ReceiverMismatchEvaluationSuperState(IHITestContext context, ICyveZoLogger logger, IFittingAPIConnectionValidation connectionValiadator, IFittingAPIConnectionHandler connectionHandler) 
            : base(context, logger)
        {
            _ConnectionValiadator = connectionValiadator;
            _ConnectionHandler = connectionHandler;
        }

        public async override Task Initialize()
        {
            await base.Initialize().ConfigureAwait(false);
            // Both sides are always added, so the indexer lookups by EarSide.Left or EarSide.Right
            // in the checks find a key once Initialize has run.
            _DeviceInfos = new Dictionary<EarSide, IDeviceInformation>
            {
                {EarSide.Left, _ConnectionHandler.GetDeviceInformation(EarSide.Left) },
                {EarSide.Right, _ConnectionHandler.GetDeviceInformation(EarSide.Right) }
            };
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = IsSideMismatch,
                    State = typeof(ReceiverSideMismatchState),
                    TrailLog = $"Receiver Side Mismatch State",
                },
                new Transition(2)
                {
                    Condition = () => !IsReceiverCompatible(),
                    State = typeof(NonCompatibleReceiverState),
                    TrailLog = $"Receiver Side Mismatch State",
                },
                new Transition(3)
                {
                    Condition = IsReceiverMismatch,
                    State = typeof(ReceiverMismatchState),
                    TrailLog = $"Receiver Mismatch State requested"
                },
                new Transition(4)
                {
                    Condition = Transition.Always,
                    State = typeof(ReceiverReconnectSuperState),
                    TrailLog = $"Transition to Receiver Evaluation SuperState",
                },
            };
        }

        protected override Task HandleStateActivation()
        {
            return base.PerformCurrentActiveTransition();
        }

        /// <summary>
        /// Compatible only when both sides pass. A side with no valid receiver attached counts as
        /// compatible, so two empty sides give true.
        /// </summary>
        private bool IsReceiverCompatible()
        {
            var isCompetable = true;
            isCompetable = IsReceiverCompetibleForSide(EarSide.Left);
            isCompetable &= IsReceiverCompetibleForSide(EarSide.Right);
            return isCompetable;
        }

        private bool IsReceiverCompetibleForSide(EarSide side)
        {
            var isCompetable = true;
            // The product for the side comes from the context parameters. When the lookup yields
            // null, product is null, and each branch below handles that through its
            // null-conditional checks.
            var product = (side == EarSide.Left) ? Context.Parameters["LeftProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>() : Context.Parameters["RightProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();

            // Sides without a valid receiver skip every check and stay compatible.
            if (_DeviceInfos[side]?.ReceiverData?.IsValidReceiverAttached() == true)
            {
                var currentReceiver = _DeviceInfos[side].ReceiverData?.CurrentReceiverData?.ReceiverType ?? ReceiverType.Undefined;

                // For an OTC product, the side passes only if one of the product's
                // DevicePowerLevels has a DeviceConfig equal to the device's CurrentConfiguration.
                // The receiver type is not consulted in this branch.
                if(product?.IsOTCDevice() == true)
                {
                    isCompetable = ((product as Fuse3.DomainSupport.Product).DevicePowerLevels.Any(dc => dc.DeviceConfig == _DeviceInfos[side].CurrentConfiguration));
                }
                else if(currentReceiver == ReceiverType.MaRIE)
                {
                    // A MaRIE receiver needs product support. A missing product counts as
                    // unsupported.
                    isCompetable = product?.IsMaRIEReceiverSupported == true;
                }
                else if(product?.IsCrosTxSupported == true && currentReceiver == ReceiverType.UniversalPower && _DeviceInfos[side].ReceiverData.CurrentReceiverData.PowerLevel == PowerLevel.Full)
                {
                    // A CROS-Tx capable product with a universal receiver at Max power is rejected. Any
                    // other combination passes.
                    isCompetable = false;
                }
            }
            return isCompetable;
        }

        private bool IsSideMismatch()
        {
            return IsChanged(receiver => receiver.IsSideChanged());
        }

        private bool IsReceiverMismatch()
        {
            return IsChanged(receiver => receiver.IsReceiverChanged());
        }

        /// <summary>
        /// True when any side has receiver data for which the predicate holds. For example, a left
        /// side unchanged and a right side changed gives true. Sides with null info or null
        /// ReceiverData are ignored.
        /// </summary>
        private bool IsChanged(System.Func<DetectableReceiverData, bool> expression)
        {
            return _DeviceInfos.Any(deviceInfo => deviceInfo.Value?.ReceiverData != null && expression(deviceInfo.Value.ReceiverData));
        }

        private bool IsCalibrationReqested()
        {
            return Context.Parameters.Has(Constants.CalibrationRequested);
        }
    }
}
