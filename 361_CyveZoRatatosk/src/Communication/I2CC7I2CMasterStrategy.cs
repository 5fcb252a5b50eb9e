/*
 * Registers two I2C master peripheral spaces on the C7 platform. Both share the behaviour of
 * I2CC7I2CMasterStrategyBase and differ only in the base address they pass to it: 0x1300 for
 * I2CMaster0Peripheral and 0x1400 for I2CMaster1Peripheral.
 */
using CyveZo.Ratatosk.Common;
using CyveZo.Ratatosk.C7Strategies;

namespace CyveZo.Ratatosk.Communication
{
    //Corresponds to I2cMaster0
    [ImplementsCommunicationStrategy(deviceType: typeof(I2CCommunicationDevice), platformType: typeof(C7Platform), protocols: Protocols.I2CIfx, SpaceName = "I2CMaster0Peripheral")]
    internal class I2CC7I2CMaster0Strategy : I2CC7I2CMasterStrategyBase
    {
        private const short I2CMaster0BaseAddress = 0x1300;

        public I2CC7I2CMaster0Strategy(CommunicationDevice device, Platform platform)
            : base(device, platform, I2CMaster0BaseAddress)
        {
        }
    }
    
    [ImplementsCommunicationStrategy(deviceType: typeof(I2CCommunicationDevice), platformType: typeof(C7Platform), protocols: Protocols.I2CIfx, SpaceName = "I2CMaster1Peripheral")]
    internal class I2CC7I2CMaster1Strategy : I2CC7I2CMasterStrategyBase
    {
        /// <summary>
        /// Sits 0x100 above the master 0 base address.
        /// </summary>
        private const short I2CMaster1BaseAddress = 0x1400;

        public I2CC7I2CMaster1Strategy(CommunicationDevice device, Platform platform)
            : base(device, platform, I2CMaster1BaseAddress)
        {
        }
    }

}
