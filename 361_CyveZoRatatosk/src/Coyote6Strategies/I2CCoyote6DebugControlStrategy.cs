/*
 * Reads and writes single bytes of an 8-bit register space on one side over I2C. Each call builds
 * its own batch of transfers, all using 0x1A as the first argument, and runs it with Execute.
 */
namespace CyveZo.Ratatosk.Coyote6Strategies
{
    using System;

    using CyveZo.Ratatosk.Communication;

    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote6Platform), Protocols.I2C, SpaceName = "DebugControl")]
    public class I2CCoyote6DebugControlStrategy : RegisterSpace8Strategy
    {
        private readonly I2CCommunicationDevice _device;

        /// <summary>
        /// The platform is only type-checked here and is not stored. Only the I2C device is kept.
        /// </summary>
        public I2CCoyote6DebugControlStrategy(CommunicationDevice device, Platform platform)
        {
            _device = device as I2CCommunicationDevice;
            if (_device == null)
            {
                throw new ArgumentException("I2C connection expected");
            }
            if (!(platform is Coyote6Platform))
            {
                throw new ArgumentException("C6 platform expected");
            }
        }

        public override byte Read(Side side, int address)
        {
            using (var batch = new I2CCommunicationDeviceBatch(_device, side))
            {
                var buffer = new byte[1];
                // The address is cast to a byte, so only its low eight bits are sent, followed by
                // 0x00. For example, 0x1234 goes out as 0x34, 0x00.
                batch.Send(0x1A, new byte[] { (byte)address, 0x00 });
                batch.Receive(0x1A, buffer);
                batch.Execute();
                // The buffer is read only after Execute has run the queued Send and Receive in
                // order.
                return buffer[0];
            }
        }

        public override void Write(Side side, int address, byte value)
        {
            using (var batch = new I2CCommunicationDeviceBatch(_device, side))
            {
                // Uses the same address-then-0x00 prefix as Read, with the value as a third byte
                // in one transfer.
                batch.Send(0x1A, new byte[] { (byte)address, 0x00, value });
                batch.Execute();
            }
        }
    }
}
