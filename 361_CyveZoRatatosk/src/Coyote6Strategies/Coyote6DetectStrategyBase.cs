/*
 * Identifies a Coyote6 platform on one side of an I2C device from its DSP version word, then loads
 * the flash info and picks the I2C bus speed. Derived classes pass in the device and the maximum
 * speed to use when fast mode is supported.
 */
using CyveZo.Ratatosk.Communication;
using NLog;

namespace CyveZo.Ratatosk.Coyote6Strategies
{
    public abstract class Coyote6DetectStrategyBase : DetectPlatformStrategy
    {
        private static readonly Logger logger = LogManager.GetLogger("Ratatosk.Communication");
        private readonly I2CCommunicationDevice _device;
        private readonly I2CSpeed _i2CMaxSpeed;

        public Coyote6DetectStrategyBase(CommunicationDevice device, I2CSpeed i2CMaxSpeed)
        {
            _i2CMaxSpeed = i2CMaxSpeed;
            _device = device as I2CCommunicationDevice;
        }

        public override DetectPlatformResult DetectPlatform(Side side)
        {
            // If the high byte of the first read is not 0x6D, the word is read a second time, and
            // only that second value is used from here on.
            short value = Coyote6Platform.ReadVersion(_device, side);
            //check for 13 reserved bit - if not present then re-read as may have been overwritten
            if ((value & 0xff00) != 0x6D00)
            {
                value = Coyote6Platform.ReadVersion(_device, side);
            }

            DspVersion version = new DspVersion(value);
            // An invalid version, a Reserved field other than 13, or a Version outside 0x60 to
            // 0x6F all return DetectPlatformResult(true) without building a platform.
            if (!version.IsValid || version.Reserved != 13)
            {
                return new DetectPlatformResult(true);
            }
            if (version.Version < 0x60 || version.Version >= 0x70)
            {
                return new DetectPlatformResult(true);
            }


            // The bus runs slow for the flash info load. It is raised only after fast-mode
            // detection: to the configured maximum if fast mode is supported, otherwise to 400
            // kHz.
            _device.SetI2CSpeed(side, I2CSpeed.Slow);

            // The platform takes the version byte and the low four bits of the raw version word.
            Coyote6Platform platform = new Coyote6Platform((byte)version.Version, (byte)(value & 0xf))
               {
                   Protocol = Protocols.I2C
               };

            try
            {
                I2CCoyote6NvramStrategy strategy = new I2CCoyote6NvramStrategy(_device, platform);
                strategy.UpdateFlashInfoForPlatform(side);
            }
            catch (System.Exception ex)
            {
                logger.Trace("I ignore the failure of loading the flash info from the C6. Exception: " + ex.Message);
                // The exception is logged and then rethrown, so a failed flash info load ends
                // detection with that exception.
                throw;
            }


            I2CCoyote6CommandBasedStrategy.DetectI2CFastMode(platform, _device, side);

            _device.SetI2CSpeed(side, platform.IsI2CFastModeSupported ? _i2CMaxSpeed : I2CSpeed.Speed400Khz);

            return new DetectPlatformResult(platform);
        }
    }
}
