/*
 * Boots a Coyote4 ARM device over BLE and reports the mode of the node connected on a side. It is
 * registered for Bluetooth devices on that platform under the Smart protocol. Boot only checks the
 * boot type and sends one fixed command, while mode detection maps the node's mode onto a
 * DetectedMode.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Coyote4Strategies;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.CommonStrategies
{
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote4ArmPlatform), Protocols.Smart)]
    public partial class BleCoyote4BootStrategy : BootStrategy
	{
		private static readonly byte[] BootCommand = { 0x38, 0x00, 0x00, 0x00 };
		private readonly IBluetoothLowEnergyDevice bleDevice;
	    private readonly BootType[] _bootTypesSupported;

	    public override System.Collections.Generic.IReadOnlyCollection<BootType> SupportedBootTypes => _bootTypesSupported;

		public BleCoyote4BootStrategy(CommunicationDevice device) : this(device, null, false)
	    {
		}
		
		public BleCoyote4BootStrategy(CommunicationDevice device, Platform platform) : this(device, platform, true)
	    {
        }
		
		public override void Boot(Side side, BootType bootType)
		{
            // Any boot type outside the supported collection is rejected before anything is sent,
            // so no command reaches the device.
            if (!_bootTypesSupported.Contains(bootType))
		    {
                throw new ArgumentException($"BootType '{bootType}' not supported over BLE");
            }

            // The command goes to one side only, without waiting for a GATT response, so Boot
            // returns as soon as the write is issued.
            bleDevice.MonauralGattSendWithoutResponse(side, BleFitCharacteristics.EventName, BootCommand);
        }

        public override DetectedMode DetectDeviceMode(Side side)
        {
            var fittingNode = bleDevice.GetConnectedNode(side);
            // When no node is connected on that side, the result is Unknown rather than an
            // exception.
            if (fittingNode == null) return DetectedMode.Unknown;
            
            switch (fittingNode.Mode)
            {
                case FittingNetworkNodeMode.CoyoteApp:
                    return DetectedMode.Normal;
                case FittingNetworkNodeMode.CoyoteMpapp:
                    return DetectedMode.Inotana;
                case FittingNetworkNodeMode.CoyoteDfu:
                    return DetectedMode.Bootloader;
                // Any other node mode maps to Unknown.
                default:
                    return DetectedMode.Unknown;
            }
        }
    }
}
