/*
 * Boots a Coyote4 ARM part over I2C and reports which mode it reached. Boot resets the part and
 * marks the boot indicator word in XRAM with a known value, which it reads back to prove the
 * mapping. CommonBoot then writes a boot argument to the test register, starts execution at 0x8000
 * and polls the indicator until it shows the status expected for the boot type or a timeout
 * expires. Buffered boots skip the indicator and set several peripheral registers instead.
 * Timeouts are read lazily from configuration, with a 10-second fallback.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The <see cref="I2CCoyote4BootStrategy"/> contains methods for setting the platform up 
    /// in preparation for ASIC firmware download.
    /// </summary>
    [ImplementsCommunicationStrategy(deviceType: typeof(I2CCommunicationDevice), platformType: typeof(Coyote4ArmPlatform), protocols: Protocols.I2CIfx)]
    public class I2CCoyote4BootStrategy : BootStrategy
    {
        /// <summary>
        /// These are the indicator values the poll waits for: the first for an ArmBootloader boot,
        /// the second for a DfuMode boot.
        /// </summary>
        private const short BootIndicatorOsRunning = unchecked((short)0xF1E2);
        private const short BootIndicatorDfuMode = unchecked((short)0xF1E3);

        /// <summary>
        /// These fields are protected and assignable, so a derived strategy can replace the helpers
        /// and tapeoutVersion after this constructor runs.
        /// </summary>
        protected I2CCommunicationDevice device;
        protected I2CCoyote4PeripheralStrategy peripheralStrategy;
        protected I2CCoyote4XramStrategy xramStrategy;
        protected I2CCoyote4ExecuteFromAddressStrategy executeFromAddressStrategy;
        protected int tapeoutVersion;

        /// <summary>
        /// Names indicator values for the boot-timeout message. Values missing from this table are
        /// reported as unknown.
        /// </summary>
        internal static Dictionary<short, string> BootIndicatorValues = new Dictionary<short, string>() {
            {BootIndicatorDfuMode, "BootIndicatorDFUMode"},
            {BootIndicatorOsRunning, "BootIndicatorOsRunning"},
            {0x00C4, "BootIndicatorC4Mck"},
            {0x00F0, "BootIndicatorMCRC"},
            {0x350C, "BootIndicatorInit"},
            {0x7001, "BootIndicatorIdle"},
            {0x7002, "BootIndicatorTesting"},
            {0x7004, "BootIndicatorHostIO"},
            {unchecked((short)0x8028), "BootIndicatorTlLibInit"}
        };

        private static readonly BootType[] _bootTypesSupported = {BootType.Normal, BootType.ArmBootloader, BootType.Timeout, BootType.DfuMode};

        public override IReadOnlyCollection<BootType> SupportedBootTypes => _bootTypesSupported;

        /// <summary>
        /// The address in xram of the boot indicator register. This decides if coyote is in boot mode, normal mode or dfu mode
        /// </summary>
        protected override int BootIndicatorAddress
        {
            // Tapeout 412 keeps the indicator at 0x0000, and every other tapeout uses 0x40. The
            // constructor sets 413, so the default address is 0x40.
            get { return tapeoutVersion == 412 ? 0x0000 : 0x40; }
        }

        private static string GetBootIndicatorValue(short index)
        {
            if (!BootIndicatorValues.ContainsKey(index))
            {
                return "Unknown BootIndicator value";
            }
            return BootIndicatorValues[index];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="I2CCoyote4BootStrategy"/> class.
        /// </summary>
        /// <param name="device">The platform.</param>
        public I2CCoyote4BootStrategy(CommunicationDevice device) : base(device)
        {
            this.device = (I2CCommunicationDevice)device;
            peripheralStrategy = new I2CCoyote4PeripheralStrategy(this.device);
            xramStrategy = new I2CCoyote4XramStrategy(this.device);
            executeFromAddressStrategy = new I2CCoyote4ExecuteFromAddressStrategy(this.device);
            tapeoutVersion = 413;
        }

        protected void CommonBoot(BootType bootType, Side side)
        {
            var bootRunStatus = new short[1];
            short waitingBootStatus;

            switch (bootType)
            {
                case BootType.ArmBootloader:
                    waitingBootStatus = BootIndicatorOsRunning;
                    break;

                case BootType.DfuMode:
                    waitingBootStatus = BootIndicatorDfuMode;
                    break;

                default:
                    // This value is not in BootIndicatorValues, so the timeout message below
                    // reports it as an unknown BootIndicator value.
                    waitingBootStatus = (short)0x11E2;
                    break;
            }

            // Only an ArmBootloader boot uses BootRunningTimeout; DfuMode, Normal and any other
            // type use BootNotHostTimeout.
            int totalTimeout = bootType == BootType.ArmBootloader ? this.BootRunningTimeout : this.BootNotHostTimeout;

            const short bootArgument = unchecked((short)0xabcd);
            const short bootArgumentNotUsed = unchecked((short)0);
            // 0xabcd is written to the test register only for ArmBootloader; every other boot type
            // writes 0.
            short bootArgumentValue = bootType == BootType.ArmBootloader ? bootArgument : bootArgumentNotUsed;
            peripheralStrategy.Write(side, CommonCoyote4Constants.TestRegister, bootArgumentValue);

            // The argument is already in place when execution starts at 0x8000.
            executeFromAddressStrategy.ExecuteFromAddress(side, 0x8000);

            if (bootType == BootType.Timeout)
            {
                //do not poll on the timeout boot
                return;
            }

            var started = DateTime.Now;

            // Retries are counted over the whole poll, not consecutively, so the 11th
            // CommunicationException is rethrown. A failed read skips the timeout check, which
            // means a part that never answers stops through this limit after about 11 polls of at
            // least 50 ms each.
            int retriesLeft = 10;
            while (true)
            {
                // Every poll waits 50 ms first, including the first one after execution starts.
                Thread.Sleep(50);
                try
                {
                    xramStrategy.Read(side, BootIndicatorAddress, bootRunStatus, 0, 1);
                }
                catch (CommunicationException)
                {
                    retriesLeft--;
                    if (retriesLeft < 0)
                    {
                        throw;
                    }

                    continue;
                }

                if (bootRunStatus[0] == waitingBootStatus)
                {
                    break;
                }

                // Elapsed time is counted from just after execution started. With the 10-second
                // fallback, the loop gives up on the first successful read after 10000 ms that
                // still shows no match.
                if ((DateTime.Now - started).TotalMilliseconds > totalTimeout)
                {
                    throw new CommunicationException(side, "Boot timeout: Expected BootIndicator (0x{0:X4}: '{1}') - timed out when it was (0x{2:X4}: '{3}')",
                        waitingBootStatus, GetBootIndicatorValue(waitingBootStatus), bootRunStatus[0], GetBootIndicatorValue(bootRunStatus[0]));
                }
            }
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void Boot(Side side, BootType bootType)
        {
            // The reset and a 50 ms pause come before any other access, for every boot type.
            Coyote4ArmPlatform.ResetCoyote(device, side);
            Thread.Sleep(50);

            if (bootType != BootType.Buffered)
            {
                short[] writeBuffer = new short[] { unchecked((short)0xDEAD) };
                // 0xDEAD differs from every status CommonBoot waits for, so a status left by an
                // earlier boot cannot end the poll early.
                xramStrategy.Write(side, BootIndicatorAddress, writeBuffer, 0, 1);

                //Check that the mapping is correct
                short[] readBack = new short[1];
                xramStrategy.Read(side, BootIndicatorAddress, readBack, 0, 1);

                // If the read-back differs, the boot stops before any boot argument is written or
                // execution starts.
                if (writeBuffer[0] != readBack[0])
                {
                    throw new CommunicationException("Can't write to bootIndicator");
                }

                CommonBoot(bootType, side);
            }
            else
            {
                // As the host signalizes to start buffered mode, no boot indicator to check after run from seconday boot
                peripheralStrategy.Write(side, 0x50, (short)0);
                peripheralStrategy.Write(side, CommonCoyote4Constants.SpiNpWaitStateReg, (short)1);
                peripheralStrategy.Write(side, CommonCoyote4Constants.SpiAddressModeReg, (short)1);
                peripheralStrategy.Write(side, CommonCoyote4Constants.SpiLineSpeedReg, (short)1);
            }

            // Both branches leave the bus at Fast35 when Boot returns normally.
            device.SetI2CSpeed(side, I2CSpeed.Fast35);
        }

        public override DetectedMode DetectDeviceMode(Side side)
        {
            var bootRunStatus = new short[1];
            xramStrategy.Read(side, BootIndicatorAddress, bootRunStatus, 0, 1);
            // Only the OS-running and DFU values are recognised. Any other value, including the
            // 0xDEAD written by Boot, gives Unknown.
            switch (bootRunStatus[0])
            {
                case BootIndicatorOsRunning :
                    return DetectedMode.Normal;
                case BootIndicatorDfuMode :
                    return DetectedMode.Dfu;
            }

            return DetectedMode.Unknown;
        }

        /// <summary>
        /// Downloads the instruction.
        /// </summary>
        /// <param name="side">The side that the download should happen on.</param>
        /// <param name="address">The address in XRAM.</param>
        /// <param name="instruction">The instruction to download.</param>
        /// <remarks>
        /// This method is used to download boot code into Xram.
        /// </remarks>
        protected void DownloadInstruction(Side side, int address, uint instruction)
        {
            using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
            {
                // Five 3-byte messages to 0x28 each carry a lead byte (0x3, 0x2, 0x4, 0x2, 0x5)
                // and two data bytes. The address is cut to 16 bits and the instruction is split
                // into its low and high halves, so address 0x27 with instruction 0x804B000E sends
                // 03 27 00, 02 0E 00, 04 00 00, 02 4B 80, 05 00 00.
                var sendBuffer = new byte[]
                                     {
                                         0x3,
                                         (byte) address,
                                         (byte) (address >> 8),
                                         0x2,
                                         (byte) instruction,
                                         (byte) (instruction >> 8),
                                         0x4,
                                         0x0,
                                         0x0,
                                         0x2,
                                         (byte) (instruction >> 16),
                                         (byte) (instruction >> 24),
                                         0x5,
                                         0x0,
                                         0x0
                                     };

                batch.Send(0x28, sendBuffer, 0, 3);
                batch.Send(0x28, sendBuffer, 3, 3);
                batch.Send(0x28, sendBuffer, 6, 3);
                batch.Send(0x28, sendBuffer, 9, 3);
                batch.Send(0x28, sendBuffer, 12, 3);

                batch.Execute();
            }
        }

        protected int BootRunningTimeout
        {
            get
            {
                // -1 marks an unread value. ReadSettings always leaves both timeouts positive, so
                // settings are read once per instance.
                if (defaultBootRunningTimeout == -1)
                {
                    ReadSettings();
                }
                return defaultBootRunningTimeout;
            }
        }
        protected int BootNotHostTimeout
        {
            get
            {
                if (defaultBootNotHostTimeout == -1)
                {
                    ReadSettings();
                }
                return defaultBootNotHostTimeout;
            }
        }
        private int defaultBootRunningTimeout = -1;

        private int defaultBootNotHostTimeout = -1;
        private void ReadSettings()
        {
            try
            {
                // Exceptions here are swallowed. A null section, an exception before a value is
                // assigned, or a value of zero or less each make the affected timeout fall back to
                // 10000 ms.
                var config = RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Platforms.I2C");
                if (config != null)
                {
                    defaultBootRunningTimeout = config.Value<int>("C4BootRunningTimeout");
                    defaultBootNotHostTimeout = config.Value<int>("C4BootNotHostTimeout");
                }
            }
            catch { }
            if(defaultBootRunningTimeout <= 0)
            {
                defaultBootRunningTimeout = 10 * 1000; // 10 seconds
            }
            if(defaultBootNotHostTimeout <= 0)
            {
                defaultBootNotHostTimeout = 10 * 1000; // 10 seconds
            }
        }

    }
}
