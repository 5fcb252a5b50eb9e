/*
 * Detects a Coyote4 ARM platform through a WebLink by asking the BLE device for the node connected
 * on a side. Any other outcome returns a result built from true, and no protocol check is made.
 */
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.WebLink;

namespace CyveZo.Ratatosk.Coyote4Strategies
{
    [ImplementsDetectPlatformStrategy(typeof(WebLink), 999)]
    public class RemoteCoyote4DetectPlatformStrategy : DetectPlatformStrategy
    {
        private readonly CommunicationDevice _device;

        public RemoteCoyote4DetectPlatformStrategy(CommunicationDevice device)
        {
            _device = device ?? throw new System.ArgumentNullException(nameof(device));
            // Non-BLE devices are rejected here, so the as-cast in BleDetectPlatform never yields
            // null.
            if (!(device is IBluetoothLowEnergyDevice))
            {
                throw new System.InvalidOperationException($"Not a BLE device");
            }
        }

        public override DetectPlatformResult DetectPlatform(Side side)
        {
            return BleDetectPlatform(side);
        }

        private DetectPlatformResult BleDetectPlatform(Side side)
        {
            var device = _device as IBluetoothLowEnergyDevice;
            var fittingNode = device?.GetConnectedNode(side);
            // With no node, the null-conditional gives null, the is-test is false and the
            // comparison is true, so the method returns early; the Platform read below runs only
            // for a Coyote4 ARM node.
            if (fittingNode?.Platform is Coyote4ArmPlatform == false)
            {
                return new DetectPlatformResult(true);
            }

            return new DetectPlatformResult(fittingNode.Platform);
        }
    }
}
