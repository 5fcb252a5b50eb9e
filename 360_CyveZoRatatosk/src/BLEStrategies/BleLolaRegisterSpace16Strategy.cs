using System;
using System.Security.Permissions;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.BLEStrategies
{
    /// <summary>
    /// This is a strategy for BLE devices which allows DirectAccess to
    /// Lola Register Space (16 bit word addressing).
    /// <seealso cref="BleDirectAccessHelpers"/>
    /// </summary>
	public abstract class BleLolaRegisterSpace16Strategy : RegisterSpace16Strategy
    {
		/// <summary>
		/// Each register is one 16-bit word, read and written as exactly 2 bytes through the
		/// device's space-marker direct access.
		/// </summary>
		private readonly BluetoothCommunicationDevice device;
		private readonly SpaceMarker spaceMarker;

		/// <summary>
		/// Creates a new BleLolaRegisterSpace16Strategy with the specified communication
		/// device and LittleTalk platform.
		/// </summary>
		/// <param name="device">The communication device to use for communication.</param>
		/// <param name="platform">The LittleTalk platform used when communicating.</param>
		/// <param name="spaceMarker">The Space Marker for the Register Space</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="device"/> is <c>null</c>.
		/// </exception>
		protected BleLolaRegisterSpace16Strategy(BluetoothCommunicationDevice device, Platform platform, SpaceMarker spaceMarker)
		{
			if (device == null)
				throw new ArgumentNullException("device");
			this.device = device;
			// Check that the device is actually capable of Ble
			if (this.device == null)
				throw new ArgumentException("Given device is illegal", "device");

			// Only Coyote 5, Coyote 6 and C7 platforms are accepted. The internal constructor
			// below skips this platform check.
			if (!(platform is Coyote5Platform || platform is Coyote6Platform || platform is C7Platform))
				throw new ArgumentException("Given platform is illegal", "platform");
			this.spaceMarker = spaceMarker;
		}

		protected internal BleLolaRegisterSpace16Strategy(BluetoothCommunicationDevice device, SpaceMarker spaceMarker)
		{
			if (device == null)
				throw new ArgumentNullException("device");
			this.device = device;
			// Check that the device is actually capable of Ble
			if (this.device == null)
				throw new ArgumentException("Given device is illegal", "device");
			this.spaceMarker = spaceMarker;
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public override short Read(Side side, int address)
		{
			// Reads exactly 2 bytes. BitConverter decodes them in host byte order, which matches
			// the encoding used in Write below.
			var bytes = device.DirectAccessRead(side, this.spaceMarker, address, 2);
			return BitConverter.ToInt16(bytes, 0);
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public override void Write(Side side, int address, short value)
		{
			// Encoded as 2 bytes in host byte order, so Read returns the same value.
			var bytes = BitConverter.GetBytes(value);
			device.DirectAccessWrite(side, this.spaceMarker, address, bytes);
		}
	}
}
