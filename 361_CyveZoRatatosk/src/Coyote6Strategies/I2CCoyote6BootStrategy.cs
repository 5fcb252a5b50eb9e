/*
 * Boots a Coyote6 DSP over I2C into a chosen mode and reports the current mode from a boot
 * indicator word in XRAM. Boot resets the DSP and runs a software system reset. It then seeds the
 * indicator with 0xDEAD and checks that it reads back. CommonBoot then writes a mode-specific
 * magic value to a test register, starts execution at address 4 and polls the indicator until the
 * value expected for that mode appears. Measurement boots skip this and copy one PRAM word
 * instead. The bus is set to 400 kHz after each DSP reset and at the end of Boot.
 */
using CyveZo.Ratatosk.Communication;
using System;
using System.Collections.Generic;
using NLog;

namespace CyveZo.Ratatosk.Coyote6Strategies
{
    /// <summary>
    /// Boot strategy for Coyote6 using I2C interface
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote6Platform), Protocols.I2C)]
    public class I2CCoyote6BootStrategy : BootStrategy
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Communication");

        private readonly I2CCommunicationDevice device;

        #region BootIndicator values

        private const short BootIndicatorOsRunning = unchecked((short)0xf1e2);
        private const short BootIndicatorDfuMode = unchecked((short)0xf1e3);
        private const short BootIndicatorServiceMode = unchecked((short)0xf1e4);

        #endregion

        #region SW RESET addresses and constants

        private const int SwSystemReset = 0x70;

        #endregion

        /// <summary>
        /// Maps each known indicator value to the text used in the timeout message.
        /// GetBootIndicatorValue supplies a fallback for values not listed here.
        /// </summary>
        internal static readonly Dictionary<short, string> BootIndicatorValues = new Dictionary<short, string>
        {
            { BootIndicatorOsRunning, "OS running" },
            { BootIndicatorDfuMode, "DFU completed/Waiting for boot from external host" },
            { BootIndicatorServiceMode, "Waiting for boot from external host" },
        };

        /// <summary>
        /// Holds the expected indicator for each boot type and is read by CommonBoot. A type with
        /// no entry, such as Measurement, would make that lookup throw KeyNotFoundException, which
        /// is why CommonBoot returns early for Measurement.
        /// </summary>
        private static readonly Dictionary<BootType, short> SupportedBootIndicatorValues = new Dictionary<BootType, short>
        {
            { BootType.DspRunning, BootIndicatorOsRunning },
            { BootType.DfuMode, BootIndicatorDfuMode },
            { BootType.ServiceMode, BootIndicatorServiceMode },
            // A stopped DSP is Coyote6's service mode: waiting for a boot from the host.
            { BootType.DspStopped, BootIndicatorServiceMode },
        };

        /// <summary>
        /// Returned as SupportedBootTypes. Boot also handles Measurement, which is not listed here.
        /// </summary>
        private static readonly BootType[] BootTypesSupported = new BootType[]
        {
            BootType.DfuMode,
            BootType.ServiceMode,
            BootType.DspRunning,
            BootType.DspStopped
        };

        /// <summary>
        /// This value is written to TestRegister before execution starts. ServiceMode and
        /// DspStopped share both their magic value and their expected indicator, so from that point
        /// on the two boots are identical.
        /// </summary>
        private static readonly Dictionary<BootType, short> TestRegisterMagicValues = new Dictionary<BootType, short>
        {
            { BootType.DspRunning, 0x5151 },
            { BootType.DfuMode, unchecked((short)0x9531) },
            { BootType.ServiceMode, 0x5311 },
            { BootType.DspStopped, 0x5311 },
        };

        private const short TestRegisterDefaultMagicValue = 0;

        private const int TestRegister = 0x300;

        protected I2CCoyote6XramStrategy XramStrategy;
        protected I2CCoyote6PeripheralStrategy PeripheralStrategy;
        protected I2CCoyote6PramStrategy PramStrategy;

        protected readonly Coyote6Platform Platform;

        protected I2CCoyote6ExecuteStrategy ExecuteFromAddressStrategy;

        protected int BootRunningTimeout
        {
            get { return Platform.DefaultBootRunningTimeout; }
        }

        protected int BootNotHostTimeout
        {
            get { return Platform.DefaultBootNotHostTimeout; }
        }

        public override IReadOnlyCollection<BootType> SupportedBootTypes
        {
            get { return BootTypesSupported; }
        }

        /// <summary>
        /// Both arguments are cast with as, so a null argument, a non-I2C device or a non-Coyote6
        /// platform throws ArgumentException. The four helper strategies share this device and
        /// platform.
        /// </summary>
        public I2CCoyote6BootStrategy([NotNull] CommunicationDevice device, [NotNull] Platform platform)
            : base(device, platform, true)
        {
            this.device = device as I2CCommunicationDevice;
            this.Platform = platform as Coyote6Platform;

            if (this.device == null || this.Platform == null)
            {
                throw new ArgumentException("Given device or platform is null or wrong type");
            }

            PeripheralStrategy = new I2CCoyote6PeripheralStrategy(this.device, this.Platform);
            XramStrategy = new I2CCoyote6XramStrategy(this.device, this.Platform);
            ExecuteFromAddressStrategy = new I2CCoyote6ExecuteStrategy(this.device, this.Platform);
            PramStrategy = new I2CCoyote6PramStrategy(this.device, this.Platform);
        }

        protected void CommonBoot(BootType bootType, Side side)
        {
            var receivedValues = new short[1];
            PeripheralStrategy.Write(side, TestRegister, GetTestRegisterMagicValue(bootType));

            ExecuteFromAddressStrategy.ExecuteFromAddress(side, 0x4);

            if (bootType == BootType.Measurement)
            {
                // We are booting the MessDSP - don't wait for a return value from DSP
                // We would have looped forever anyway...
                return;
            }

            var expectedBootIndicator = SupportedBootIndicatorValues[bootType];
            // Timeouts are compared with the elapsed TotalMilliseconds. DspRunning uses the
            // running timeout; every other type uses the not-host timeout.
            var timeout = bootType == BootType.DspRunning ? BootRunningTimeout : BootNotHostTimeout;

            var startTime = DateTime.Now;

            // Up to 10 failed reads are tolerated over the whole wait. The first failure takes the
            // counter from 10 to 9, and the 11th takes it to -1 and rethrows. A failed read skips
            // the timeout check and retries after the next 50 ms sleep.
            int errorsLeft = 10;

            while (true)
            {

                System.Threading.Thread.Sleep(50);

                try
                {
                    XramStrategy.Read(side, BootIndicatorAddress, receivedValues, 0, 1);
                }
                catch (CommunicationException)
                {
                    if (--errorsLeft < 0)
                    {
                        throw;
                    }
                    continue;
                }

                // Boot seeded the indicator with 0xDEAD. Until the DSP writes its own value the
                // loop reads 0xDEAD, which the timeout message reports as "Unknown BootIndicator
                // value".
                if (receivedValues[0] == expectedBootIndicator)
                {
                    break;
                }
                var currentSpentTime = (DateTime.Now - startTime);
                if (currentSpentTime.TotalMilliseconds > timeout)
                {
                    throw new CommunicationException(side, "Boot timeout {4} - {5}ms: Expected BootIndicator (0x{0:X4}: '{1}') - timed out when it was (0x{2:X4}: '{3}')", expectedBootIndicator, BootIndicatorValues[expectedBootIndicator], receivedValues[0], GetBootIndicatorValue(receivedValues[0]), side, currentSpentTime.TotalMilliseconds);
                }

            }
        }

        /// <summary>
        /// Runs the reset sequence for the requested mode. Non-measurement boots seed the indicator
        /// before CommonBoot runs, so CommonBoot's wait can only end on a value written during this
        /// boot.
        /// </summary>
        public override void Boot(Side side, BootType bootType)
        {
            //Set slow speed before reset
            Platform.ClearI2CFastMode(device, side);
            if (Platform.TapeOutVersion == 2)// tapeout1v0 needs power up of the RC ocilator
            {
                Platform.ClearI2CFastMode(device, side);
                try
                {
                    var data = PeripheralStrategy.Read(side, 0X5A);
                    // Masking with 0xFFFB clears only bit 2 of register 0x5A and keeps the other
                    // bits. A failure is only logged, so the boot continues, and any effect shows
                    // up later as a boot timeout.
                    PeripheralStrategy.Write(side, 0x5A, (short)(data & 0xFFFB));//power up the RC16M rising edge sensitive
                }
                catch (Exception e)
                {
                    Logger.Trace("I Power up the RC occilator was failed. Error message:{0}, stacktrace:{1}", e.Message, e.StackTrace);
                    // we can wait and report afterwards if it doesnt work.
                }
            }

            ResetDsp(side);

            System.Threading.Thread.Sleep(50);
            // perform software reset and set boot indicator to none valid value 
            if (bootType != BootType.Measurement)
            {
                try
                {
                    // DSP_SYS_SRST
                    PeripheralStrategy.Write(side, SwSystemReset, 0x00); //only works when not in cpusleep
                }
                catch (CommunicationException e)
                {
                    Logger.Trace("I Entire System Reset threw exception - to be ignored (often no ACK is received): " + e.Message);
                    //Reset when going in cpuSleep - No ack is expected
                }

                System.Threading.Thread.Sleep(75);
                ResetDsp(side);

                // 0xDEAD matches none of the known indicator values. Writing it and reading it
                // back shows that XRAM accepts writes, and it also means an indicator left from an
                // earlier boot cannot end CommonBoot's wait early.
                var dataToWrite = new short[] { unchecked((short)0xDEAD) };
                XramStrategy.Write(side, BootIndicatorAddress, dataToWrite, 0, 1);

                var dataValues = new short[1];
                XramStrategy.Read(side, BootIndicatorAddress, dataValues, 0, 1);

                if (dataToWrite[0] != dataValues[0])
                {
                    throw new CommunicationException("Can't write to bootIndicator");
                }

                CommonBoot(bootType, side);
            }
            else
            {
                var buffer = new int[1];

                // We need to reset the DDPRAM since trim points are loaded at this location
                // Also the RIC NFB MD firmware needs to be reloaded (not lowered)
                PramStrategy.Read(side, 0x18, buffer, 0, buffer.Length);
                // Copies one PRAM word from address 0x18 to address 0x3F.
                PramStrategy.Write(side, 0x3F, buffer, 0, buffer.Length);
            }

            // Fast-mode detection runs only for DfuMode and DspRunning. Every boot type,
            // Measurement included, ends with the bus set to 400 kHz.
            if (bootType == BootType.DfuMode || bootType == BootType.DspRunning) //This was not performed previously in the OS boot part, hence, we didnt run i2c fastmode and communicated with low speed - now we start this mode directly to speed up comm time
            {
                I2CCoyote6CommandBasedStrategy.DetectI2CFastMode(Platform, device, side);
            }

            device.SetI2CSpeed(side, I2CSpeed.Speed400Khz);
        }

        /// <summary>
        /// Reads the indicator once, with no retry. Any value other than the three known ones, such
        /// as the 0xDEAD seed, maps to DetectedMode.Error.
        /// </summary>
        public override DetectedMode DetectDeviceMode(Side side)
        {
            short[] receivedValues = new short[1];

            XramStrategy.Read(side, BootIndicatorAddress, receivedValues, 0, 1);
            short bootIndicator = receivedValues[0];

            switch (bootIndicator)
            {
                case BootIndicatorOsRunning:
                    return DetectedMode.Normal;

                case BootIndicatorDfuMode:
                    return DetectedMode.Dfu;

                case BootIndicatorServiceMode:
                    return DetectedMode.Service;
            }
            return DetectedMode.Error;
        }

        /// <summary>
        /// Tape-out version 1 gets a second reset 50 ms after the first. Because a reset leaves the
        /// bus slow, the speed is set back to 400 kHz before returning, and the next transfers by
        /// callers run at that speed.
        /// </summary>
        private void ResetDsp(Side side)
        {
            Coyote6Platform.ResetCoyote(device, side);

            System.Threading.Thread.Sleep(50);

            if (Platform.TapeOutVersion == 1)
            {
                Coyote6Platform.ResetCoyote(device, side);
            }

            //Always set high I2C frequency after reset - this will be the same as as after the bootstrapping
            //On reset it will always be set to slow speed.
            device.SetI2CSpeed(side, I2CSpeed.Speed400Khz);
        }
        /// <summary>
        /// Boot types with no entry in the table, such as Measurement, get the default value 0.
        /// </summary>
        private static short GetTestRegisterMagicValue(BootType bootType)
        {
            if (!TestRegisterMagicValues.ContainsKey(bootType))
            {
                return TestRegisterDefaultMagicValue;
            }
            return TestRegisterMagicValues[bootType];
        }

        private static string GetBootIndicatorValue(short index)
        {
            if (!BootIndicatorValues.ContainsKey(index))
            {
                return "Unknown BootIndicator value";
            }

            return BootIndicatorValues[index];
        }
    }
}
