/*
 * Reads and writes 24-bit integers in a C7 memory space over BLE, one 3-byte word per value.
 * Values are packed into and out of a byte buffer here, while the base class does the address
 * checks and the transfer.
 */
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Platforms.BLE.C7Strategies
{
    public abstract class BleC724BitStrategy : BleC7MemorySpaceStrategy<int>
    {
        protected BleC724BitStrategy(BluetoothCommunicationDevice device, Platform platform, int addressOffset) : base(
            device, platform, addressOffset)
        {
        }

        public override void Read(Side side, int address, int[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);

            // The buffer and the byte count both equal count times three; for count 4 that is 12
            // bytes, starting at AddressOffset plus address times three.
            var buffer = new byte[count * WordSizeInBytes];

            var dMemAddress = AddressMappingToDMem(address);
            var byteCount = (count) * WordSizeInBytes;
            ExecuteRead(side, dMemAddress, buffer, 0, byteCount);

            for (var i = 0; i < count; i++)
            {
                // The three bytes of each word are passed to BufferExtensions.GetNumber in buffer
                // order, and the result is narrowed to int.
                array[i + offset] = (int)BufferExtensions.GetNumber(new byte[]
                {
                        buffer[i * WordSizeInBytes],  buffer[i * WordSizeInBytes + 1], buffer[i * WordSizeInBytes + 2]
                }, 3);
            }
        }

        public override void Write(Side side, int address, int[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);

            var buffer = new byte[count * WordSizeInBytes];
            for (var i = 0; i < count; i++)
            {
                // Little-endian packing that keeps only bits 0 to 23: 0x01123456 is written as 56
                // 34 12, and its top byte is dropped.
                buffer[WordSizeInBytes * i] = (byte)(array[offset + i]);
                buffer[WordSizeInBytes * i + 1] = (byte)(array[offset + i] >> 8);
                buffer[WordSizeInBytes * i + 2] = (byte)(array[offset + i] >> 16);
            }

            //Write buffer
            var dMemAddress = AddressMappingToDMem(address);
            ExecuteWrite(side, dMemAddress, buffer, 0, buffer.Length);
        }

        protected override int WordSizeInBytes => 3;
    }
}
