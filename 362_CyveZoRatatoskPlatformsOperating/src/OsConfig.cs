/*
 * Declares the operating system's configurable properties: block size (12 to 64, default 32),
 * several timeouts in their default values, and the do-not-boot flag address. It also holds a
 * BlockSize decoder and the set of 16-bit boot indicator codes. The properties come from
 * attributes that the platform reads; this class has no instance logic of its own.
 */
using System;
using System.Collections.ObjectModel;

using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    [PropertyAttribute("BlockSize", typeof(short), FromConfiguration = true, MinValue = (short)12, MaxValue = (short)64, DefaultValue = (short)32, IsShared = true)]
    [PropertyAttribute("StartApplicationTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)0, DefaultValue = (short)2000)]
    [PropertyAttribute("StopApplicationTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)0, DefaultValue = (short)1000)]
    [PropertyAttribute("LoadPresetTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)0, DefaultValue = (short)5000, IsShared = true)]
    [PropertyAttribute("NormalEventTimeout", typeof(short), FromConfiguration = true, MinValue = (short)0, DefaultValue = (short)5000, IsShared = true)]
    [PropertyAttribute("PersistFittingBlockTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)0, DefaultValue = (short)5000, IsShared = true)]
    [PropertyAttribute("DoNotBootFlagAddress", typeof(int), DefaultValue = 184320, IsShared = true)]
    public class OsConfig : BlackboardComponent
    {
        /// <summary>
        /// Ignores the firmware variables it is given and always returns 32, the same value as the
        /// declared default.
        /// </summary>
        [PropertyDecoder("BlockSize")]
        public static short BlockSizeDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            return (short)32;
        }

        /// <summary>
        /// The codes are 16-bit. Hex values above 0x7FFF need unchecked casts and end up negative
        /// as shorts; for example 0x8000 is -32768. Rom_BootErrorLoaderChecksum and
        /// Rom_BootErrorFatalLoaderChecksum share 0x8005, so converting that value to a name can
        /// give either one.
        /// </summary>
        public enum BootIndicatorMagicValues : short
        {
            Rom_BootOk = 0,
            Rom_BootInitDsp = 1,
            Rom_BootInitSpi = 2,
            Rom_BootTest = 3,
            Rom_BootInitComplete = 4,
            Rom_BootLoading = 5,
            Rom_BootComplete = 6,
            Rom_BootTestRom = 7,
            Rom_BootTestRam = 8,
            Rom_BootError1 = 143,
            Rom_BootError2 = unchecked((short)0x908F),
            Rom_BootErrorLoaderChecksum = unchecked((short)0x8005),
            Rom_BootErrorBasicLoaderCommand = 144,
            Rom_BootErrorFatalLoaderCommand = unchecked((short)0x8090),
            Rom_BootErrorSpiRead = 145,
            Rom_BootErrorFatal = unchecked((short)0x8000),
            Rom_BootErrorSpiTimeout = unchecked((short)0x8001),
            Rom_BootErrorTest = unchecked((short)0x8002),
            Rom_BootErrorRamTest = unchecked((short)0x8003),
            Rom_BootErrorRomTest = unchecked((short)0x8004),
            Rom_BootErrorFatalLoaderChecksum = unchecked((short)0x8005),
            Rom_BootErrorSpiPageSize = unchecked((short)0x8006),

            Init_BootErrorHwCalLoaderChecksum = unchecked((short)0x8105),
            Init_BootErrorHwCalLoaderCommand = unchecked((short)0x8190),
            Init_BootErrorHwCfgLoaderChecksum = unchecked((short)0x8205),
            Init_BootErrorHwCfgLoaderCommand = unchecked((short)0x8290),
            Init_BootErrorOsLoaderChecksum = unchecked((short)0x8305),
            Init_BootErrorOsLoaderCommand = unchecked((short)0x8390),
            /// <summary>
            /// OsEventHandler.IsBooted masks the indicator with 0xFFF and tests for 0x1E2.
            /// OS_Running (0xF1E2), App_InitcodeEnd (0x41E2) and App_SignalProcessingEnd (0x11E2)
            /// all pass that test; OS_Init (0xF1E0) and OS_Panic (0xFFFF) do not.
            /// </summary>
            OS_Init = unchecked((short)0xF1E0),
            OS_Running = unchecked((short)0xF1E2),
            OS_Panic = -1,

            App_InitcodeEnd = unchecked((short)0x41E2),
            App_SignalProcessingEnd = unchecked((short)0x11E2)
        };
    }
}
