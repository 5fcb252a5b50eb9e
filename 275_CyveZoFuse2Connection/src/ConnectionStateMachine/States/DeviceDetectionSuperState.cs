/*
 * Picks the next step of device detection through numbered transitions and performs the chosen one
 * as soon as the state is activated. The conditions read the connection handler for sides whose
 * detected major version is unsupported. They read the "LeftProduct" and "RightProduct" context
 * parameters for detectable-receiver support. The version check also writes the unsupported side
 * into the context parameters as a side effect.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    [Milestone(10)]
    public class DeviceDetectionSuperState : FuseState<IConnectionContext>
    {
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPISessionPropertiesHandler _SessionHandler;

        public DeviceDetectionSuperState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger)
        {
            _ConnectionHandler = connectionHandler;
            _SessionHandler = sessionHandler;
        }


        protected override SortedSet<Transition> BuildTransitions()
        {
            // Transitions get the numbers 0 to 3 in the order they are added.
            int evalOrder = 0;

            var result = new SortedSet<Transition>();
            result.Add(new Transition(evalOrder++) { Condition = Transition.Always, State=typeof(DeviceDetectionWirelessState), TrailLog = "Wireless detection requested" });
            result.Add(new Transition(evalOrder++) { Condition = () => { return !IsDetectedDeviceMajorVersionSupported(); }, State = typeof(DetectedDeviceMajorVersionNotSupportedState), TrailLog = "Verify JALLERIX support for major device version" });
            // This condition and the next are exact opposites, so exactly one of them holds
            // whenever both are evaluated.
            result.Add(new Transition(evalOrder++) { Condition = () => { return IsDetectableReceiverSupported(); }, State = typeof(ReceiverEvaluationSuperState) , TrailLog = "Evaluate Receivers if any" });
            result.Add(new Transition(evalOrder++) { Condition = () => { return !IsDetectableReceiverSupported(); }, State = typeof(DeviceEvaluationSuperState), TrailLog = "Evaluate Receivers if any" });

            return result;
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            // Activation moves straight on to the selected transition without waiting for an
            // external action.
            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private bool IsCommunicationDeviceMissing()
        {
            return Context.Parameters.Has("CommunicationDeviceNotAvailable");
        }

        private bool IsCommunicationDeviceWireless()
        {
            return _ConnectionHandler.IsCommunicationDeviceWireless;
        }

        private bool ShouldVerifyCommunicationDevice()
        {
            return !_ConnectionHandler.IsConnected;
        }

        private bool IsDetectionFailed()
        {
            return Context.Parameters.Has("DetectionFailedSide");
        }

        private bool IsDetectedDeviceMajorVersionSupported()
        {
            // EarSide.None means no side was reported as unsupported.
            EarSide sideNotSupported = _ConnectionHandler.GetDetectedDeviceMajorVersionNotSupportedSide();

            bool res = sideNotSupported == EarSide.None;

            if (!res)
            {
                // The unsupported side is stored under
                // "DetectedDeviceMajorVersionNotSupportedSide" each time this check fails.
                Context.Parameters.Add("DetectedDeviceMajorVersionNotSupportedSide", sideNotSupported);
            }

            return res;
        }

        private bool IsDetectableReceiverSupported()
        {
            // Either side is enough. For example, no left product with a right product that
            // supports detectable receivers gives true.
            return HasDetectableReceiver("LeftProduct") || HasDetectableReceiver("RightProduct");
        }

        private bool HasDetectableReceiver(string productParameter)
        {
            // A null parameter collection, a null entry or a null product all give false.
            IProduct product = Context.Parameters?[productParameter]?.GetValueAs<IProduct>();
            if (product == null)
            {
                return false;
            }

            return product.IsDetectableReceiverSupported;
        }
    }
}
