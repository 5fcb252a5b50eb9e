/*
 * Describes the Coyote6 processor platform for the rest of the library: it holds I2C bus
 * addresses, ISI command and function codes and Host I2C command bytes, and hands fixed memory and
 * register space tables to the Platform base class. Every constructor reads boot timeouts and a
 * debug flag from the platform settings and starts the flash page size at 4096 bytes.
 * UpdateFlashInfo and UpdatePlatform later overwrite that flash geometry. Two static helpers talk
 * directly to the switch address on an I2C device: one reads a 16-bit version and one sends a
 * reset byte. Compatibility demands an equal page size and at least as much flash.
 */
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Common;
using CyveZo.Ratatosk.Coyote6Strategies;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;

namespace CyveZo.Ratatosk
{
    public class Coyote6Platform : Platform, IPlatformCommon
    {
        #region Constants

        public const byte AD4ChipI2CAddress = 0x2B;

        public const byte HostI2CAddress = 0x28;

        public const byte ResetI2CAddress = 0x00;

        public const byte SwitchI2CAddress = 0x2F;

        public const byte PullTypeRegisterAddress = 0x42;

        #region ISI Commands

        public const byte ISISetR1 = 0x19;

        public const byte ISIBootC6 = 0x04;

        public const byte ISIGetR1 = 0x05;

        public const byte ISISaveR1InR2 = 0x06;

        public const byte ISIR1ShiftLeft16 = 0x07;

        public const byte ISIR1ShiftRight16 = 0x08;

        public const byte ISIMoveR1toI20 = 0x09;

        public const byte ISISetR1toR1orR2 = 0x0A;

        public const byte ISISetPmem = 0x0B;

        public const byte ISIGetPmem = 0x0C;

        public const byte ISISetXmem = 0x0D;

        public const byte ISIGetXmem = 0x0E;

        public const byte ISISetYmem = 0x0F;

        public const byte ISIGetYmem = 0x10;

        public const byte ISISetR0PerFromR1 = 0x11;

        public const byte ISIGetR0PerToR1 = 0x12;

        public const byte ISISetR0 = 0x13;

        public const byte ISIExecuteFromI20 = 0x14;

        public const byte ISISetLowAddr = 0x15;

        public const byte ISISetHighAddr = 0x16;

        public const byte ISISelectFunction = 0x17;

        public const byte ISIExecuteFunction = 0x18;

        #endregion

        #region ISI Function ID

        public const short Write24XmemISIFunction = 0x0000;

        public const short WriteXmemISIFunction = 0x0001;

        public const short Write24YmemISIFunction = 0x0002;

        public const short WriteYmemISIFunction = 0x0003;

        public const short WritePmemISIFunction = 0x0004;

        public const short WritePerISIFunction = 0x0005;

        public const short Read24XmemISIFunction = 0x0006;

        public const short ReadXmemISIFunction = 0x0007;

        public const short Read24YmemISIFunction = 0x0008;

        public const short ReadYmemISIFunction = 0x0009;

        public const short ReadPmemISIFunction = 0x000A;

        public const short ReadPerISIFunction = 0x000B;

        public const short ReadSamePerISIFunction = 0x000C;

        public const short WriteSamePerISIFunction = 0x000D;

        #endregion

        public const int C6FlashPageSize = 4096;

        public const byte PdcI2CAddress = 0x1A;

        public const byte HFXO0Address = 0x5A;

        #region Host I2C Bus Constants

        public const byte HostI2CBufAddress = 0x25;

        /// <summary>
        /// Threshold for IsI2CFastModeSupported: a HostI2CMaxMessageSize of 0x20 (32) or more
        /// counts as fast-mode capable. Anything smaller does not, including the 0 that
        /// ClearI2CFastMode sets.
        /// </summary>
        private const int SmallestHostI2CMaxMessageSize = 0x20;

        /// <summary>
        /// The size of the command overhead for the Host I2C write commands (header) in bytes.
        /// </summary>
        public const int HostI2CCmdWriteHeaderSize = 6;

        /// <summary>
        /// The size of the command overhead for the Host I2C read commands (header) in bytes.
        /// </summary>
        public const int HostI2CCmdReadHeaderSize = 2;



        // Set of Host I2C Commands

        public const byte CmdRead = 0x42;

        public const byte CmdWrite = 0x52;

        public const byte CmdRead24 = 0x43;

        public const byte CmdWrite24 = 0x53;

        public const byte CmdXmem = 0x21;

        public const byte CmdYmem = 0x22;

        public const byte CmdFlashReadModify = 0x23;

        public const byte CmdFlashCommit = 0x24;

        public const byte CmdPmem = 0x20;

        public const byte CmdPeripheral = 0x2A;

        public const byte CmdMaxMsgSize = 0x29;

        public const byte CmdAcknowledge = 0x02;

        public const byte CmdEnableLdo = 0x2B;

        #endregion 

        #endregion

        #region Read-only Static Fields

        /// <summary>
        /// Shared by every instance and passed to the base class. The protected constructor builds
        /// a new array with one custom space appended after these, so this array itself stays
        /// unchanged.
        /// </summary>
        static readonly MemorySpace[] memorySpaces = new[]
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

        public static IEnumerable<MemorySpace> StaticMemorySpaces
        {
            get { return Coyote6Platform.memorySpaces; }
        }

        /// <summary>
        /// Every constructor passes this same register table to the base class; unlike the memory
        /// spaces, it has no variant with extra entries.
        /// </summary>
        static readonly RegisterSpace[] registerSpaces = new[]
	    {
            new RegisterSpace("Peripheral", 2),
            new RegisterSpace("AnalogChip", 2),
            new RegisterSpace("DebugControl", 1)
        };

        public static IEnumerable<RegisterSpace> StaticRegisterSpaces
        {
            get { return registerSpaces; }
        }

        static readonly ReadOnlyCollection<PlatformMonitorTypes> availableMonitorTypes = new ReadOnlyCollection<PlatformMonitorTypes>(
            new[] { PlatformMonitorTypes.FitterComplete });

        public override ReadOnlyCollection<PlatformMonitorTypes> AvailableMonitorTypes
        {
            get { return Coyote6Platform.availableMonitorTypes; }
        }

        /// <summary>
        /// 0x80000, 0x100000 and 0x200000 bytes are 512 KiB, 1 MiB and 2 MiB.
        /// </summary>
        static readonly ReadOnlyCollection<int> supportedFlashSizes = new ReadOnlyCollection<int>(
            new[] { 0x80000, 0x100000, 0x200000 });

        public override ReadOnlyCollection<int> SupportedFlashSizes
        {
            get { return Coyote6Platform.supportedFlashSizes; }
        }

        #endregion

        #region Read/Private-write Properties

        /// <summary>
        /// Hides the base FlashInfo with the C6 interface. The getter yields null whenever the
        /// stored base value does not implement IFlashInfoC6, and the setter writes straight
        /// through to base.FlashInfo, null included.
        /// </summary>
        public new IFlashInfoC6 FlashInfo
        {
            get { return base.FlashInfo as IFlashInfoC6; }
            protected set { base.FlashInfo = (IFlashInfo)value; }
        }

        internal bool ShouldUseDebug { get; private set; }

        internal int DefaultBootRunningTimeout { get; private set; }

        internal int DefaultBootNotHostTimeout { get; private set; }

        /// <summary>
        /// Stays at the int default 0 until assigned elsewhere in the assembly, so a fresh platform
        /// does not report fast mode.
        /// </summary>
        public int HostI2CMaxMessageSize { get; internal set; }

        /// <inheritdoc/>
        public override bool IsI2CFastModeSupported => HostI2CMaxMessageSize >= SmallestHostI2CMaxMessageSize;

        #endregion

        #region Read-only Primary Properties

        /// <summary>
        /// The page program size of the flash (in bytes).
        /// </summary>
        public int PageProgramSize { get; protected set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Coyote6Platform"/> class.
        /// </summary>
        public Coyote6Platform()
            : base("C6", 0xFF, ProcessorType.Coyote6, memorySpaces, registerSpaces)
        {
            ReadSettings();

            // Starting value only: UpdateFlashInfo replaces it with the sector size and
            // UpdatePlatform with the flash page size from the Lola info.
            FlashPageSize = C6FlashPageSize;  // C6 flash pages are fixed length.
        }

        internal Coyote6Platform(byte version, byte tapeOutVersion)
            : this(version, tapeOutVersion, memorySpaces)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Coyote6Platform"/> class.
        /// </summary>
        /// <param name="ms">A custom <see cref="MemorySpace"/> that will be appended to the static ones.</param>
        protected Coyote6Platform(MemorySpace ms)
            : this(0x60, 0xFF, memorySpaces.Concat(new[] { ms }).ToArray())
        {
        }

        /// <summary>
        /// Builds the platform name from the two nibbles of the version byte: 0x60 gives "C6.0" and
        /// 0x61 gives "C6.1". The public constructor instead uses the fixed name "C6" with tape-out
        /// version 0xFF; both read settings and set the 4096-byte page size.
        /// </summary>
        private Coyote6Platform(byte version, byte tapeOutVersion, ICollection<MemorySpace> ms)
            : base(string.Format(CultureInfo.InvariantCulture, "C{0}.{1}", version >> 4, version & 0x0F), tapeOutVersion,
                  ProcessorType.Coyote6, ms, registerSpaces)
        {
            ReadSettings();

            FlashPageSize = C6FlashPageSize;  // C6 flash pages are fixed length.
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Reads the hardware version from C6.
        /// </summary>
        /// <param name="device">The device to read from.</param>
        /// <param name="side">The side.</param>
        /// <returns>The version number.</returns>
        public static short ReadVersion(I2CCommunicationDevice device, Side side)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            using (var batch = new I2CCommunicationDeviceBatch(device, side))
            {
                // The same two-byte array is sent as the request and then named as the receive
                // buffer, so after Execute it holds the reply instead of the request.
                var versionReadBuffer = new byte[] { 0x00, 0x8C }; // MSB, LSB

                batch.Send(Coyote6Platform.SwitchI2CAddress, versionReadBuffer, 0, 2);
                batch.Receive(Coyote6Platform.SwitchI2CAddress, versionReadBuffer);

                // Execute must be called before accessing the response
                batch.Execute();

                // The two received bytes form an unsigned 16-bit value that is then cast to short,
                // so replies of 0x8000 and above come back negative.
                short version = (short)ExConversions.ByteArray2Ushort(versionReadBuffer);

                return version;
            }
        }

        /// <summary>
        /// Resets the coyote.
        /// </summary>
        /// <param name="device">The device for which to reset the Coyote 6.</param>
        /// <param name="side">The side.</param>
        public static void ResetCoyote(I2CCommunicationDevice device, Side side)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // The bus is lowered to 100 kHz before the reset byte and is not restored afterwards;
            // callers that need another speed must set it again.
            device.SetI2CSpeed(side, I2CSpeed.Speed100Khz);

            // A CommunicationException from the send is swallowed, so the call returns normally
            // even if the write fails on the bus. Other exception types still propagate.
            try
            {
                device.Send(side, Coyote6Platform.SwitchI2CAddress, new byte[] { 0x08 });
            }
            catch (CommunicationException)
            {
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the FlashInfo property.
        /// </summary>
        /// <param name="flashInfo">The flash info to set</param>
        public void UpdateFlashInfo(IFlashInfoC6 flashInfo)
        {
            // Forwards through an as-cast. An argument that does not also implement
            // IFlashInfoCommon arrives as null, and the other overload then returns without
            // changing anything.
            UpdateFlashInfo(flashInfo as IFlashInfoCommon);
        }

        #endregion

        /// <summary>
        /// Updates the flash info. If null, nothing happens.
        /// </summary>
        /// <param name="flashInfo">The flash info.</param>
        public void UpdateFlashInfo(IFlashInfoCommon flashInfo)
        {
            if (flashInfo == null)
            {
                return;
            }

            // The sizes and write-protect bounds are copied from the common interface first. The
            // final line then assigns FlashInfo again through the C6 property, so base.FlashInfo
            // ends as the same instance when it is a FlashInfoC6 and as null otherwise.
            base.FlashInfo = (IFlashInfo)flashInfo;
            FlashPageSize = flashInfo.SectorSize;
            FlashSize = flashInfo.FlashSize;
            PageProgramSize = flashInfo.PageSize;
            FlashWriteProtectedStart = flashInfo.WriteProtectedFlashStart;
            FlashWriteProtectedEnd = flashInfo.WriteProtectedFlashEnd;
            FlashInfo = flashInfo as FlashInfoC6; // FlashInfo = null if downcast is unsuccessful, as expected.
        }

        #region Overridden Methods

        /// <inheritdoc/>
        protected internal override void UpdatePlatform(Side side, LolaInfo info)
        {
            if (null == info)
            {
                return;
            }

            var flash = info.GetMemoryInfo(LolaConstants.Flash);

            // Both sizes are checked before the narrowing casts below. A page size of 0 or less
            // fails. TotalSize must lie between 1 and int.MaxValue, so a larger value is rejected
            // instead of wrapping negative in the int cast.
            if (flash.PageSize <= 0)
            {
                throw new PlatformException(side, string.Format("The given flash info has an illegal flash page size: {0}", flash.PageSize));
            }

            if ((flash.TotalSize > int.MaxValue) || (flash.TotalSize <= 0))
            {
                throw new PlatformException(side, string.Format("The given flash info has an illegal flash size: {0}", flash.TotalSize));
            }

            FlashPageSize = (int)flash.PageSize;
            FlashSize = (int)flash.TotalSize;
        }

        /// <summary>
        /// Drops the message size to 0, which makes IsI2CFastModeSupported false, and sets the bus
        /// to 400 kHz on the given side (Both by default). With a null device only the size is
        /// cleared.
        /// </summary>
        public void ClearI2CFastMode(I2CCommunicationDevice device, Side side = Side.Both)
        {
            HostI2CMaxMessageSize = 0;
            device?.SetI2CSpeed(side, I2CSpeed.Speed400Khz);
        }

        /// <inheritdoc/>
        public override bool IsCompatible(Platform other)
        {
            // Routes through the IPlatform overload so both entry points apply the same null check
            // and size rules.
            return IsCompatible((IPlatform)other);
        }

        public override bool IsCompatible(IPlatform other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Requires the base checks, an equal flash page size and at least as much flash on the
            // other platform. For example, with this at 0x100000, another at 0x200000 passes but
            // one at 0x80000 fails.
            return base.IsCompatible(other) &&
                (other.FlashPageSize == this.FlashPageSize) &&
                (other.FlashSize >= this.FlashSize);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Reads the settings contained in the platform settings file.
        /// </summary>
        private void ReadSettings()
        {
            // Any exception while loading or reading the settings is swallowed, keeping whatever
            // was assigned before it; ShouldUseDebug then stays false unless it was already read.
            try
            {
                RatatoskSettings settings = RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Platforms");

                if (settings != null)
                {
                    DefaultBootRunningTimeout = settings.Value<int>("C6BootRunningTimeout");
                    DefaultBootNotHostTimeout = settings.Value<int>("C6BootNotHostTimeout");
                    ShouldUseDebug = settings.Value<bool>("C6SuperDebug");
                }
            }
            catch
            {
            }

            // A missing setting leaves the int default 0, so both absent and non-positive timeouts
            // fall back to 5000.
            if (DefaultBootRunningTimeout <= 0)
            {
                DefaultBootRunningTimeout = 5000;
            }

            if (DefaultBootNotHostTimeout <= 0)
            {
                DefaultBootNotHostTimeout = 5000;
            }
        }
        #endregion
    }
}
