using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NLog;
namespace CyveZo.Ratatosk
{
    using CyveZo.Ratatosk.Communication;

    /// <summary>
    /// This platform class is used during recovery of the DSP.
    /// </summary>
    public class Coyote4ArmPlatform : Platform
    {
        #region Public constants

        /// <summary>
        /// The ARM flash space is based at this address, see the memory table below.
        /// </summary>
        public const int ArmAddress = 0x80000;
        public const int ArmBufferSize = 512;
        public const int ArmFlashPageSize = 1024;
        public const int ArmFlashSize = 262144;
        public const int IndicatorAddress = 0x2D004;

        public const byte AnalogChipI2CAddress = 0x2A;
        public const byte AD4ChipI2CAddress = 0x2B;
        public const byte SwitchI2CAddress = 0x2F;
        public const byte HostI2CAddress = 0x28;
        public const byte ResetI2CAddress = 0x00;

        public const int NPRegisterAddress = 0xC0_0000; //addr in the non-PMAD chip visible through host
        /// <summary>
        /// 0x03C800 equals 248832 bytes, i.e. 243 * 1024.
        /// </summary>
        public const int NvramSize = 0x03C800; // 247808 == 242 * 1024

        #endregion

        #region Public properties

        /// <summary>
        /// A fresh read-only collection is built on each access; the only size offered is 768 KB.
        /// </summary>
        public override ReadOnlyCollection<int> SupportedFlashSizes => Array.AsReadOnly(new[] { 768 * 1024 });

        public override ReadOnlyCollection<PlatformMonitorTypes> AvailableMonitorTypes => new ReadOnlyCollection<PlatformMonitorTypes>(
            new[] { PlatformMonitorTypes.MULTIPLE_C4_4KB });

        #endregion

        #region Public constructors

        /// <summary>
        /// Name "C4Arm" with tape-out 0xFF until the versioned constructor overwrites both; the
        /// flash size is fixed at 768 KB.
        /// </summary>
        public Coyote4ArmPlatform() : base("C4Arm", 0xFF, ProcessorType.ProcessorC4, memorySpaces.ToArray(),
            registerSpaces)
        {
            FlashSize = 768 * 1024;
            FlashPageSize = CommonCoyote4Constants.FlashPageSize;
        }

        //returns DSP version, from a Coyote4, since this platform is used in non-running dsp
        public Coyote4ArmPlatform(byte version, byte tapeoutVersion) : this()
        {
            // Only the low nibble of the version is kept, e.g. version 0x43 with tape-out 2 gives
            // the name "C4.3.2Arm".
            MinorVersion = (byte)(version & 0x0F);
            TapeOutVersion = tapeoutVersion;
            Name = $"C4.{MinorVersion}.{TapeOutVersion}Arm";
        }

        #endregion

        #region Public static methods

        /// <summary>
        ///     Read the DSP milestone version from the coyote.
        ///     If I2C communication is successful, but cannot detect which version of milestone is running,
        ///     a zero is returned.
        /// </summary>
        /// <returns>
        /// The dsp milestone version currently running on the device, or 0 if unknown.
        /// </returns>
        /// <param name="side">
        /// The side to read.
        /// </param>
        public static short ReadVersion(I2CCommunicationDevice device, Side side)
        {
            // The send and receive are queued and only go out together on Execute, so the read
            // happens in one batch.
            using (var batch = new I2CCommunicationDeviceBatch(device, side))
            {
                // The buffer is first sent as the request and then overwritten by the two reply
                // bytes.
                byte[] data = { 0x00, 0x8C };
                batch.Send(SwitchI2CAddress, data, 0, 2);
                batch.Receive(SwitchI2CAddress, data);
                batch.Execute();

                // The two reply bytes become an unsigned value and are then cast to short, so
                // values above 0x7FFF come out negative.
                return (short)ExConversions.ByteArray2Ushort(data);
            }
        }

        #endregion

        #region Private static fields

        private static readonly Logger _logger = LogManager.GetLogger("Ratatosk.Communication");
        #endregion

        #region Private methods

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
            // Classic speed is set first so the reset command goes out at a speed the chip accepts
            // whatever state it is in.
            device.SetI2CSpeed(side,I2CSpeed.ClassicSpeed);
            try
            {
                // A reset may be left unacknowledged, so one failure is logged and the command is
                // sent once more.
                device.Send(side, SwitchI2CAddress, 0x08);
            }
            catch (CommunicationException communicationExcep)
            {
                _logger.Trace("I reset the DSP again since the first attempt was failed. Error message:{0}, stacktrace:{1}", communicationExcep.Message, communicationExcep.StackTrace);
                try
                {
                    device.Send(side, SwitchI2CAddress, 0x08);
                }
                catch (CommunicationException) { }
            }

        }

        #endregion

        #region MemoryTables and RghisterTables

        /// <summary>
        /// Nvram and ArmFlash have fixed sizes and page sizes; ArmFlash starts at ArmAddress and
        /// not at zero.
        /// </summary>
        protected static MemorySpace[] memorySpaces = {
            new MemorySpace("Pram", 4),
            new FixedSizeMemorySpace("Nvram", 1, NvramSize, CommonCoyote4Constants.FlashPageSize, 0),
            new MemorySpace("Xram", 2),
            new MemorySpace("Yram", 2),
            new MemorySpace("Xyram", 4),
            new FixedSizeMemorySpace("ArmFlash", 4, ArmFlashSize, ArmFlashPageSize, 1){ BaseAddress = ArmAddress }
        };

        protected static RegisterSpace[] registerSpaces = {
            new RegisterSpace("Peripheral", 2),
            new RegisterSpace("AnalogChip", 8),
        };

        #endregion

        #region Public Methods

        public override bool IsCompatible(Platform other)
        {
            return IsCompatible((IPlatform)other);
        }

        public override bool IsCompatible(IPlatform other)
        {
            // Besides the base checks, only another C4 ARM platform counts as compatible.
            return base.IsCompatible(other) && other is Coyote4ArmPlatform;
        }

        #endregion Public Methods
    }
}
