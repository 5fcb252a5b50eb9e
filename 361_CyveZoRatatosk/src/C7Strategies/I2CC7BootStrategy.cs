/*
 * Drives a C7 DSP on one side of the I2C link into a requested boot mode and reports which mode it
 * is in. Boot first calls ResetDsp, which halts the DSP, clears fast-mode state, resets it through
 * the platform and, on minor version 0 parts, rewrites clock and pad registers. For any type but
 * Auto, Boot then checks that the boot indicator word in DRAM can be written and calls CommonBoot.
 * CommonBoot stores a jump value in the test register, starts the ROM and polls the indicator
 * until it matches or times out. DetectDeviceMode maps the same indicator word to a mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.C7Strategies
{
    /// <summary>
    /// I2C Boot strategy supporting C7
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(C7Platform), Protocols.I2C)]
    internal class I2CC7BootStrategy : BootStrategy
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Boot indicator values as signed 16-bit words. The DRAM word is read unsigned and cast to
        /// short before comparing, so these negative constants match stored words at or above
        /// 0x8000.
        /// </summary>
        private const short BootIndicatorOsRunning = -3614;
        private const short BootIndicatorDfuMode = -3613;
        private const short BootIndicatorServiceMode = -3612;

        /// <summary>
        /// HFXO config register address, read once and rewritten twice by ResetDsp on minor version
        /// 0 parts.
        /// </summary>
        private const short CONF_HFXO_CFG_ADDR = 25600;

        /// <summary>
        /// Pad config register addresses. ResetDsp writes them only for minor version 0 with
        /// tape-out version 1.
        /// </summary>
        private const short CONF_PADS_IICM_SCL_CFG_ADDR = 24598;
        private const short CONF_PADS_IICM_SDA_CFG_ADDR = 24599;
        private const short CONF_PADS_SPIM_SCK_ADDR = 24601;
        private const short CONF_PADS_SPIM_CSN1_ADDR = 24602;
        private const short CONF_PADS_SPIM_MOSI_ADDR = 24605;
        private const short CONF_PADS_SPIM_MISO_ADDR = 24604;
        private const short CONF_PADS_SPIM_SIO3_ADDR = 24607;
        private const short CONF_PADS_GPIO0_ADDR = 24578;

        /// <summary>
        /// Pad values written to the registers above. Each register gets exactly one of these
        /// values.
        /// </summary>
        private const short PAD_OUTPUT_MAX_STRENGTH_PULLED_DOWN = 0x391;
        private const short PAD_OUTPUT_MAX_STRENGTH_HI_Z = 0x381;
        private const short PAD_OUTPUT_MAX_STRENGTH_PULLED_UP = 0x6C;
        private const short PAD_GPIO_PULL_UP = 0x209;

        /// <summary>
        /// AND masks for the HFXO config word. As shorts, -3 is 0xFFFD and -7 is 0xFFF9, so the
        /// first clears bit 1 and the second clears bits 1 and 2. Every other bit stays as read.
        /// </summary>
        private const short HFXO_ENABLE_RC_CLOCK = -3;
        private const short HFXO_RUN_ON_RC_CLOCK = -7;
        /// <summary>
        /// Address and value written through the I2C master strategy before the platform reset,
        /// only on minor version 0 parts.
        /// </summary>
        private const short PMAD_CLOCK_CTRL_STARTUP_ADDR = 89;
        private const short PMAD_CLOCK_CTRL_STARTUP_RC_CLOCK_VALUE = 0;


        /// <summary>
        /// Text for each known boot indicator value, used in the timeout message.
        /// GetBootIndicatorValue falls back to a fixed text for any other value.
        /// </summary>
        internal static readonly Dictionary<short, string> BootIndicatorValues = new Dictionary<short, string>
        {
            {BootIndicatorDfuMode, "Is running DFU mode (Refer C7DFU to see if DFU is running)"},
            {BootIndicatorOsRunning, "Is waiting for OS to boot"},
            {BootIndicatorServiceMode, "Is in ServiceMode"}
        };

        /// <summary>
        /// Indicator value that CommonBoot waits for after starting each boot type. Usb returns
        /// before the lookup, and Auto never reaches CommonBoot. Any other type missing here makes
        /// the lookup throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<BootType, short> SupportedBootIndicatorValues = new Dictionary<BootType, short>
        {
            { BootType.DspRunning, BootIndicatorOsRunning },
            { BootType.ServiceMode, BootIndicatorServiceMode },
            {BootType.DfuMode, BootIndicatorDfuMode }
        };

        /// <summary>
        /// Exposed through SupportedBootTypes. Boot itself doesn't check a requested type against
        /// this list.
        /// </summary>
        private static readonly BootType[] BootTypesSupported =
        {
            BootType.DspRunning, BootType.ServiceMode // C7 does not support DFU boot right now
        };

        /// <summary>
        /// The different test register jump vectors
        /// </summary>
        private static readonly Dictionary<BootType, short> TestRegisterMagicValues = new Dictionary<BootType, short>
        {
            {BootType.DfuMode, (short) - 8653},
            {BootType.ServiceMode, (short) - 8652},
            {BootType.DspRunning, (short) - 8651}
        };

        /// <summary>
        /// Written to the test register for any boot type that is not in TestRegisterMagicValues,
        /// for example Usb.
        /// </summary>
        private const short TestRegisterDefaultMagicValue = 0;
        /// <summary>
        /// Peripheral address that CommonBoot writes the jump value to before the ROM is started.
        /// </summary>
        private const int TestRegister = 0x6E00;

        /// <summary>
        /// Helper strategies built in the constructor over the same device and platform. DRAM holds
        /// the boot indicator, the peripheral strategies hold the test, clock and pad registers,
        /// and the execute strategy starts the ROM.
        /// </summary>
        protected I2CC7DramStrategy DramStrategy;
        protected I2CC7PeripheralStrategy PeripheralStrategy;
        protected I2CC7ProtectedPeripheralStrategy ProtectedPeripheralStrategy;
        protected I2CC7ExecuteStrategy ExecuteStrategy;
        protected I2CC7I2CMaster0Strategy I2CStrategy;
        protected I2CC7CommandBasedStrategy I2CC7CommandBasedStrategy;

        /// <summary>
        /// Address passed to the execute strategy by ExecuteRom.
        /// </summary>
        private const int BootAddress = 0xff800;

        private I2CCommunicationDevice Device { get; }
        protected C7Platform Platform { get; }
        /// <summary>
        /// Both timeouts are in milliseconds, because CommonBoot compares them to elapsed
        /// TotalMilliseconds. DspRunning waits with the running timeout; every other polled type
        /// uses the other one.
        /// </summary>
        protected int BootRunningTimeout => Platform.DefaultBootRunningTimeout;
        protected int BootNotHostTimeout => Platform.DefaultBootNotHostTimeout;

        public override IReadOnlyCollection<BootType> SupportedBootTypes => BootTypesSupported;

        /// <summary>
        /// Throws ArgumentNullException when the device isn't an I2C device or the platform isn't a
        /// C7 platform, before any helper strategy is created.
        /// </summary>
        public I2CC7BootStrategy(CommunicationDevice device, Ratatosk.Platform platform)
            : base(device, platform, true)
        {
            Device = device as I2CCommunicationDevice;
            if (Device == null)
            {
                throw new ArgumentNullException("device", "was null or of wrong type");
            }

            Platform = platform as C7Platform;
            if (Platform == null)
            {
                throw new ArgumentNullException("device", "was null or of wrong type");
            }

            // The helpers get the original device argument, which the check above has shown to be
            // an I2C device.
            this.PeripheralStrategy = new I2CC7PeripheralStrategy(device, Platform);
            this.ProtectedPeripheralStrategy = new I2CC7ProtectedPeripheralStrategy(device, Platform);
            this.DramStrategy = new I2CC7DramStrategy(device, Platform);
            this.ExecuteStrategy = new I2CC7ExecuteStrategy(device, Platform);
            this.I2CStrategy = new I2CC7I2CMaster0Strategy(device, Platform);
            this.I2CC7CommandBasedStrategy = new I2CC7CommandBasedStrategy();
        }

        /// <summary>
        /// Writes the test register before starting the ROM at BootAddress, then waits for the DSP
        /// to confirm the boot through the indicator word.
        /// </summary>
        protected void CommonBoot(BootType bootType,
            Side side)
            {
            PeripheralStrategy.Write(side,
                TestRegister,
                GetTestRegisterMagicValue(bootType));
            ExecuteRom(side);
      
            // boot USBHost isn't from test register
            if (bootType == BootType.Usb)
            {
                return;
            }

            short bootIndicator;
            // Looked up before polling, so a boot type with no expected indicator fails at once
            // rather than after the timeout.
            short bootIndicatorValue = SupportedBootIndicatorValues[bootType];
            int timeout = bootType == BootType.DspRunning ? BootRunningTimeout : BootNotHostTimeout;

            var timeNow = DateTime.Now;
            // Up to ten failed reads are tolerated; the eleventh CommunicationException is
            // rethrown. A failed read skips the timeout check below, so read failures alone never
            // end the wait through the timeout.
            int recoveryRemaining = 10;
            while (true)
            {
                // Each pass waits 50 ms first. For example, a 2000 ms timeout gives roughly 40
                // reads before it expires.
                Thread.Sleep(50);

                try
                {
                    // The cast lets the unsigned word compare with the signed constants; for
                    // example, 0xFFFF becomes -1.
                    bootIndicator = (short)ReadBootIndicator(side);
                }
                catch (CommunicationException)
                {
                    recoveryRemaining--;
                    if (recoveryRemaining < 0)
                    {
                        throw;
                    }

                    continue;
                }

                if (bootIndicator == bootIndicatorValue)
                {
                    return;
                }

                // Elapsed time is checked only after a read that didn't match, so the exception
                // below reports the last value read.
                if ((DateTime.Now - timeNow).TotalMilliseconds > timeout)
                {
                    break;
                }
            }

            // The message gives both the expected value and the last value read, in hex and with
            // their texts.
            throw new CommunicationException(side, "Boot timeout: Expected BootIndicator (0x{0:X4}: '{1}') - timed out when it was (0x{2:X4}: '{3}')",
                bootIndicatorValue,
                BootIndicatorValues[bootIndicatorValue],
                bootIndicator, GetBootIndicatorValue(bootIndicator));
        }

        /// <summary>
        /// Calls ResetDsp first, so every boot type, Auto included, starts from a reset DSP at slow
        /// I2C speed.
        /// </summary>
        public override void Boot(Side side, BootType bootType)
        {
            ResetDsp(side);
            // After DSP got its reset, it might take a little time for it to
            // boot the first time because it probes EForbin for available images.
            Thread.Sleep(50);

            // Auto only resets. The DSP is left to boot by itself and no indicator is checked.
            if (bootType != BootType.Auto)
            {
                const ushort TestBootIndicatorValue = 0xdead;
                // Writes a test value and reads it back. A broken DRAM path then fails here with a
                // clear error. The indicator also holds a value that differs from every expected
                // one, so a value left from an earlier boot can't satisfy the wait in CommonBoot.
                SetBootIndicator(side, TestBootIndicatorValue);

                if (ReadBootIndicator(side) != TestBootIndicatorValue)
                {
                    throw new CommunicationException("Can't write to bootIndicator");
                }

                CommonBoot(bootType,
                    side);

            }

            // Only these two types query the max message size, which DetectI2CFastMode stores on
            // the platform.
            if (bootType == BootType.ServiceMode || bootType == BootType.DspRunning)
            {
                I2CC7CommandBasedStrategy.DetectI2CFastMode(Platform, Device, side);
            }

            // Every path through Boot ends by setting the bus to slow mode, after any detection
            // above.
            Device.SetI2CSpeed(side, I2CSpeed.SlowMode);
        }

        private void SetBootIndicator(Side side, ushort value)
        {
            // BitConverter uses the machine's byte order, and ReadBootIndicator decodes with the
            // same order, so the value read back matches the value written.
            var buffer = BitConverter.GetBytes(value);
            DramStrategy.Write(side,
                BootIndicatorAddress,
                buffer, 0, buffer.Length);
        }

        private ushort ReadBootIndicator(Side side)
        {
            var buffer = new byte[2];
            DramStrategy.Read(side,
                BootIndicatorAddress,
                buffer, 0, buffer.Length);
            return BitConverter.ToUInt16(buffer, 0);
        }

        private void ExecuteRom(Side side)
        {
            ExecuteStrategy.ExecuteFromAddress(side, BootAddress);
        }

        public override DetectedMode DetectDeviceMode(Side side)
        {
            // Any value other than the three known indicators, including the test value Boot
            // writes, maps to Unknown.
            var i2cFlag = (short)ReadBootIndicator(side);

            switch (i2cFlag)
            {
                case BootIndicatorDfuMode:
                    return DetectedMode.Dfu;
                case BootIndicatorServiceMode:
                    return DetectedMode.Service;
                case BootIndicatorOsRunning:
                    return DetectedMode.Normal;
                default:
                    return DetectedMode.Unknown;
            }
        }
        /// <summary>
        ///     The C7 version of the I2CC7CommandBasedStrategy has its reset command called SendWriteCmdHaltNoResetSyncSignal
        ///     in difference to the B2, where it is called SendWriteCmdResetSyncSignal.
        ///     This is because of a software design error in the DSP, where the reset command enables the DSP, irrespective of 
        ///     what was originally requested when entering debug mode. This also means that the DSP is enabled after the reset.
        /// </summary>
        private void ResetDsp(Side side)
        {
            try
            {
                // Halts the DSP first. A failure is only logged at trace level and ignored, so the
                // platform reset below still runs when the DSP doesn't answer.
                I2CC7CommandBasedStrategy.SendWriteCmdHaltNoResetSyncSignal(Device, side);
                Thread.Sleep(10);
            }
            catch (Exception e)
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"Exception was ignored -> SendWriteCmdHaltNoResetSyncSignal side: {side} exeception: {e.Message}:");
                }
            }

            // Fast-mode state is cleared on every reset. Boot restores it through
            // DetectI2CFastMode only for ServiceMode and DspRunning.
            Platform.ClearI2CFastMode(Device, side);

            // Minor version 0 parts get extra steps around the reset: a clock control write before
            // it, and HFXO and pad writes after it. Each of these blocks swallows its own errors.
            if (Platform.MinorVersion == 0)
            {
                try
                {
                    I2CStrategy.Write(side, PMAD_CLOCK_CTRL_STARTUP_ADDR, PMAD_CLOCK_CTRL_STARTUP_RC_CLOCK_VALUE);
                    Thread.Sleep(5);
                }
                catch
                {
                }
            }

            Platform.ResetDsp(Device, side);
   
            // It's enough to wait at least 5ms here after DSP reset and before
            // load / execute the ROM application.
            Thread.Sleep(50);

            if (Platform.MinorVersion == 0)
            {
                // Need to reset peripherals on c7, witch is protected on tapout 2 devices
                try
                {
                    // Reads the word once and writes it back twice with stronger masks, waiting 5
                    // ms after each write. For example, 0x000F becomes 0x000D and then 0x0009.
                    short conf_hfxo_cfg = PeripheralStrategy.Read(side, CONF_HFXO_CFG_ADDR);
                    // Tape-out 1 writes through the plain peripheral strategy; every other
                    // tape-out goes through the protected peripheral strategy.
                    if (Platform.TapeOutVersion == 1)
                    {
                    PeripheralStrategy.Write(side, CONF_HFXO_CFG_ADDR, (short)(conf_hfxo_cfg & HFXO_ENABLE_RC_CLOCK));
                    Thread.Sleep(5);
                    PeripheralStrategy.Write(side, CONF_HFXO_CFG_ADDR, (short)(conf_hfxo_cfg & HFXO_RUN_ON_RC_CLOCK));
                    Thread.Sleep(5);
                    }
                    else
                    {
                        ProtectedPeripheralStrategy.Write(side, CONF_HFXO_CFG_ADDR, (short)(conf_hfxo_cfg & HFXO_ENABLE_RC_CLOCK));
                        Thread.Sleep(5);
                        ProtectedPeripheralStrategy.Write(side, CONF_HFXO_CFG_ADDR, (short)(conf_hfxo_cfg & HFXO_RUN_ON_RC_CLOCK));
                        Thread.Sleep(5);
                    }
                }
                catch
                {
                }
            }

            if (Platform.MinorVersion == 0)
            {
                // Pad writes happen only on tape-out 1. If one write throws, the writes after it
                // are skipped.
                if (Platform.TapeOutVersion == 1)
                {
                    try
                    {
                        PeripheralStrategy.Write(side, CONF_PADS_IICM_SCL_CFG_ADDR, PAD_OUTPUT_MAX_STRENGTH_PULLED_DOWN);
                        PeripheralStrategy.Write(side, CONF_PADS_IICM_SDA_CFG_ADDR, PAD_OUTPUT_MAX_STRENGTH_PULLED_DOWN);
                        PeripheralStrategy.Write(side, CONF_PADS_SPIM_SCK_ADDR, PAD_OUTPUT_MAX_STRENGTH_PULLED_DOWN);
                        PeripheralStrategy.Write(side, CONF_PADS_SPIM_CSN1_ADDR, PAD_OUTPUT_MAX_STRENGTH_HI_Z);
                        PeripheralStrategy.Write(side, CONF_PADS_SPIM_MOSI_ADDR, PAD_OUTPUT_MAX_STRENGTH_HI_Z);
                        PeripheralStrategy.Write(side, CONF_PADS_SPIM_MISO_ADDR, PAD_OUTPUT_MAX_STRENGTH_PULLED_DOWN);
                        PeripheralStrategy.Write(side, CONF_PADS_SPIM_SIO3_ADDR, PAD_OUTPUT_MAX_STRENGTH_PULLED_UP);

                        PeripheralStrategy.Write(side, CONF_PADS_GPIO0_ADDR, PAD_GPIO_PULL_UP);
                    }
                    catch
                    {
                    }
               }
            }
       
            // Leaves the bus at slow speed after the reset. Device can't be null here, because the
            // constructor rejects that case.
            Device?.SetI2CSpeed(side, I2CSpeed.SlowMode);
        }

        /// <summary>
        /// Falls back to 0 for a boot type with no jump value, so a Usb boot writes 0 to the test
        /// register.
        /// </summary>
        private static short GetTestRegisterMagicValue(BootType bootType)
        {
            if (!TestRegisterMagicValues.ContainsKey(bootType))
            {
                return TestRegisterDefaultMagicValue;
            }

            return TestRegisterMagicValues[bootType];
        }

        /// <summary>
        /// Used only for messages, so an unknown value gives a fixed text instead of a
        /// KeyNotFoundException.
        /// </summary>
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
