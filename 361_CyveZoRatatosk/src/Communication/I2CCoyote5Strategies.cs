namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The strategy to read and write the Coyote5 peripheral registers via an I2CCommunicationDevice;
    /// the host interface takes the same commands as on the Coyote4.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote5Platform), Protocols.I2C, SpaceName = "Peripheral")]
    public class I2CCoyote5PeripheralStrategy : I2CCoyote4PeripheralStrategy
    {
        public I2CCoyote5PeripheralStrategy(CommunicationDevice device, Platform platform)
            : base(device)
        {
        }
    }

    /// <summary>
    /// The strategy to read and write the Coyote5 XRAM via an I2CCommunicationDevice.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote5Platform), Protocols.I2C, SpaceName = "Xram")]
    public class I2CCoyote5XramStrategy : I2CCoyote4XramStrategy
    {
        public I2CCoyote5XramStrategy(CommunicationDevice device, Platform platform)
            : base(device)
        {
        }
    }

    /// <summary>
    /// The strategy to read and write the Coyote5 program RAM via an I2CCommunicationDevice.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote5Platform), Protocols.I2C, SpaceName = "Pram")]
    public class I2CCoyote5PramStrategy : I2CCoyote4PramStrategy41FE
    {
        public I2CCoyote5PramStrategy(CommunicationDevice device, Platform platform)
            : base(device)
        {
        }
    }
}
