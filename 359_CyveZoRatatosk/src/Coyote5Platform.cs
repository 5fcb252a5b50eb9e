using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using NLog;

namespace CyveZo.Ratatosk
{
    using CyveZo.Ratatosk.Common;
    using CyveZo.Ratatosk.Communication;

    /// <summary>
    /// Platform description for C5 chips, with their ISI and host I2C command codes and flash sizes
    /// known only once flash info has been read.
    /// </summary>
    public class Coyote5Platform : Platform, IPlatformCommon
    {
        #region Static properties and fields
        /// <summary>
        /// The I2C address of the AD4 chip, or PMAD for C5.
        /// </summary>
        public const byte AD4ChipI2CAddress = 0x2B;
        public const byte HostI2CAddress = 0x28;
        public const byte ResetI2CAddress = 0x00;
        public const byte SwitchI2CAddress = 0x2F;
        public const byte PullTypeRegisterAddress = 0x42;
        #region PMAD constant strings (for ISI-communication)
        public const byte ISISetR1 = 0x19;
        public const byte ISIBootC5 = 0x04;
        public const byte ISIGetR1 = 0x05;
        public const byte ISISaveR1InR2 = 0x06;
        public const byte ISIR1ShiftLeft16 = 0x07;
        public const byte ISIR1ShiftRight16 = 0x08;
        public const byte ISIMoveR1toI20 = 0x09;
        public const byte ISISetR1toR1orR2 = 0x0A;
        public const byte ISISetPmem = 11;
        public const byte ISIGetPmem = 12;
        public const byte ISISetXmem = 13;
        public const byte ISIGetXmem = 14;
        public const byte ISISetYmem = 15;
        public const byte ISIGetYmem = 16;
        public const byte ISISetR0PerFromR1 = 17;
        public const byte ISIGetR0PerToR1 = 18;
        public const byte ISISetR0 = 19;
        public const byte ISIExecuteFromI20 = 20;
        public const byte ISISetLowAddr = 21;
        public const byte ISISetHighAddr = 22;
        public const byte ISISelectFunction = 23;
        public const byte ISIExecuteFunction = 24;

        #endregion
        /// <summary>
        /// Write functions
        /// </summary>
        public const short Write24XmemISIFunction = 0;
        public const short WriteXmemISIFunction = 1;
        public const short Write24YmemISIFunction = 2;
        public const short WriteYmemISIFunction = 3;
        public const short WritePmemISIFunction = 4;
        public const short WritePerISIFunction = 5;
        /// <summary>
        /// Read functions
        /// </summary>
        public const short Read24XmemISIFunction = 6;
        public const short ReadXmemISIFunction = 7;
        public const short Read24YmemISIFunction = 8;
        public const short ReadYmemISIFunction = 9;
        public const short ReadPmemISIFunction = 10;
        public const short ReadPerISIFunction = 11;
        /// <summary>
        /// The two same-peripheral functions come after the read functions and do not follow the
        /// read/write split.
        /// </summary>
        public const short ReadSamePerISIFunction = 12;
        public const short WriteSamePerISIFunction = 13;
        public const int C5FlashPageSize = 4096;

        #region I2C constants (for host i2c communication)
        private const int SmallestHostI2CMaxMessageSize = 32;

        public const byte HostI2CBufAddress = 0x25;

        //to read/write on host i2c:
        public const int HostI2CCmdWriteHeaderSize = 6;
        public const int HostI2CCmdReadHeaderSize = 2;

        public const byte CmdRead = (byte)'B';
        public const byte CmdWrite = (byte)'R';
        public const byte CmdRead24 = (byte)'C';
        public const byte CmdWrite24 = (byte)'S';
        public const byte CmdXmem = (byte)'!';
        public const byte CmdYmem = (byte)'"';
        public const byte CmdFlashReadModify = (byte)'#';
        public const byte CmdFlashCommit = (byte)'$';
        public const byte CmdPmem = 0x20;
        public const byte CmdPeripheral = (byte)'*';
        public const byte CmdMaxMsgSize = (byte)')';
        public const byte CmdAcknowledge = 2;
        #endregion
        #endregion

        #region Internal properties
        internal bool ShouldUseDebug { get; private set; }

        #endregion
        #region Public properties
        /// <summary>
        /// The flash info this platform is running.
        /// Can be lazy even on running DSP, use <see cref="UpdateFlashInfo(IFlashInfoCommon)"/> explicitly to update.
        /// </summary>
        public new IFlashInfoC5 FlashInfo
        {
            get { return base.FlashInfo as IFlashInfoC5; }
            protected set { base.FlashInfo = value; }
        }
        /// <summary>
        /// The max message size that the platform has discovered.
        /// 0 if not specified, i.e. the platform may be running at "normal" I2C speed.
        /// </summary>
        public int HostI2CMaxMessageSize { get; internal set; }

        /// <summary>
        /// Fast mode counts as supported only once a max message size of at least 32 bytes has been
        /// found; 0 means none was found.
        /// </summary>
        public override bool IsI2CFastModeSupported { get { return HostI2CMaxMessageSize >= SmallestHostI2CMaxMessageSize; } }

        /// <summary>
        /// Static delegate for property
        /// </summary>
        public static IEnumerable<MemorySpace> StaticMemorySpaces { get { return memorySpaces; } }

        /// <summary>
        /// Static delegate for property
        /// </summary>
        public static IEnumerable<RegisterSpace> StaticRegisterSpaces { get { return registerSpaces; } }

        private static readonly MemorySpace[] memorySpaces =
        {
            new MemorySpace("Pram", 4),
            new MemorySpace("Nvram", 1),
            new MemorySpace("Xram", 2),
            new MemorySpace("Xram24", 3),
            new MemorySpace("Yram", 2),
            new MemorySpace("Yram24", 3),
            new MemorySpace("Xyram", 4),
            new MemorySpace("Xyram48", 6),
            new MemorySpace("RadioRam8", 1),
            new MemorySpace("RadioRam16", 2),
            new MemorySpace("RadioRam32", 4)
        };

        private static readonly RegisterSpace[] registerSpaces =
        {
            new RegisterSpace("Peripheral", 2),
            new RegisterSpace("AnalogChip", 2),
            new RegisterSpace("NP", 2)
        };
        /// <summary>
        /// Returns a collection of all the available monitors to the current platform.
        /// </summary>
        public override ReadOnlyCollection<PlatformMonitorTypes> AvailableMonitorTypes { get { return availableMonitorTypes; } }
        private static readonly ReadOnlyCollection<PlatformMonitorTypes> availableMonitorTypes = new ReadOnlyCollection<PlatformMonitorTypes>(
            new[] {
                PlatformMonitorTypes.C5 });
        /// <summary>
        /// Returns a collection containing all the sizes of SPI flash memory supported by this platform.
        /// </summary>
        public override ReadOnlyCollection<int> SupportedFlashSizes { get { return supportedFlashSizes; } }
        private static readonly ReadOnlyCollection<int> supportedFlashSizes = new ReadOnlyCollection<int>(new[] { 512 * 1024, 1024 * 1024, 2048 * 1024 });

        public int PageProgramSize { get; protected set; }

        #endregion Public properties

        /// <summary>
        /// Constructor that creates a new platform instance.
        /// </summary>
        public Coyote5Platform()
            : base("C5", 0xFF, ProcessorType.ProcessorC6, memorySpaces, registerSpaces)
        {
            FlashPageSize = C5FlashPageSize; // this is also the size of NVRAM page, min 4k
            // A flash size of 0 stays until flash info sets it, so nothing is written to flash
            // whose size is unknown.
            FlashSize = 0; // defaults to 0 if not set externally. must set explictly FlashSize externally to prevent tools trying to write to non-existing flash (or too small flash)

            ReadSettings();
        }

        /// <summary>
        /// Creates a new platform for the specified version.
        /// </summary>
        internal Coyote5Platform(byte version, byte tapeOutVersion)
            : base(string.Format(CultureInfo.InvariantCulture, "C{0}.{1}", version >> 4, version & 0xF), tapeOutVersion, ProcessorType.ProcessorC6, memorySpaces, registerSpaces)
        {
            FlashPageSize = C5FlashPageSize; // this is also the size of NVRAM page, min 4k
            FlashSize = 0; // defaults to 0 if not set externally. must set explictly FlashSize externally to prevent tools trying to write to non-existing flash (or too small flash)

            ReadSettings();
        }

        #region Public methods

        /// <summary>
        /// Read the DSP milestone version from the coyote.
        /// If I2C communication is successful, but cannot detect which version of milestone is running,
        /// a zero is returned.
        /// </summary>
        /// <returns>
        /// The dsp milestone version currently running on the device, or 0 if unknown.
        /// </returns>
        /// <param name="side">
        /// The side to read.
        /// </param>
        public static short ReadVersion(I2CCommunicationDevice device, Side side)
        {
            // Same read as the C4 ARM version, with the result cast to short in the same way.
            if (device == null) throw new ArgumentNullException("device");
            using (var batch = new I2CCommunicationDeviceBatch(device, side))
            {
                byte[] data = { 0x00, 0x8C };
                batch.Send(SwitchI2CAddress, data, 0, 2);
                batch.Receive(SwitchI2CAddress, data);
                batch.Execute();

                return (short)ExConversions.ByteArray2Ushort(data);
            }
        }

        /// <summary>
        /// Attempts to reset Coyote/Naida according to Coyote/Naida patching project status report
        /// procedure 4.2
        /// Coyote might also be connected to TestManager so block on exception to not propagate an exception
        /// for a communications call that has no effect on the later communications to Coyote
        /// </summary>
        /// <param name="device"></param>
        /// <param name="side"></param>
        public static void ResetCoyote(I2CCommunicationDevice device, Side side)
        {
            if (device == null) throw new ArgumentNullException("device");
            // Unlike the C4 ARM version this tries only once and logs a missing acknowledge
            // without retrying.
            device.SetI2CSpeed(side, I2CSpeed.ClassicSpeed);
            try
            {
                device.Send(side, SwitchI2CAddress, 0x08);
            }
            catch (CommunicationException communicationExcep)
            {
                logger.Trace("I no acknowledge is received after the command to reset. Message:{0}, stacktrace:{1}", communicationExcep.Message, communicationExcep.StackTrace);
            }
        }

        /// <summary>
        /// Updates the flashinfo with the given flashinfo (if empty)
        /// </summary>
        public void UpdateFlashInfo(IFlashInfoC5 flashInfo)
        {
            UpdateFlashInfo((IFlashInfoCommon)flashInfo);
        }

        public void UpdateFlashInfo(IFlashInfoCommon flashInfo)
        {
            // A null argument leaves all flash fields as they are.
            if (flashInfo == null) return;

            // The cast gives null when the object is not a FlashInfoC5, but the size fields are
            // still copied from the argument.
            FlashInfo = flashInfo as FlashInfoC5; //already synced, changed by reference
            FlashPageSize = flashInfo.SectorSize;
            FlashSize = flashInfo.FlashSize;
            PageProgramSize = flashInfo.PageSize;
            FlashWriteProtectedStart = flashInfo.WriteProtectedFlashStart;
            FlashWriteProtectedEnd = flashInfo.WriteProtectedFlashEnd;

        }



        protected internal override void UpdatePlatform(Side side, LolaInfo info)
        {
            if (info == null) return;

            // This local hides the FlashInfo property, so the platform's flash info itself stays
            // unchanged here.
            var FlashInfo = info.GetMemoryInfo(LolaConstants.Flash);

            if (FlashInfo.PageSize <= 0)
            {
                throw new PlatformException(side, string.Format("The given flash info has an illegal flash page size: {0}", FlashInfo.PageSize));
            }

            // The total size is checked against int.MaxValue before the cast below so that the
            // stored size cannot wrap.
            if (FlashInfo.TotalSize > int.MaxValue || FlashInfo.TotalSize <= 0)
            {
                throw new PlatformException(side, string.Format("The given flash info has an illegal flash size: {0}", FlashInfo.TotalSize));
            }

            FlashPageSize = (int)FlashInfo.PageSize;
            FlashSize = (int)FlashInfo.TotalSize;
        }



        #region Validating

        /// <summary>
        ///     Tells whether this platform is compatible with another platform.
        /// </summary>
        /// <param name="other">The platform to match this one with.</param>
        /// <returns>Whether the specified platform is compatible with this one.</returns>
        public override bool IsCompatible(Platform other)
        {
            return IsCompatible((IPlatform)other);
        }

        public override bool IsCompatible(IPlatform other)
        {
            if (other == null) throw new ArgumentNullException("other");
            // The other side must use the same page size and have at least as much flash, e.g. 1
            // MB against a 512 KB platform passes.
            return base.IsCompatible(other) && other.FlashPageSize == FlashPageSize && other.FlashSize >= FlashSize;
        }

        #endregion


        #endregion

        #region Private methods

        /// <summary>
        /// The message size is cleared before the speed change, so fast mode is reported off even
        /// when device is null.
        /// </summary>
        public void ClearI2CFastMode(I2CCommunicationDevice device, Side side = Side.Both)
        {
            HostI2CMaxMessageSize = 0;
            device?.SetI2CSpeed(side, I2CSpeed.NormalSpeed);
        }

        /// <summary>
        /// Read the settings from the configuration
        /// </summary>
        private void ReadSettings()
        {
            // Defaults to false when the setting is absent.
            ShouldUseDebug = RatatoskConfiguration.TryGetSetting<bool>("CyveZo.Ratatosk.Platforms", "C5SuperDebug", false);

        }
        #endregion

        #region Private fields
        private static readonly Logger logger = LogManager.GetLogger("Ratatosk.Communication");
        #endregion
    }
}
