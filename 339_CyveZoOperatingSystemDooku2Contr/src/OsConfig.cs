/*
 * Declares the platform's shared product properties as class attributes, each with its type,
 * allowed range or values and default, such as BlockSize from 12 to 64 and a set of event timeouts
 * that other handlers read, for example MiCalibrationTimeOut. The BootIndicatorMagicValues enum
 * names the 16-bit status codes a device reports while booting and running. Static methods tagged
 * as encoder or decoder convert the PowerOptimization and BlockSize properties to and from
 * firmware variables. IsFeatureEnabled matches a feature name against the semicolon-separated
 * GnEnabledFeatures property.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using Ratatosk;
    using Ratatosk.Product;

    /// <summary>
    /// Based on OsConfig.cs.
    /// </summary>
    [Property("BlockSize", typeof(short), FromConfiguration = true, MinValue = (short)12, MaxValue = (short)64, DefaultValue = (short)32, IsShared = true)]
    /// <summary>
    /// <para>Time out for the OsEventHandler.EventStartApplication event</para>
    /// </summary>
    [Property("StartApplicationTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)2000)]
    /// <summary>
    /// <para>Time out for the OsEventHandler.EventStopApplication event</para>
    /// </summary>
    [Property("StopApplicationTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)1000)]
    /// <summary>
    /// <para>Time out for the preset calculation and programming  (EventLoadFittingBlock, EventDecrementIterationlevel and fitting params are calculated inside the device at doze)</para>
    /// </summary>
    [Property("LoadPresetTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)10000, IsShared = true)]
    /// <summary>
    /// <para>Arbitrary Normal event time out</para>
    /// </summary>
    [Property("NormalEventTimeout", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)10000, IsShared = true)]
    /// <summary>
    /// <para>Time out for the persist fitting block events</para>
    /// </summary>
    [Property("PersistFittingBlockTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)5000, IsShared = true)]
    /// <summary>
    /// <para>Time out for the legacy load fitting block event</para>
    /// </summary>
    [Property("LegacyLoadFittingBlockTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)5000, IsShared = true)]
    /// <summary>
    /// <para>Time out for the syncronize environment event</para>
    /// </summary>
    [Property("SynchronizeEnvironmentTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)10000, IsShared = true)]
    /// <summary>
    /// <para>Time out for the accesory pairing event</para>
    /// </summary>
    [Property("AccessoryPairingTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)10000, IsShared = true)]
    /// <summary>
    /// <para>Time out for the preset calibration event</para>
    /// </summary>
    [Property("MiCalibrationTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)5000, IsShared = true)]
    /// <summary>
    /// <para>Special adress that stores stach and system macros used by boot loader as a flag to stop program execution in special modes (e.g manuf. mode).</para>
    /// </summary>
    [Property("DoNotBootFlagAddress", typeof(int), DefaultValue = 0x02D000, IsShared = true)]
    /// <summary>
    /// Bit field representing if the device is set up for low or high power operation (0: normal, 1: reduced power, 2: max power).
    /// </summary>
    [Property("PowerOptimization", typeof(short), FromConfiguration = true, MinValue = (short)0, MaxValue = (short)0x7fff, DefaultValue = (short)0, IsVisibleOn = "GlobalPropertiesProgram", IsShared = true)]
    /// <summary>
    /// Indicates whether the device is TWOE or BAHA
    /// </summary>
    [Property("GnPlatformVariant", typeof(string), FromConfiguration = true, DefaultValue = "HI", AllowedValues = new string[] { "HI", "BAHA" }, IsShared = true)]
    [Property("GnEnabledFeatures", typeof(string), FromConfiguration = true, DefaultValue = "", IsShared = true, Description = "Contains a string of enabled features for this Variant, separated by semicolon")]
    public class OsConfig : BlackboardComponent
    {
        /// <summary>
        /// Boot indicator magic values.
        /// </summary>
        public enum BootIndicatorMagicValues : short
        {
            /// <summary>
            /// <para>SW_ROM has kickstarted and booted properly and run error free.</para>
            /// </summary>
            Rom_BootOk = 0,

            /// <summary>
            /// <para>Initializing DSP core subsystem.</para>
            /// </summary>
            Rom_BootInitDsp = 1,

            /// <summary>
            /// <para>Setting up the SPI interface for FW download.</para>
            /// </summary>
            Rom_BootInitSpi = 2,

            /// <summary>
            /// <para>Testing RAM and ROM.</para>
            /// </summary>
            Rom_BootTest = 3,

            /// <summary>
            /// <para>HW boot startup completed - now loading firmware.</para>
            /// </summary>
            Rom_BootInitComplete = 4,

            /// <summary>
            /// <para>Loading of FW in progress.</para>
            /// </summary>
            Rom_BootLoading = 5,

            /// <summary>
            /// <para>ROM bootup complete - executing firmware.</para>
            /// </summary>
            Rom_BootComplete = 6,

            /// <summary>
            /// <para>ROM test in progress (CRITICAL!)</para>
            /// </summary>
            Rom_BootTestRom = 7,

            /// <summary>
            /// <para>RAM test in progress (CRITICAL!)</para>
            /// </summary>
            Rom_BootTestRam = 8,

            /// <summary>
            /// Codes below 0x8000 are written as plain positive numbers, like 0x008f here; codes
            /// with the top bit set cannot be, because the enum's underlying type is short.
            /// </summary>
            Rom_BootError1 = 0x008f,

            /// <summary>
            /// Codes with the top bit set are given as the negative short that holds the same 16
            /// bits: 0x908F is 37007, and 37007 minus 65536 is -28529. Since values compare as
            /// numbers, Rom_BootErrorLoaderChecksum and Rom_BootErrorFatalLoaderChecksum, both
            /// -32763, cannot be told apart once read from a device.
            /// </summary>
            Rom_BootError2 = -28529,//0x908F,

            /// <summary>
            /// <para>Firmware loding error: wrong loader open checksum received</para>
            /// </summary>
            Rom_BootErrorLoaderChecksum = -32763, //0x8005,

            /// <summary>
            /// <para>Firmware loding error: unexpected/unknown command received</para>
            /// </summary>
            Rom_BootErrorBasicLoaderCommand = 0x0090,

            /// <summary>
            /// <para>Firmware loading error: unexpected/unknown command received</para>
            /// </summary>
            Rom_BootErrorFatalLoaderCommand = -32624,//0x8090,

            /// <summary>
            /// <para>An unrecoverable SPI read error was encountered.</para>
            /// </summary>
            Rom_BootErrorSpiRead = 0x0091,

            /// <summary>
            /// -32768 is short.MinValue, the pattern 0x8000 that the next codes count up from:
            /// -32767 is 0x8001, -32766 is 0x8002, and so on up to -32762 for 0x8006.
            /// </summary>
            Rom_BootErrorFatal = -32768, //0x8000,

            /// <summary>
            /// <para>SPI timed out waiting for idle status.</para>
            /// </summary>
            Rom_BootErrorSpiTimeout = -32767, //0x8001,

            /// <summary>
            /// <para>ROM test error (CRITICAL!).</para>
            /// </summary>
            Rom_BootErrorTest = -32766,//0x8002,

            /// <summary>
            /// <para>RAM test error (CRITICAL!)</para>
            /// </summary>
            Rom_BootErrorRamTest = -32765,//0x8003,

            /// <summary>
            /// <para>ROM test error (CRITICAL!)</para>
            /// </summary>
            Rom_BootErrorRomTest = -32764,//0x8004,

            /// <summary>
            /// <para>Firmware loading error: wrong fatal loader close checksum received</para>
            /// </summary>
            Rom_BootErrorFatalLoaderChecksum = -32763,//0x8005,

            /// <summary>
            /// <para>SPI page size not set to target- or block-size value</para>
            /// </summary>
            Rom_BootErrorSpiPageSize = -32762,// 0x8006,

            /// <summary>
            /// <para>HW loading error: wrong checksum received</para>
            /// </summary>
            Init_BootErrorHwCalLoaderChecksum = -32507,//0x8105,

            /// <summary>
            /// <para>HW loading error: wrong command received</para>
            /// </summary>
            Init_BootErrorHwCalLoaderCommand = -32368,//0x8190,

            /// <summary>
            /// <para>BOOTINIT: loading of device specific calibration data resulted in a checksum error.</para>
            /// </summary>
            Init_BootErrorHwCfgLoaderChecksum = -32251,//0x8205,

            /// <summary>
            /// <para>BOOTINIT: loading of device specific calibration data resulted in a wrong checksum.</para>
            /// </summary>
            Init_BootErrorHwCfgLoaderCommand = -32112,//0x8290,

            /// <summary>
            /// <para>BOOTINIT: loading of F2064 hardware parameters resulted in a checksum error.</para>
            /// </summary>
            Init_BootErrorOsLoaderChecksum = -31995,//0x8305,

            /// <summary>
            /// <para>BOOTINIT: loading of F2064 hardware parameters resulted in a wrong checksum.</para>
            /// </summary>
            Init_BootErrorOsLoaderCommand = -31856,//0x8390,

            /// <summary>
            /// <para>BOOTINIT: kickstarted from application - loading of F2064 hardware parameters</para>
            /// </summary>
            OS_Init = -3616,//0xF1E0,

            /// <summary>
            /// <para>BOOTINIT: system normal and running application</para>
            /// </summary>
            OS_Running = -3614,//0xF1E2,

            /// <summary>
            /// <para>BOOTINIT: a critical system panic caused a serious problem.</para>
            /// </summary>
            OS_Panic = -1,//0xFFFF,

            /// <summary>
            /// <para>FIRMWARE: kickstarts from SW_ROM after the signal processing initialization is completed</para>
            /// </summary>
            App_InitcodeEnd = 16866,//0x41E2,

            /// <summary>
            /// <para>FIRMWARE: detects that OS and processing continues in normal mode, stack is used, sample interrupts are running.</para>
            /// </summary>
            App_SignalProcessingEnd = 4578,//0x11E2,
        }

        // Name of the firmware variable shared by the PowerOptimization encoder and decoder, so a
        // value written by one is found again by the other.
        private const string OsPowerOptimizationFirmwareVariableName = "osPowerOptimization";

#pragma warning disable SA1204 // Static elements must appear before instance elements
                             /// <summary>
        /// Decoder for the "BlockSize" product property.
        /// </summary>
        /// <param name="vars">firmware variables</param>
        /// <returns>returns decoded property</returns>
        [PropertyDecoderAttribute("BlockSize")]
        public static short BlockSizeDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Returns 32 whatever the vars argument holds; the collection is never consulted, and
            // 32 equals the property's declared default.
            return 32;
        }

        /// <summary>
        /// Encoder for the "PowerOptimization" product property.
        /// </summary>
        /// <param name="value">value to encode</param>
        /// <returns>returns firmware variable</returns>
        [PropertyEncoderAttribute("PowerOptimization")]
        public static FirmwareVariable PowerOptimizationEncoder(short value)
        {
            // Wraps the short as a firmware variable named osPowerOptimization with no range check
            // here; the attribute declares 0 to 0x7fff, and its summary reads 0 as normal, 1 as
            // reduced and 2 as max power.
            return new FirmwareVariable(OsPowerOptimizationFirmwareVariableName, value);
        }

        /// <summary>
        /// Decoder for the "PowerOptimization" product property.
        /// </summary>
        /// <param name="vars">firmware variables</param>
        /// <returns>returns decoded property</returns>
        [PropertyDecoderAttribute("PowerOptimization")]
        public static short PowerOptimizationDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Looks the variable up by exact, case-sensitive name; if several share that name, the
            // first in the collection is used.
            var fv = vars.FirstOrDefault(va => va.Name == OsPowerOptimizationFirmwareVariableName);

            if (fv != null)
            {
                // The stored value is cast straight to short, the same type the encoder wraps.
                return (short)fv.Value;
            }
            else
            {
                // A missing variable decodes as 0, the property's default, so firmware without
                // osPowerOptimization reads as the normal setting.
                return 0;
            }
        }

        /// <summary>
        /// Shared method to match a feature name against the OsConfig properties listing the enabled features.
        /// </summary>
        /// <param name="featureName">Feature Name to check</param>
        /// <returns>True if the given feature is enabled</returns>
        [SharedCommand]
        public bool IsFeatureEnabled(string featureName)
        {
            // The whole property string is uppercased in the current culture and split on
            // semicolons without trimming, so 'Ble; Audio' yields BLE and ' AUDIO'. The empty
            // default yields a single empty entry, which matches no non-empty feature name.
            var enabledFeatures = Blackboard.Properties["GnEnabledFeatures"].Value.ToString().ToUpper(CultureInfo.CurrentCulture).Split(';');

            // The uppercased name matches an entry equal to it, or equal to it with CONFIG_ or
            // CONFIG_SUPPORT_ in front, so 'audio' is enabled by AUDIO, CONFIG_AUDIO or
            // CONFIG_SUPPORT_AUDIO but not by CONFIG_SUPPORT_AUDIO_EXT, since whole entries are
            // compared. featureName must not be null, because ToUpper is called on it.
            return enabledFeatures.Contains(featureName.ToUpper(CultureInfo.CurrentCulture)) ||
                enabledFeatures.Contains("CONFIG_" + featureName.ToUpper(CultureInfo.CurrentCulture)) ||
                enabledFeatures.Contains("CONFIG_SUPPORT_" + featureName.ToUpper(CultureInfo.CurrentCulture));
        }
#pragma warning restore SA1204 // Static elements must appear before instance elements
#pragma warning restore SA1602 // Enumeration items must be documented
    }
}
