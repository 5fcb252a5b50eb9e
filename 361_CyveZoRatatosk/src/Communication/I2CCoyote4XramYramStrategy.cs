/*
 * Reads and writes 16-bit words of a memory space over I2C, in chunks sized to the device's
 * transfer limits. The read and write command bytes come from the subclass. Each chunk is one
 * batch. It sends three-byte frames to bus address 0x28 that set the start address, then either
 * receives the words or sends the write command byte followed by the words, low byte first. The
 * address advances by one per word, so successive chunks cover consecutive addresses.
 */
using System.Security.Permissions;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Contains common implementation of I2CCoyote4XramStrategy and I2CCoyote4YramStrategy
    /// </summary>
    public abstract class I2CCoyote4XramYramStrategy : MemorySpace16Strategy
    {
        readonly I2CCommunicationDevice device;
        private const int WordSizeInBytes = 2;
        private readonly byte readIsi;
        private readonly byte writeIsi;

        protected I2CCoyote4XramYramStrategy(CommunicationDevice device, byte readIsi, byte writeIsi)
        {
            this.device = (I2CCommunicationDevice) device;
            this.readIsi = readIsi;
            this.writeIsi = writeIsi;
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void Read(Side side, int address, short[] array, int offset, int count)
        {
            // Each word takes two received bytes, so a MaxReceiveBytes of 64 allows at most 32
            // words per batch.
            int maxWords = device.MaxReceiveBytes/WordSizeInBytes;

            int iTotalBytesRead = 0;
            while (iTotalBytesRead < count)
            {
                using (var writeBatch = new I2CCommunicationDeviceBatch(this.device, side))
                {
                    // Three frames of three bytes each. The address goes low byte then high byte,
                    // and the last frame carries the read command byte.
                    byte[] setAddress = new byte[] { 0x02, 0x00, 0x00, 0x03, (byte)address, (byte)(address >> 8), readIsi, 0x00, 0x00 };

                    writeBatch.Send(0x28, setAddress, 0, 3);
                    writeBatch.Send(0x28, setAddress, 3, 3);
                    writeBatch.Send(0x28, setAddress, 6, 3);

                    // This counts words, not bytes. With count 70 and maxWords 32 the chunks are
                    // 32, 32, then 6.
                    int countToRead = count - iTotalBytesRead;
                    if (countToRead > maxWords)
                        countToRead = maxWords;

                    byte[] buffer = new byte[countToRead * 2];
                    writeBatch.Receive(0x28, buffer);

                    writeBatch.Execute();

                    // Reassembles little-endian byte pairs. Offset moves past each stored word, so
                    // the next chunk continues where this one ended.
                    for (int i = 0; i < buffer.Length; i += 2)
                        array[offset++] = (short) (buffer[i] + (buffer[i + 1] << 8));

                    iTotalBytesRead += countToRead;
                    address += countToRead;
                }
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void Write(Side side, int address, short[] array, int offset, int count)
        {
            // One byte of the send buffer is taken by the write command, so a MaxSendBytes of 65
            // allows at most 32 words per batch.
            int maxWords = (device.MaxSendBytes - 1)/WordSizeInBytes;

            int iTotalWritten = 0;
            while (iTotalWritten < count)
            {
                using (var writeBatch = new I2CCommunicationDeviceBatch(this.device, side))
                {
                    byte[] setAddress = new byte[] { 0x02, 0x00, 0x00, 0x03, (byte)address, (byte)(address >> 8) };


                    writeBatch.Send(0x28, setAddress, 0, 3);
                    writeBatch.Send(0x28, setAddress, 3, 3);

                    int countToWrite = count - iTotalWritten;
                    if (countToWrite > maxWords)
                        countToWrite = maxWords;

                    // The layout is the command byte, then each word as low byte and high byte.
                    // The source index adds iTotalWritten because offset itself is not advanced in
                    // this loop.
                    byte[] buffer = new byte[2*countToWrite + 1];
                    buffer[0] = writeIsi;
                    for (int i = 0; i < countToWrite; i++)
                    {
                        buffer[2*i + 1] = (byte) array[offset + iTotalWritten + i];
                        buffer[2*i + 2] = (byte) (array[offset + iTotalWritten + i] >> 8);
                    }
                    writeBatch.Send(0x28, buffer);

                    writeBatch.Execute();
                    iTotalWritten += countToWrite;
                    address += countToWrite;
                }
            }
        }
    }
}
