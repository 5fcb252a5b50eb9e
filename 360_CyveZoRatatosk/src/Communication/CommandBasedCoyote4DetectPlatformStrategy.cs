/*
 * Detects whether a Bluetooth device's connected node is a Coyote4 ARM platform. Only the Smart
 * protocol queries the node. Any other protocol, no connected node, or a node of another platform
 * returns a result built from true instead of a platform.
 */
using System;
using CyveZo.Ratatosk.Coyote4Strategies;
using CyveZo.Ratatosk.Communication.WebLink;

namespace CyveZo.Ratatosk.Communication
{
    [ImplementsDetectPlatformStrategy(typeof(BluetoothCommunicationDevice), 999)]
    public class CommandBasedCoyote4DetectPlatformStrategy : DetectPlatformStrategy
    {
        private readonly BluetoothCommunicationDevice device;

        public CommandBasedCoyote4DetectPlatformStrategy(CommunicationDevice device)
        {
            // This is a direct cast, so a device that is not a BluetoothCommunicationDevice throws
            // InvalidCastException at construction.
            this.device = (BluetoothCommunicationDevice) device;
        }

        public override DetectPlatformResult DetectPlatform(Side side)
        {
            if (device.CurrentProtocol == Protocols.Smart)
            {
                return BleDetectPlatform(side);
            }

            return new DetectPlatformResult(true);
        }

        private DetectPlatformResult BleDetectPlatform(Side side)
        {
            var bleDevice = device as IBluetoothLowEnergyDevice;
            if (bleDevice == null)
            {
                throw new InvalidOperationException("Not a BLE device");
            }

            var fittingNode = bleDevice.GetConnectedNode(side);
            // The null check comes first, so the platform test never reads a missing node.
            if (fittingNode == null || fittingNode.Platform is Coyote4ArmPlatform == false)
            {
                return new DetectPlatformResult(true);
            }

            return new DetectPlatformResult(fittingNode.Platform);
        }
    }
}
