/*
 * Presents the C7 X and Y 24-bit RAM spaces over BLE as one 48-bit space of long values. Each
 * access runs the X strategy first and then the Y strategy at the same address. If the Y step
 * throws, the X half has already been transferred.
 */
using System;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Platforms.BLE.C7Strategies
{
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.Smart, SpaceName = "Xyram48")]
    public sealed class BleC7XYRam48Strategy : MemorySpaceStrategy<long>
    {
        private readonly BleC7Xram24Strategy _xRam24Strategy;
        private readonly BleC7Yram24Strategy _yRam24Strategy;
        private const int WordSizeInBytes = 6;

        public BleC7XYRam48Strategy(BluetoothCommunicationDevice device, Platform platform)
        {
            _xRam24Strategy = new BleC7Xram24Strategy(device, platform);
            _yRam24Strategy = new BleC7Yram24Strategy(device, platform);
        }

        public override void Read(Side side, int address, long[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);
            var xvalues = new int[count];
            _xRam24Strategy.Read(side, address, xvalues, 0, xvalues.Length);
            var yvalues = new int[count];
            _yRam24Strategy.Read(side, address, yvalues, 0, yvalues.Length);

            for (var i = 0; i < count; i++)
            {
                // The X and Y words at the same index are joined by BitManipulations.ConcatInt32
                // with a width of 3.
                array[offset + i] = BitManipulations.ConcatInt32(xvalues[i], yvalues[i], 3);
            }
        }

        public override void Write(Side side, int address, long[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);

            var xvalues = new int[count];
            var yvalues = new int[count];
            for (var i = 0; i < count; i++)
            {
                // X gets the value shifted right by 24 and Y its low 32 bits, and the 24-bit
                // writes keep only bits 0 to 23 of each, so 0x123456789ABC splits into 0x123456
                // and 0x789ABC.
                xvalues[i] = (Int32)(array[i + offset] >> 24);
                yvalues[i] = (Int32)array[i + offset];
            }

            _xRam24Strategy.Write(side, address, xvalues, 0, xvalues.Length);
            _yRam24Strategy.Write(side, address, yvalues, 0, yvalues.Length);
        }
    }
}
