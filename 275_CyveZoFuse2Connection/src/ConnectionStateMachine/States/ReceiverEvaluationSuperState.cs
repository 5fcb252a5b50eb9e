/*
 * Checks the receivers of both hearing instruments and picks the next connection state. Initialize
 * caches left and right device information from the context parameters, and the checks read these
 * cached values and the side products. The transitions are numbered in the order missing,
 * incompatible, changed and otherwise device evaluation. IsReceiverMissing and IsReceiverChanged
 * both return false whenever an incompatible receiver is attached, so an incompatible receiver
 * always excludes those two targets. Activation performs the transition at once.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    [Milestone(20)]
    public class ReceiverEvaluationSuperState : FuseState<IConnectionContext>
    {
        private IDeviceInformation _LeftDeviceInformation;
        private IDeviceInformation _RightDeviceInformation;
        private IFittingAPIConnectionHandler _ConnectionHandler;

        public ReceiverEvaluationSuperState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler)
            : base(context, logger)
        {
            _ConnectionHandler = connectionHandler;
        }

        public override Task Initialize()
        {
            // The base task is obtained first and returned after the device information is cached,
            // so caching does not wait for it to complete.
            Task res = base.Initialize();
            // The values are read once here, and later changes to these parameters are not seen by
            // the checks. A null entry leaves the field null.
            _LeftDeviceInformation = Context.Parameters["LeftDeviceInformation"]?.GetValueAs<IDeviceInformation>();
            _RightDeviceInformation = Context.Parameters["RightDeviceInformation"]?.GetValueAs<IDeviceInformation>();
            return res;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            int evalOrder = 0;
                
            var result = new SortedSet<Transition>();
            result.Add(new Transition(evalOrder++) { Condition = IsReceiverMissing, State = typeof(MissingReceiverState) , TrailLog = "Missing Receiver" });
            result.Add(new Transition(evalOrder++) { Condition = IsNotCompatibleReceiverAttached, State = typeof(NonCompatibleReceiverState) , TrailLog = "Not Compatible Receiver" });
            result.Add(new Transition(evalOrder++) { Condition = IsReceiverChanged, State = typeof(ReceiverChangedState) , TrailLog = "Receiver(s) changed" });
            result.Add(new Transition(evalOrder++) { Condition = Transition.Always, State = typeof(DeviceEvaluationSuperState), TrailLog = "Evaluate Devices" });

            return result;
        }

        protected override Task HandleStateActivation()
        {
            // Activation only performs the selected transition.
            return base.PerformCurrentActiveTransition();
        }

        private bool IsNotCompatibleReceiverAttached()
        {
            // One incompatible side is enough to make the result true.
            return !HasCompatibleReceiver(EarSide.Left) || !HasCompatibleReceiver(EarSide.Right);
        }
        
        private bool HasCompatibleReceiver(EarSide side)
        {
            // Compatible by default. A side whose receiver data neither reports a valid receiver
            // nor an incompatible one passes.
            bool result = true;

            IDeviceInformation deviceInformation = side == EarSide.Left ? _LeftDeviceInformation : _RightDeviceInformation;
            string productKey = side == EarSide.Left ? "LeftProduct" : "RightProduct";
            IProduct product = Context.Parameters[productKey]?.GetValueAs<IProduct>();

            // Null device information or null receiver data take the else branch.
            if (deviceInformation?.ReceiverData?.IsValidReceiverAttached() == true)
            {
                // Missing current receiver data becomes Undefined, which matches none of the
                // branches below and leaves the result true.
                ReceiverType receiverType = deviceInformation.ReceiverData.CurrentReceiverData?.ReceiverType ?? ReceiverType.Undefined;
                // For OTC products, the receiver is compatible only if one of the product's power
                // levels has a DeviceConfig equal to the device's current configuration. This
                // branch requires the product to be a SimpleProduct.
                if (product != null && product.IsOTCDevice())
                {
                    result = ((SimpleProduct)product).DevicePowerLevels.Any(dc => dc.DeviceConfig == deviceInformation.CurrentConfiguration);
                }
                else if (receiverType == ReceiverType.MaRIE)
                {
                    // An unknown product accepts a MaRIE receiver.
                    result = product?.IsMaRIEReceiverSupported ?? true;
                }
                else if (receiverType == ReceiverType.MIE &&
                    deviceInformation.ReceiverData.CurrentReceiverData.PowerLevel == PowerLevel.Ultra)
                {
                    // When no product is known, an ear receiver at power level 3 is accepted.
                    result = !(product?.IsCrosTxSupported ?? false);
                }
            }
            else
            {
                // Without a valid receiver, the side fails only when its receiver data reports an
                // incompatible attached receiver. Null information counts as compatible.
                result = !(deviceInformation?.ReceiverData?.IsAttachedReceiverNotCompatible() ?? false);
            }

            return result;
        }

        private bool IsReceiverMissing()
        {
            bool res = false;
            // Incompatibility takes precedence, so this check returns false.
            if (IsNotCompatibleReceiverAttached())
            {
                return false;
            }

            // Only real, non-simulated devices on sides not already connected are checked. Null
            // receiver data counts as valid, not missing.
            if (_LeftDeviceInformation != null && !_LeftDeviceInformation.IsSimulated && !_ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Left))
            {
                res = !(_LeftDeviceInformation.ReceiverData?.IsValidReceiverAttached() ?? true);
            }

            if (_RightDeviceInformation != null && !_RightDeviceInformation.IsSimulated && !_ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Right))
            {
                // A missing receiver on either side makes the result true.
                res = res || !(_RightDeviceInformation.ReceiverData?.IsValidReceiverAttached() ?? true);
            }

            return res;
        }

        private bool IsReceiverChanged()
        {
            if (!IsNotCompatibleReceiverAttached())
            {
                // A reported change on either side is enough. Null information on a side counts as
                // unchanged.
                return (_LeftDeviceInformation?.ReceiverData?.IsReceiverChanged() == true) ||
                       (_RightDeviceInformation?.ReceiverData?.IsReceiverChanged() == true);
            }
            return false;
        }
    }
}
