/*
 * Serves NVRAM reads and writes on BLE devices for the Coyote5, Coyote6 and C7 platforms by direct
 * memory access. Read and Write check their arguments, confirm that Lola is enabled on the side,
 * look up the memory info for the Nvram space marker, and hand the transfer to
 * BleDirectAccessHelpers. That helper splits the transfer into commands that fit the memory's size
 * limits. WriteFullPage validates the page and passes the whole array to Write.
 */
using System;
using System.Linq;
using System.Security.Permissions;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.BLEStrategies
{
	/// <summary>
	/// Declares this strategy for the Nvram space on three platforms over BLE.
	/// </summary>
	[ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote5Platform), Protocols.Ble, SpaceName = "Nvram")]
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote6Platform), Protocols.Ble, SpaceName = "Nvram")]
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.Ble, SpaceName = "Nvram")]
    public class BleNvramStrategy : PagedMemorySpace8Strategy
	{
		private readonly BluetoothCommunicationDevice device;
		private const SpaceMarker SpaceMarker = Ratatosk.SpaceMarker.Nvram;

		/// <summary>
		/// Creates a new BleNvramStrategy with the specified communication device and
		/// LittleTalk platform.
		/// </summary>
		/// <param name="device">The communication device to use for communication.</param>
		/// <param name="platform">The LittleTalk platform used when communicating.</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="device"/> is <c>null</c>.
		/// </exception>
        public BleNvramStrategy(BluetoothCommunicationDevice device, Platform platform)
		{
			if (device == null)
				throw new ArgumentNullException("device");
			this.device = device;
			// Check that the device is actually capable of Ble
			if (this.device == null)
				throw new ArgumentException("Given device is illegal", "device");

			// A null platform fails every `is` test, so it is also rejected here with an
			// ArgumentException.
			if (!(platform is Coyote5Platform || platform is Coyote6Platform || platform is C7Platform))
				throw new ArgumentException("Given platform is illegal", "platform");
		}


		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public override void Read(Side side, int address, byte[] array, int offset, int count)
		{
			if (address < 0)
				throw new ArgumentOutOfRangeException("address", "Given address is a negative number");

			if (count <= 0)
				throw new ArgumentOutOfRangeException("count", "Given count should be a postive number");

			Validator.ValidateArray(array, offset, count);

			// Together with the offset and count checks below, this keeps the address, the array
			// position and the length on two-byte boundaries.
			if (address % 2 != 0)
				throw new ArgumentException("Address must be even", "address");

			if (offset % 2 != 0 || offset < 0)
				throw new ArgumentException("Offset must be even and not negative", "offset");

			if (count % 2 != 0)
				throw new ArgumentException("Count must be even", "count");

			// Lola must be confirmed before the memory info lookup or any transfer starts.
			LolaStrategyHelpers.CheckLolaEnabled(device, side);

			// Throws LolaException if the device has no memory info for the Nvram space on this
			// side.
			var memoryInfo = BleDirectAccessHelpers.GetMemoryInfo(device, side, Ratatosk.SpaceMarker.Nvram);
			// ExecuteRead multiplies its length argument by memoryInfo.WordSize, so it reads count
			// times WordSize bytes; with a word size of 1, a count of 4 reads exactly 4 bytes.
			var readBytes = BleDirectAccessHelpers.ExecuteRead(device, memoryInfo, side, address, count);

			// Copies only the first count bytes of the result into the caller's array, starting at
			// offset.
			Buffer.BlockCopy(readBytes, 0, array, offset, count);
		}

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public override void Write(Side side, int address, byte[] array, int offset, int count)
		{
			if (address < 0)
				throw new ArgumentOutOfRangeException("address", "Given address is a negative number");

			if (count <= 0)
				throw new ArgumentOutOfRangeException("count", "Given count should be a postive number");

			Validator.ValidateArray(array, offset, count);

			if (address % 2 != 0)
				throw new ArgumentException("Address must be even", "address");

			if (offset % 2 != 0 || offset < 0)
				throw new ArgumentException("Offset must be even and not negative", "offset");

			if (count % 2 != 0)
				throw new ArgumentException("Count must be even", "count");

			// Rejects a range that runs past the end of the array before any device traffic
			// starts.
			if (offset + count > array.Length)
				throw new ArgumentException("Array too small");

            LolaStrategyHelpers.CheckLolaEnabled(device, side);

            // Copies out just the requested slice; for example, offset 2 and count 4 on an
            // eight-byte array hand bytes 2 through 5 to the writer.
            var buffer = array.Skip(offset).Take(count).ToArray();

			var memoryInfo = BleDirectAccessHelpers.GetMemoryInfo(device, side, Ratatosk.SpaceMarker.Nvram);

			// The helper splits the buffer into write commands, and each command throws if its
			// chunk exceeds the memory's MaxWriteLength.
			BleDirectAccessHelpers.ExecuteWrite(device, memoryInfo, side, address, buffer);
		}


		public override void WriteFullPage(Side side, int address, byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			if (address % 2 != 0)
				throw new ArgumentException("Address must be even", "address");

			// An empty array passes this check but is then refused by Write, because a count of
			// zero is out of range.
			if (data.Length % 2 != 0)
				throw new ArgumentException("Count must be even", "data");

		    // Writes the whole array from offset 0, so Write repeats the address check and adds
		    // the negative-address and Lola checks.
		    Write(side, address, data, 0, data.Length);
		}
    }
}
