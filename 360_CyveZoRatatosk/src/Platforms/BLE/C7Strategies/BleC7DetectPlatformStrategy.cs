/*
 * Detects a C7 platform for WebLink and Bluetooth devices by asking the BLE device for the node
 * connected on a side. Construction fails for null or non-BLE devices. The current protocol
 * decides the path, and only Smart reads the node.
 */
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.WebLink;

namespace CyveZo.Ratatosk.Platforms.BLE.C7Strategies
{
    [ImplementsDetectPlatformStrategy(typeof(WebLink), 999)]
    [ImplementsDetectPlatformStrategy(typeof(BluetoothCommunicationDevice), 999)]
    public class BleC7DetectPlatformStrategy : DetectPlatformStrategy
    {
        private readonly CommunicationDevice _device;

        public BleC7DetectPlatformStrategy(CommunicationDevice device)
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
                    // Proximity raises an exception instead of producing a result.
                    throw new System.InvalidOperationException("Proximity is not supported on C7");
                case Protocols.Smart:
                    return BleDetectPlatform(side);
                default:
                    // For any protocol besides Proximity and Smart, the result is built from true
                    // without asking the device.
                    return new DetectPlatformResult(true);
            }
        }

        private DetectPlatformResult BleDetectPlatform(Side side)
        {
            var device = _device as IBluetoothLowEnergyDevice;
            var fittingNode = device?.GetConnectedNode(side);
            // A missing node and a node of another platform both make this true, so the node's
            // Platform is returned only for a C7 node.
            if (fittingNode?.Platform is C7Platform == false)
            {
                return new DetectPlatformResult(true);
            }

            return new DetectPlatformResult(fittingNode.Platform);
        }
    }
}
