/*
 * Maps the C7 Yram space over BLE onto BleC716BitStrategy, passing the device, the platform and a
 * fixed memory type to that base.
 */
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Platforms.BLE.C7Strategies
{
	[ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.Ble, SpaceName = "Yram")]
	public sealed class BleC7YRamStrategy : BleC716BitStrategy
	{
		private const int YRamMemoryType = 196608;

		public BleC7YRamStrategy( BluetoothCommunicationDevice device, Platform platform) : base(device, platform, YRamMemoryType)
		{
		}

	}
}
