namespace CyveZo.Ratatosk.Coyote6Strategies
{
    using CyveZo.Ratatosk.Communication;

    /// <summary>
    /// The Coyote6 flash over I2C: read and written through the chip's host command buffer, and,
    /// as detection reads it, the chip's flash function hands back the Xram address of its flash
    /// info, whose words are read and given to the platform.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote6Platform), Protocols.I2C, SpaceName = "Nvram")]
    public class I2CCoyote6NvramStrategy : MemorySpace8Strategy
    {
        // Function and sub-function numbers of the flash info request.
        private const byte FlashISIFunction = 14;
        private const byte FlashInfoSubFunction = 0x80;
        private const int FlashInfoWords = 10;

        private readonly I2CCommunicationDevice device;
        private readonly Coyote6Platform platform;

        public I2CCoyote6NvramStrategy(CommunicationDevice device, Platform platform)
        {
            this.device = device as I2CCommunicationDevice;
            this.platform = platform as Coyote6Platform;
        }

        public override void Read(Side side, int address, byte[] array, int offset, int count)
        {
            EnsureHostMessages(side);
            var data = new byte[count];
            I2CCoyote6CommandBasedStrategy.ReadFlash(this.device, side, this.platform.HostI2CMaxMessageSize, address, data);
            System.Buffer.BlockCopy(data, 0, array, offset, count);
        }

        public override void Write(Side side, int address, byte[] array, int offset, int count)
        {
            EnsureHostMessages(side);
            var data = new byte[count];
            System.Buffer.BlockCopy(array, offset, data, 0, count);
            I2CCoyote6CommandBasedStrategy.WriteFlash(this.device, side, this.platform.HostI2CMaxMessageSize, address, data);
        }

        /// <summary>
        /// The flash goes through the host command buffer, whose message size a boot into service
        /// mode (or a stopped DSP) leaves unread: it is read first, as the DFU and OS boots do.
        /// </summary>
        private void EnsureHostMessages(Side side)
        {
            if (!this.platform.IsI2CFastModeSupported)
            {
                I2CCoyote6CommandBasedStrategy.DetectI2CFastMode(this.platform, this.device, side);
            }
        }

        public void UpdateFlashInfoForPlatform(Side side)
        {
            var pointer = new byte[2];
            using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
            {
                batch.Send(Coyote6Platform.HostI2CAddress, new byte[] { Coyote6Platform.ISISelectFunction, FlashISIFunction, 0 });
                batch.Send(Coyote6Platform.HostI2CAddress, new byte[] { Coyote6Platform.ISIExecuteFunction, FlashInfoSubFunction, 0 });
                batch.Receive(Coyote6Platform.HostI2CAddress, pointer);
                batch.Execute();
            }

            var data = new short[FlashInfoWords];
            new I2CCoyote6XramStrategy(this.device, this.platform).Read(side, pointer[0] | (pointer[1] << 8), data, 0, data.Length);
            this.platform.UpdateFlashInfo(FlashInfoC6.ParseFlashInfo(data));
        }
    }
}
