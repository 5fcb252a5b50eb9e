namespace CyveZo.Ratatosk.Communication
{
    #region Strategy

    /// <summary>
    /// The strategy to read and write from a Coyote4ArmYRAM via an I2CCommunicationDevice.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote4ArmPlatform), Protocols.I2C, SpaceName = "Yram")]
    public class I2CCoyote4YramStrategy : I2CCoyote4XramYramStrategy
    {
        /// <summary>
        /// Read and write command bytes for Yram, passed to the shared Xram/Yram base.
        /// </summary>
        private const byte ReadYramIsi = 0x0F;
        private const byte WriteYramIsi = 0x0B;

        public I2CCoyote4YramStrategy(CommunicationDevice device)
            : base( device, ReadYramIsi, WriteYramIsi )
        {
        }
    }

    #endregion
}
