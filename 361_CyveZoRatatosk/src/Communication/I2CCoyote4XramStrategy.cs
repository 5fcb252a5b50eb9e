namespace CyveZo.Ratatosk.Communication
{
    #region Strategy

    /// <summary>
    /// The strategy to read and write from a Coyote4ArmXRAM via an I2CCommunicationDevice.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote4ArmPlatform), Protocols.I2C, SpaceName = "Xram")]
    public class I2CCoyote4XramStrategy : I2CCoyote4XramYramStrategy
    {
        /// <summary>
        /// Command bytes handed to the shared Xram/Yram base; the Yram strategy uses 0x0F and 0x0B
        /// instead.
        /// </summary>
        private const byte ReadXramIsi = 0x0D;
        private const byte WriteXramIsi = 0x09;

        public I2CCoyote4XramStrategy(CommunicationDevice device)
            : base( device, ReadXramIsi, WriteXramIsi )
        {
        }
    }

    #endregion
}
