using System.Security.Permissions;

namespace CyveZo.Ratatosk.Communication
{
    #region Strategy

    /// <summary>
    /// The strategy to read and write the Coyote4Arm peripheral registers via an I2CCommunicationDevice.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote4ArmPlatform), Protocols.I2C, SpaceName = "Peripheral")]
    public class I2CCoyote4PeripheralStrategy : RegisterSpace16Strategy
    {
        /// <summary>
        /// The register address is set with 0x03, as for Xram and Yram; one word is then read or
        /// written with the peripheral command byte.
        /// </summary>
        private const byte SetAddressIsi = 0x03;
        private const byte ReadPeripheralIsi = 0x0C;
        private const byte WritePeripheralIsi = 0x08;

        readonly I2CCommunicationDevice device;

        public I2CCoyote4PeripheralStrategy(CommunicationDevice device)
        {
            this.device = (I2CCommunicationDevice)device;
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override short Read(Side side, int address)
        {
            var buffer = new byte[2];
            using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
            {
                batch.Send(0x28, new byte[] { SetAddressIsi, (byte)address, (byte)(address >> 8) });
                batch.Send(0x28, new byte[] { ReadPeripheralIsi, 0x00, 0x00 });
                batch.Receive(0x28, buffer);
                batch.Execute();
            }

            // Little-endian: low byte first.
            return (short)(buffer[0] + (buffer[1] << 8));
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void Write(Side side, int address, short value)
        {
            using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
            {
                batch.Send(0x28, new byte[] { SetAddressIsi, (byte)address, (byte)(address >> 8) });
                batch.Send(0x28, new byte[] { WritePeripheralIsi, (byte)value, (byte)(value >> 8) });
                batch.Execute();
            }
        }
    }

    #endregion
}
