/*
 * Decides whether a C7 platform answers on an I2C device. It reads a version word through a
 * default C7Platform and rejects the answer unless every version check passes. It then builds a
 * versioned C7Platform on the I2CIfx protocol, loads its flash info, detects fast mode and sets
 * the bus to Fast35 before returning that platform.
 */
using System;
using NLog;
using CyveZo.Ratatosk.C7Strategies;
using CyveZo.Ratatosk.Common;

namespace CyveZo.Ratatosk.Communication
{
    [ImplementsDetectPlatformStrategy(typeof(I2CCommunicationDevice), 2000)]
    internal sealed class I2CC7DetectStrategy : DetectPlatformStrategy
    {
        private static readonly Logger logger = LogManager.GetLogger("Ratatosk.Communication");

        private I2CCommunicationDevice Device { get; }

        private new C7Platform Platform { get; set; }

        public I2CC7DetectStrategy(CommunicationDevice device)
        {
            Device = device as I2CCommunicationDevice;
        }

        public override DetectPlatformResult DetectPlatform(Side side)
        {
            Platform = new C7Platform();
            var versionRead = Platform.ReadVersion(Device, side);
            // The high byte must be 0x7D: 0x7D70 passes, while 0x6D70 is rejected.
            if ((versionRead & 0xff00) != 0x7d00)
            {
                return new DetectPlatformResult(true);
            }

            var version = new DspVersion(versionRead);
            if (!version.IsValid || version.Reserved != 0x0d)
            {
                return new DetectPlatformResult(true);
            }

            // Only versions 112 to 127, that is 0x70 to 0x7F, are accepted.
            if (version.Version < 112 || version.Version >= 0x80)
            {
                return new DetectPlatformResult(true);
            }

            var newPlatform = new C7Platform((byte) version.Version, (byte) version.TapeOutVersion)
            {
                Protocol = Protocols.I2CIfx
            };
            Platform = newPlatform;

            try
            {
                var flashStrategy = new I2CC7NvramStrategy(Device, Platform);
                flashStrategy.UpdateFlashInfoForPlatform(side);
            }
            catch (Exception e)
            {
                // The failure is logged at trace level and then rethrown, so detection ends with
                // that exception.
                logger.Trace("I ignore the failure of loading the flash info from the C7. Exception: " + e.Message);
                throw;
            }

            I2CC7CommandBasedStrategy.DetectI2CFastMode(Platform, Device, side);

            Device.SetI2CSpeed(side, I2CSpeed.Fast35);

            return new DetectPlatformResult(Platform);
        }

    }
}
