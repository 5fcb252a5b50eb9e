/*
 * Exposes the C7 Yram24 space over BLE as a thin subclass of the 24-bit strategy, passing the
 * device, the platform and the fixed value 0x30000 to its base.
 */
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Platforms.BLE.C7Strategies
{
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.DirectBle, SpaceName = "Yram24")]
    public sealed class BleC7Yram24Strategy : BleC724BitStrategy
	{
		public BleC7Yram24Strategy(BluetoothCommunicationDevice device, Platform platform)
			: base(device, platform, 0x30000)
		{
		}
	}
}
