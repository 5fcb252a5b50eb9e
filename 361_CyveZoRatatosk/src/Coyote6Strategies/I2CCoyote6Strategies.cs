using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Coyote6Strategies
{
    /// <summary>
    /// The strategy to read and write the Coyote6 peripheral registers via an I2CCommunicationDevice;
    /// the host interface takes the same commands as on the Coyote4.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote6Platform), Protocols.I2C, SpaceName = "Peripheral")]
    public class I2CCoyote6PeripheralStrategy : I2CCoyote4PeripheralStrategy
    {
        public I2CCoyote6PeripheralStrategy(CommunicationDevice device, Platform platform)
            : base(device)
        {
        }
    }

    /// <summary>
    /// The strategy to read and write the Coyote6 XRAM via an I2CCommunicationDevice.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote6Platform), Protocols.I2C, SpaceName = "Xram")]
    public class I2CCoyote6XramStrategy : I2CCoyote4XramStrategy
    {
        public I2CCoyote6XramStrategy(CommunicationDevice device, Platform platform)
            : base(device)
        {
        }
    }

    /// <summary>
    /// The strategy to read and write the Coyote6 program RAM via an I2CCommunicationDevice.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote6Platform), Protocols.I2C, SpaceName = "Pram")]
    public class I2CCoyote6PramStrategy : I2CCoyote4PramStrategy41FE
    {
        public I2CCoyote6PramStrategy(CommunicationDevice device, Platform platform)
            : base(device)
        {
        }
    }
}
