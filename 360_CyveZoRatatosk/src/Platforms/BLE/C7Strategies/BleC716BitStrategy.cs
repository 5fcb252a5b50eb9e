/*
 * Reads and writes 16-bit values in a C7 memory space over BLE, storing each value in a 3-byte
 * word. Addresses are word indexes that AddressMappingToDMem turns into byte addresses. The byte
 * transfer itself goes through the base class's ExecuteRead and ExecuteWrite.
 */
using System;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Platforms.BLE.C7Strategies
{
    public abstract class BleC716BitStrategy : BleC7MemorySpaceStrategy<short>
    {
        protected BleC716BitStrategy(BluetoothCommunicationDevice device, Platform platform, int addressOffset) : base(device,
            platform, addressOffset)
        {
        }

        public override void Read(Side side, int address, short[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);

            var buffer = new byte[count * WordSizeInBytes];
            var dMemAddress = AddressMappingToDMem(address);
            var byteCount = (count) * WordSizeInBytes;
            ExecuteRead(side, dMemAddress, buffer, 0, byteCount);

            for (var i = 0; i < count; i++)
            {
                // Byte 0 of each word is ignored, and bytes 1 and 2 are the low and high halves.
                // Example: -2 is stored as 00 FE FF and read back as 0xFE + 0xFF00 = 65534, which
                // the Int16 cast turns into -2.
                array[offset + i] = (Int16)(buffer[i * WordSizeInBytes + 1] + (buffer[i * WordSizeInBytes + 2] << 8));
            }
        }

        public override void Write(Side side, int address, short[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);

            var buffer = new byte[count*WordSizeInBytes];
            for (var i = 0; i < count; i++)
            {
                // The leading byte of every word is always written as zero, matching what Read
                // skips.
                buffer[i * WordSizeInBytes] = 0;
                buffer[i * WordSizeInBytes + 1] = (byte) (array[offset + i]);
                buffer[i * WordSizeInBytes + 2] = (byte) (array[offset + i] >> 8);
            }

            //Write XRAM
            var dMemAddress = AddressMappingToDMem(address);
            ExecuteWrite(side, dMemAddress, buffer, 0, buffer.Length);
        }

        protected override int WordSizeInBytes => 3;
    }
}
