/*
 * Boots a Coyote5 over I2C and reports which mode it is in. Boot resets the chip first. For most
 * types it then checks Xram access, writes a mode-specific value to a test register and starts
 * execution at address 4. For DFU and service it then polls a boot indicator word in Xram until it
 * matches or times out. For OSR it instead writes a peripheral register and copies one PRam
 * instruction. DetectDeviceMode reads the same indicator word. Timeouts come from configuration,
 * falling back to 5000 ms.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace CyveZo.Ratatosk.Communication
{
    #region Bootstrap

    /// <summary>
    /// The strategy used to boot a COYOTE-5 (CERES-3) platform via I2C
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote5Platform), Protocols.I2C)]
    public class I2CCoyote5BootStrategy : BootStrategy
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        readonly I2CCommunicationDevice device;

        /// <summary>
        /// These stay null until first use; the timeout properties fill and cache them on first
        /// read.
        /// </summary>
        private int? defaultBootRunningTimeout = null;
        private int? defaultBootNotHostTimeout = null;

        private const int DefaultBootTimeout = 5000;

        protected int BootRunningTimeout { get { return GetReadBootTimeoutSetting(ref defaultBootRunningTimeout, "C5BootRunningTimeout"); } }
        protected int BootNotHostTimeout { get { return GetReadBootTimeoutSetting( ref defaultBootNotHostTimeout, "C5BootNotHostTimeout" ); } }

        #region Framework states

        /// <summary>
        /// DetectDeviceMode maps each of these three indicator values to a mode, and any other
        /// value to Unknown.
        /// </summary>
        private const short BootIndicatorOsRunning = -0xe1e;
        private const short BootIndicatorDfuMode = -0xe1d;
        private const short BootIndicatorServiceMode = -0xe1c;

        static readonly Dictionary<short, string> BootIndicatorValues = new Dictionary<short, string>
            {
                {BootIndicatorDfuMode, "BootIndicatorDfuMode"},
                {BootIndicatorServiceMode, "BootIndicatorServiceMode"},
                {BootIndicatorOsRunning, "BootIndicatorOsRunning"}
            };

        /// <summary>
        /// Boot types absent here, such as Normal, get TestRegisterDefaultMagicValue (0) written to
        /// the test register.
        /// </summary>
        static readonly Dictionary<BootType, short> TestRegisterMagicValues = new Dictionary<BootType, short>
            {
                {BootType.DfuMode, BootIndicatorDfuMode},
                {BootType.ServiceMode, BootIndicatorServiceMode},
            };

        /// <summary>
        /// Only DfuMode and ServiceMode have an expected indicator. CommonBoot returns early for
        /// Normal before looking a value up here.
        /// </summary>
        static readonly Dictionary<BootType, short> SupportedBootIndicatorValues = new Dictionary<BootType, short>
            {
                {BootType.DfuMode, BootIndicatorDfuMode},
                {BootType.ServiceMode, BootIndicatorServiceMode}
            };

        const short TestRegisterDefaultMagicValue = 0;

        static readonly BootType[] _bootTypesSupported = new[]
            {
                BootType.DfuMode,
                BootType.ServiceMode
            };

        public override IReadOnlyCollection<BootType> SupportedBootTypes
        {
            get { return _bootTypesSupported; }
        }
        #endregion

        #region Private constants

        const int TestRegister = 0x300;

        #endregion

        protected I2CCoyote5XramStrategy xramStrategy;
        protected I2CCoyote5PeripheralStrategy peripheralStrategy;
        protected I2CCoyote5PramStrategy pramStrategy;
        protected readonly Coyote5Platform platform;
        protected I2CCoyote5ExecuteStrategy executeFromAddressStrategy;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="I2CCoyote5BootStrategy"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="platform">The platform.</param>
        public I2CCoyote5BootStrategy(CommunicationDevice device, Platform platform)
            : base(device, platform, true)
        {
            this.device = device as I2CCommunicationDevice;
            this.platform = platform as Coyote5Platform;

            if ( (this.device == null) || (this.platform == null) )
                throw new ArgumentException("Given device or platform is null or wrong type");

            peripheralStrategy = new I2CCoyote5PeripheralStrategy(this.device, this.platform);
            xramStrategy = new I2CCoyote5XramStrategy(this.device, this.platform);
            executeFromAddressStrategy = new I2CCoyote5ExecuteStrategy(this.device);
            pramStrategy = new I2CCoyote5PramStrategy(this.device, this.platform);
        }

        #endregion

        /// <summary>
        /// Called by Boot only after the reset and the Xram write/read check, so the indicator
        /// polled below is known to be accessible.
        /// </summary>
        protected void CommonBoot(BootType bootType, Side side)
        {
            short[] isiReadBuffer = new short[1];

            //   Write value Service- or Dfu mode and execute boot loader
            peripheralStrategy.Write(side, TestRegister, GetTestRegisterMagicValue(bootType));
            executeFromAddressStrategy.ExecuteFromAddress(side, 0x04);

            if (bootType == BootType.Normal)
                return;

            // Wait on correct Boot Loader indicator

            short expectedReplyValue = SupportedBootIndicatorValues[bootType];

            // Boot monitoring
            int bootTimeout = (bootType == BootType.DfuMode) ?
                                                         BootRunningTimeout :
                                                         BootNotHostTimeout;

            DateTime start = DateTime.Now;
            // Up to 10 failed reads are tolerated and the eleventh rethrows. A failed read skips
            // the timeout check, so errors lengthen the wait.
            int commErrorCounter = 10;
            while (true)
            {
                // Polling every 50 ms gives roughly 100 reads within a 5000 ms timeout, fewer once
                // read time is included.
                System.Threading.Thread.Sleep(50);

                // Read BootStatus
                try
                {
                    xramStrategy.Read(side, BootIndicatorAddress, isiReadBuffer, 0, 1);
                }
                catch (CommunicationException)
                {
                    commErrorCounter--;
                    if (commErrorCounter < 0)
                        throw;
                    continue;
                }

                if (isiReadBuffer[0] == expectedReplyValue)
                    break;

                // This check follows the match test, so a matching value read just past the
                // deadline still succeeds. The message names both the expected value and the last
                // value read.
                if ((DateTime.Now - start).TotalMilliseconds > bootTimeout)
                    throw new CommunicationException(side, "Boot timeout: Expected BootIndicator (0x{0:X4}: '{1}') - timed out when it was (0x{2:X4}: '{3}')",
                        expectedReplyValue, BootIndicatorValues[expectedReplyValue], isiReadBuffer[0], GetBootIndicatorValue(isiReadBuffer[0]));
            }
        }

        #region IBootStrategy implementation

        /// <summary>
        /// Boots the specified side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="bootType">Type of the boot.</param>
        public override void Boot(Side side, BootType bootType)
        {
            // Only for tape-out 2. Failures writing the RC oscillator registers are logged at
            // trace level and do not stop the boot.
            if (platform.TapeOutVersion == 2)
            {
                platform.ClearI2CFastMode(device, side);

                // Power up the RC oscillator
                try
                {
                    peripheralStrategy.Write(side, 0x53, 0x0FF0);
                    peripheralStrategy.Write(side, 0x52, 0x7844);
                }
                catch (Exception ex)
                {
                    logger.Trace("I Power up the RC oscillator was failed. Error message:{0}, stacktrace:{1}", ex.Message, ex.StackTrace);
                }
            }

            // Perform a low-level software reset of the Coyote
            Coyote5Platform.ResetCoyote(device, side);
            // Fast mode is cleared again after the reset, and the sleep comes before any Xram
            // access.
            platform.ClearI2CFastMode(device, side);
            System.Threading.Thread.Sleep(50);

            if ( bootType != BootType.Osr )
            {
                // Writing and reading BootIndicatorAddress in Xram to verify access
                short[] isiBuffer = { unchecked((short)0xDEAD) };
                xramStrategy.Write(side, BootIndicatorAddress, isiBuffer, 0, 1);

                short[] isiReadBuffer = new short[1];
                xramStrategy.Read(side, BootIndicatorAddress, isiReadBuffer, 0, 1);
                if ( isiBuffer[0] != isiReadBuffer[0] )
                    throw new CommunicationException("Can't write to bootIndicator");

                CommonBoot( bootType, side );
            }
            else
            {
                // Indicate Osr mode
                const short SpecificInstructionForOsRunning = 0x28;
                peripheralStrategy.Write(side, 0x42,
              SpecificInstructionForOsRunning);

                // Copy the instruction at 0x18 in PRam to 0x3F
                int[] instruction = new int[1];
                pramStrategy.Read(side, 0x18, instruction, 0, instruction.Length);
                pramStrategy.Write(side, 0x3F, instruction, 0, instruction.Length);
            }
            // Osr and Normal skip fast-mode detection. Every boot type ends with the host port at
            // half speed.
            if (bootType == BootType.DfuMode || bootType == BootType.ServiceMode)
            {
                // Use non-DMA access when checking for magic value
                I2CCoyote5CommandBasedStrategy.DetectI2CFastMode(platform, device, side);
            }

            // In Boot monitoring, Host port is set to Half speed
            device.SetI2CSpeed(side, I2CSpeed.Half);
        }

        /// <summary>
        /// Detects the device mode.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public override DetectedMode DetectDeviceMode(Side side)
        {
            // A single read with no retry, so any exception from it reaches the caller.
            short[] isiReadBuffer = new short[1];
            xramStrategy.Read(side, BootIndicatorAddress, isiReadBuffer, 0, 1);

            switch (isiReadBuffer[0])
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

        #endregion

        #region Private methods

        private static short GetTestRegisterMagicValue(BootType bootType)
        {
            // For example, DfuMode yields BootIndicatorDfuMode, while Normal yields 0.
            return !TestRegisterMagicValues.ContainsKey(bootType) ? TestRegisterDefaultMagicValue : TestRegisterMagicValues[bootType];
        }

        private static string GetBootIndicatorValue(short index)
        {
            return !BootIndicatorValues.ContainsKey(index) ? "Unknown BootIndicator value" : BootIndicatorValues[index];
        }

        /// <summary>
        /// Fills the cached field only on the first call. Configuration errors are swallowed, and a
        /// missing settings section leaves 5000. Zero or negative values also fall back to 5000, so
        /// a configured 0 yields 5000.
        /// </summary>
        private static int GetReadBootTimeoutSetting( ref int? settingValue, string index )
        {
            if (!settingValue.HasValue)
            {
                settingValue = DefaultBootTimeout;

                // can be overridden by config
                try
                {
                    var settings = RatatoskConfiguration.TryGetSettings( "CyveZo.Ratatosk.Platforms.I2C" );
                    if (settings != null)
                        settingValue = settings.Value<int>(index);
                }
                catch {}

                // ensure valid value
                if (settingValue <= 0)
                    settingValue = DefaultBootTimeout;
            }

            return settingValue.Value;
        }
        #endregion
    }
    #endregion
}
