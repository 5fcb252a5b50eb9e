namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The Coyote5 flash over I2C as detection reads it: the chip's flash function hands back the
    /// Xram address of its flash info, whose words are read and given to the platform.
    /// </summary>
    public class I2CCoyote5NvramStrategy
    {
        // Function and sub-function numbers of the flash info request.
        private const byte FlashISIFunction = 14;
        private const byte FlashInfoSubFunction = 0x80;
        private const int FlashInfoWords = 10;

        private readonly I2CCommunicationDevice device;
        private readonly Coyote5Platform platform;

        public I2CCoyote5NvramStrategy(I2CCommunicationDevice device, Coyote5Platform platform)
        {
            this.device = device;
            this.platform = platform;
        }

        public void UpdateFlashInfoForPlatform(Side side)
        {
            var pointer = new byte[2];
            using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
            {
                batch.Send(Coyote5Platform.HostI2CAddress, new byte[] { Coyote5Platform.ISISelectFunction, FlashISIFunction, 0 });
                batch.Send(Coyote5Platform.HostI2CAddress, new byte[] { Coyote5Platform.ISIExecuteFunction, FlashInfoSubFunction, 0 });
                batch.Receive(Coyote5Platform.HostI2CAddress, pointer);
                batch.Execute();
            }

            var data = new short[FlashInfoWords];
            new I2CCoyote5XramStrategy(this.device, this.platform).Read(side, pointer[0] | (pointer[1] << 8), data, 0, data.Length);
            this.platform.UpdateFlashInfo(FlashInfoC5.ParseFlashInfo(data));
        }
    }
}
