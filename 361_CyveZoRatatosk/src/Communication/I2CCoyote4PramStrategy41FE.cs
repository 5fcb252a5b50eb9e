using System.Security.Permissions;


namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Registers as the Pram strategy for Coyote4 over I2C, restricted by the attribute to tape-out
    /// version 254.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote4ArmPlatform), Protocols.I2C, SpaceName = "Pram", TapeOutVersion = 254)]
    public class I2CCoyote4PramStrategy41FE : MemorySpace32Strategy
    {
        #region Private fields

        readonly I2CCommunicationDevice device;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="I2CCoyote4PramStrategy41FE"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        public I2CCoyote4PramStrategy41FE(CommunicationDevice device)
        {
            this.device = (I2CCommunicationDevice)device;
        }

        #endregion

        #region Implementation of MemorySpaceStrategy<int>

        /// <summary>
        /// Reads the memory space using the specified side, address, array, offset and count.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void Read(Side side, int address, int[] array, int offset, int count)
        {
            // Two fixed 32-bit instructions downloaded before every read; each is made of a low
            // and a high 16-bit half, as DownloadInstruction sends them.
            const uint NopPc0 = 0xAC430010;
            const uint NopPc1 = 0xAC060018;

            // Addresses 0x07 and 0x11 here are the same values the read pattern later sends as
            // "select pc1" and "select pc0", so these must be in place before the loop.
            DownloadInstruction(side, 0x07, NopPc0);
            DownloadInstruction(side, 0x11, NopPc1);

            // Read pmems
            for (int i = 0; i < count; i++)
            {
                // Pattern to download
                byte[] pattern = new byte[]
                    {
                                0x03, (byte)address, (byte)(address >> 8),
                                0x11, 0x00, 0x00, // select pc0
                                0x12, 0x00, 0x00,  // Read pmem
                                0x07, 0x00, 0x00, // select pc1
                                0x12, 0x00, 0x00 // Read pmem
                    };

                // Each program word is sampled as two 16-bit halves, high then low, in two
                // separate batches.
                byte[] sampledLow = new byte[2];
                byte[] sampledHigh = new byte[2];

                using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
                {
                    // Bytes are sent in 3-byte frames to slave 0x28: the first sets the address,
                    // the next two select pc0 and read pmem.
                    batch.Send(0x28, pattern, 0, 3);
                    batch.Send(0x28, pattern, 3, 3);
                    batch.Send(0x28, pattern, 6, 3);
                    // Received twice into the same buffer, so only the second sample is kept; the
                    // first read's result is overwritten.
                    batch.Receive(0x28, sampledHigh);
                    batch.Receive(0x28, sampledHigh);
                    batch.Execute();
                }

                using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
                {
                    // Second batch reuses the address set by the first and selects pc1 to read the
                    // low half.
                    batch.Send(0x28, pattern, 9, 3);
                    batch.Send(0x28, pattern, 12, 3);
                    batch.Receive(0x28, sampledLow);
                    batch.Receive(0x28, sampledLow);
                    batch.Execute();
                }

                // Join high and low
                array[offset++] = sampledLow[0] + (sampledLow[1] << 8) + (sampledHigh[0] << 16) + (sampledHigh[1] << 24);

                // Advances one word per iteration; the address is sent as 16 bits, so only its low
                // two bytes reach the device.
                address++;
            }
        }

        /// <summary>
        /// Writes the memory space using the specified side, address, array, offset and count.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void Write(Side side, int address, int[] array, int offset, int count)
        {
            // Each int is reinterpreted as uint unchanged, so negative values keep their bit
            // pattern, e.g. -1 writes 0xFFFFFFFF.
            for (int i = 0; i < count; i++)
            {
                uint instruction = (uint)array[offset + i];

                DownloadInstruction(side, address, instruction);

                address++;
            }

        }

        /// <summary>
        /// Writes one 32-bit instruction as two 16-bit halves: set address, write low, step, write
        /// high, step; all five frames run in one batch.
        /// </summary>
        private void DownloadInstruction(Side side, int address, uint instruction)
        {

            using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
            {
                byte[] pattern = new byte[]
                    {
				0x03, (byte) address, (byte)(address >> 8),
				0x02, (byte)instruction, (byte)(instruction >> 8), // Write low
				0x04, 0x00, 0x00, // next instruction
				0x02, (byte)(instruction >> 16), (byte)(instruction >> 24), // Write high
				0x05, 0x00, 0x00 // next instruction
                    };
                // Every frame is exactly 3 bytes: a command byte followed by a little-endian
                // 16-bit operand.
                batch.Send(0x28, pattern, 0, 3);
                batch.Send(0x28, pattern, 3, 3);
                batch.Send(0x28, pattern, 6, 3);
                batch.Send(0x28, pattern, 9, 3);
                batch.Send(0x28, pattern, 12, 3);
                batch.Execute();
            }
        }

        #endregion
    }

}
