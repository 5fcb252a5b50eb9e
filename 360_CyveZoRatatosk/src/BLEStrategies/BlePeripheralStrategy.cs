using System;
using System.Security.Permissions;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.BLEStrategies
{
	/// <summary>
	/// Peripheral register space is accessed as 16-bit words through direct access using the
	/// Peripheral marker.
	/// </summary>
	[ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote5Platform), Protocols.Ble, SpaceName = "Peripheral")]
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote6Platform), Protocols.Ble, SpaceName = "Peripheral")]
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.Ble, SpaceName = "Peripheral")]
    public class BlePeripheralStrategy : BleLolaRegisterSpace16Strategy
	{
		/// <summary>
		/// This fixed marker is handed to the public base constructor, which rejects platforms
		/// other than Coyote 5, Coyote 6 and C7.
		/// </summary>
		private const SpaceMarker SpaceMarker = Ratatosk.SpaceMarker.Peripheral;

		/// <summary>
		/// Creates a new BlePeripheralStrategy with the specified communication device and
		/// LittleTalk platform.
		/// </summary>
		/// <param name="device">The communication device to use for communication.</param>
		/// <param name="platform">The LittleTalk platform used when communicating.</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="device"/> is <c>null</c>.
		/// </exception>
		public BlePeripheralStrategy(BluetoothCommunicationDevice device, Platform platform)
			: base(device, platform, SpaceMarker)
		{
		}
    }
}
