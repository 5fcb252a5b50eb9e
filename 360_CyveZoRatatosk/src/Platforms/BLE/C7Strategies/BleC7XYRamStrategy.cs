/*
 * Presents the C7 X and Y RAM as one space of 32-bit values. The high 16 bits of each value live
 * in X RAM and the low 16 bits in Y RAM, at the same address. Reads and writes go through the two
 * 16-bit strategies, X first, then Y.
 */
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Platforms.BLE.C7Strategies
{
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.DirectBle, SpaceName = "Xyram")]
	public sealed class BleC7XYRamStrategy : MemorySpaceStrategy<int>
	{
		private readonly BleC7XRamStrategy _xRamStrategy;
		private readonly BleC7YRamStrategy _yRamStrategy;

		public BleC7XYRamStrategy(BluetoothCommunicationDevice device, Platform platform)
		{
			_xRamStrategy = new BleC7XRamStrategy(device, platform);
			_yRamStrategy = new BleC7YRamStrategy(device, platform);
		}

		public override void Read(Side side, int address, int[] array, int offset, int count)
		{
			C7InputValidation.Validate(count, array, address, offset);
			var xTemp = new short[count];

			_xRamStrategy.Read(side, address, xTemp, 0, xTemp.Length);

			var yTemp = new short[count];

			_yRamStrategy.Read(side, address, yTemp, 0, yTemp.Length);

			for (var i = 0; i < count; i++)
			{
				// The ushort cast stops a negative Y word from sign-extending over the X half.
				// Example: X 0x0001 and Y -1 give 0x0001FFFF; without the cast the result would be
				// -1.
				array[offset + i] = ((xTemp[i] << 16) | (ushort)yTemp[i]);
			}
		}

		public override void Write(Side side, int address, int[] array, int offset, int count)
		{
			C7InputValidation.Validate(count, array, address, offset);
			var xTemp = new short[count];
			var yTemp = new short[count];

			for (var i = 0; i < count; i++)
			{
				// The arithmetic shift followed by the short cast keeps exactly the upper 16 bits
				// for X, and the plain cast keeps the lower 16 bits for Y.
				xTemp[i] = (short)(array[i + offset] >> 16);
				yTemp[i] = (short)array[i + offset];
			}
			_xRamStrategy.Write(side, address, xTemp, 0, xTemp.Length);
			_yRamStrategy.Write(side, address, yTemp, 0, yTemp.Length);
		}
	}
}
