/*
 * Detects a Coyote5 platform for WebLink and Bluetooth devices by inspecting the node connected on
 * a side over BLE. The constructor requires a BLE-capable device. Detection branches on the
 * device's current protocol, and only Smart queries the node.
 */
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.WebLink;

namespace CyveZo.Ratatosk.Coyote5Strategies
{
    [ImplementsDetectPlatformStrategy(typeof(WebLink), 999)]
    [ImplementsDetectPlatformStrategy(typeof(BluetoothCommunicationDevice), 999)]
    public class BleCoyote5DetectPlatformStrategy : DetectPlatformStrategy
    {
        private readonly CommunicationDevice _device;

        public BleCoyote5DetectPlatformStrategy(CommunicationDevice device)
        {
            _device = device ?? throw new System.ArgumentNullException(nameof(device));
            if (!(device is IBluetoothLowEnergyDevice))
            {
                throw new System.InvalidOperationException($"Not a BLE device");
            }
        }

        public override DetectPlatformResult DetectPlatform(Side side)
        {
            switch (_device.CurrentProtocol)
            {
                case Protocols.Proximity:
                    // Proximity is rejected with an exception rather than reported as no match.
                    throw new System.InvalidOperationException("Proximity is not supported on C5");
                case Protocols.Smart:
                    return BleDetectPlatform(side);
                default:
                    // Any protocol other than Proximity and Smart returns a result built from true
                    // without touching the device.
                    return new DetectPlatformResult(true);
            }
        }

        private DetectPlatformResult BleDetectPlatform(Side side)
        {
            var device = _device as IBluetoothLowEnergyDevice;
            var fittingNode = device?.GetConnectedNode(side);
            // A missing node makes the whole test true, so this early return covers both no node
            // and a node of another platform.
            if (fittingNode?.Platform is Coyote5Platform == false)
            {
                return new DetectPlatformResult(true);
            }

            return new DetectPlatformResult(fittingNode.Platform);
        }
    }
}
