/*
 * Checks whether a side answers like a Coyote4 ARM platform by reading its DSP version and
 * range-checking it, then reads a test register at Super speed and builds the platform from the
 * version fields.
 */
using System;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Communication
{
    [ImplementsDetectPlatformStrategy(typeof(I2CCommunicationDevice), 1000)]
    public class I2CCoyote4DetectPlatformStrategy : DetectPlatformStrategy
    {
        protected I2CCommunicationDevice device;

        public I2CCoyote4DetectPlatformStrategy(CommunicationDevice device)
        {
            this.device = (I2CCommunicationDevice)device;
        }

        public override DetectPlatformResult DetectPlatform(Side side)
        {
            DspVersion dspVersion = new DspVersion(Coyote4ArmPlatform.ReadVersion(device, side));

            // An invalid version, or one whose Reserved field differs, gives a result built with
            // true instead of a platform.
            if (!dspVersion.IsValid || dspVersion.Reserved != 0x0d)
                return new DetectPlatformResult(true);

            const byte MinCoyote4Version = 0x40;
            const byte MaxCoyote4Version = 0x50;
            // The lower bound is inclusive and the upper exclusive, so 0x4F passes and 0x50 is
            // rejected.
            if (dspVersion.Version < MinCoyote4Version || dspVersion.Version >= MaxCoyote4Version)
                return new DetectPlatformResult(true);


            // The read's value is discarded, and the speed is set to 400 kHz right after it.
            device.SetI2CSpeed(side, I2CSpeed.Super);

            I2CCoyote4PeripheralStrategy strategy = new I2CCoyote4PeripheralStrategy(device);
            strategy.Read(side, CommonCoyote4Constants.TestRegister);

            device.SetI2CSpeed(side, I2CSpeed.Speed400Khz);

            Coyote4ArmPlatform platform = new Coyote4ArmPlatform((byte)dspVersion.Version, (byte)dspVersion.TapeOutVersion);
            platform.Protocol = Protocols.I2C;

            return new DetectPlatformResult(platform);
        }
    }

}
