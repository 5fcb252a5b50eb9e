/*
 * Declares OS-level blackboard properties (timeouts, block size, boot flag address, power
 * optimisation, platform variant and enabled features) together with boot indicator codes. Only
 * BlockSize and PowerOptimization have decoders here, and only PowerOptimization has an encoder,
 * which writes the osPowerOptimization firmware variable. IsFeatureEnabled answers feature queries
 * from the semicolon-separated GnEnabledFeatures string.
 */
namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    using System.Collections.ObjectModel;
    using CyveZo.Ratatosk.Product;

    using CyveZo.Ratatosk;
    using System.Globalization;
    using System.Linq;

    // BlockSize is limited to 12 to 64 and defaults to 32. The decoder below reports 32 in every
    // case.
    [Property("BlockSize", typeof(short), FromConfiguration = true, MinValue = (short)12, MaxValue = (short)64, DefaultValue = (short)32, IsShared = true)] // Override from OsEventBase
    [Property("StartApplicationTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)2000)]
    [Property("StopApplicationTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)1000)]
    [Property("LoadPresetTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)10000, IsShared = true)]
    [Property("NormalEventTimeout", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)10000, IsShared = true)]
    [Property("PersistFittingBlockTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)5000, IsShared = true)]
    [Property("LegacyLoadFittingBlockTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)5000, IsShared = true)]
    [Property("SynchronizeEnvironmentTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)10000, IsShared = true)]
    [Property("AccessoryPairingTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)10000, IsShared = true)]
    [Property("MiCalibrationTimeOut", typeof(short), FromConfiguration = false, MinValue = (short)0, DefaultValue = (short)5000, IsShared = true)]

    [Property("DoNotBootFlagAddress", typeof(int), DefaultValue = 0x2D000, IsShared = true)]

    [Property("PowerOptimization", typeof(short), FromConfiguration = true, MinValue = (short)0x0, MaxValue = (short)0x7FFF, DefaultValue = (short)0x0000, IsVisibleOn = "GlobalPropertiesProgram", IsShared = true)]
    [Property("GnPlatformVariant", typeof(string), FromConfiguration = true, DefaultValue = "HI", AllowedValues = new[] { "HI", "BAHA" }, IsShared = true)]
    [Property("GnEnabledFeatures", typeof(string), FromConfiguration = true, DefaultValue = "", IsShared = true, Description = "Contains a string of enabled features for this Variant, separated by semicolon")]
    public class OsConfig : BlackboardComponent
    {
        // The underlying type is short, so codes at or above 0x8000 are declared as their negative
        // two's-complement values, as the hex in the trailing comments shows. A 16-bit boot
        // indicator word can be cast to this enum directly.
        public enum BootIndicatorMagicValues : short
        {
            //ROM (Boot) specific magic values (SeemsGood)
            Rom_BootOk = 0,
            /// <summary>
            /// Members without an explicit value count on from the one before, so Rom_BootInitDsp
            /// is 1 and Rom_BootTestRam is 8.
            /// </summary>
            Rom_BootInitDsp,
            Rom_BootInitSpi,
            Rom_BootTest,
            Rom_BootInitComplete,
            Rom_BootLoading,
            Rom_BootComplete,
            Rom_BootTestRom,
            Rom_BootTestRam,

            /// <summary>
            /// Every value from here on is explicit, so adding a member above does not shift these
            /// codes.
            /// </summary>
            Rom_BootError1 = 0x008F,        //(0x80 | BOOT_ERROR_BASE) //FATAL ERROR: Internal Boot error
            Rom_BootError2 = -28529,        //(short)(0x908F)          //FATAL ERROR: Boot restarted
            Rom_BootErrorLoaderChecksum = -32763,   //(short)(0x8005),              //ERROR: Unknown loader checksum
            Rom_BootErrorBasicLoaderCommand = 0x90,          //(0x80 | BOOT_ERROR_BASE + 0x10)   //ERROR: Unknown basic loader command
            Rom_BootErrorFatalLoaderCommand = -32624,         //(short)(0x8090)              //FATAL ERROR: Unknown fatal loader command
            Rom_BootErrorSpiRead = 0x91,                //(0x80 | BOOT_ERROR_BASE + 0x11)      //ERROR: failed to read data from SPI
            Rom_BootErrorFatal = -32768,      //(short)0x8000         //FATAL ERROR: unknown error !!
            Rom_BootErrorSpiTimeout = -32767,       //(short)0x8001       //FATAL ERROR: SPI timeout
            Rom_BootErrorTest = -32766,             //(short)0x8002,       //FATAL ERROR: Test error ?!?
            Rom_BootErrorRamTest = -32765,          //(short)0x8003,       //FATAL ERROR: RAM test timed out
            Rom_BootErrorRomTest = -32764,          //(short)0x8004,       //FATAL ERROR: ROM test timed out
            Rom_BootErrorFatalLoaderChecksum = -32763,   //(short)(0x8005),        //FATAL ERROR: Unknown fatal loader checksum
            Rom_BootErrorSpiPageSize = -32762,      //(short)0x8006,      //FATAL ERROR: Wrong SPI page size

            //BOOT INIT specific error codes
            Init_BootErrorHwCalLoaderChecksum = -32507,  //(short)0x8105 //ERROR: Unknown HW-CAL loader checksum
            Init_BootErrorHwCalLoaderCommand = -32368,   //(short)0x8190 //ERROR: Unknown HW-CAL loader command
            Init_BootErrorHwCfgLoaderChecksum = -32251,  //(short)0x8205 //ERROR: Unknown HW-CFG loader checksum
            Init_BootErrorHwCfgLoaderCommand = -32112,   //(short)0x8290 //ERROR: Unknown HW-CFG loader command
            Init_BootErrorOsLoaderChecksum = -31995,     //(short)0x8305 //ERROR: Unknown OS    loader checksum
            Init_BootErrorOsLoaderCommand = -31856,      //(short)0x8390 //ERROR: Unknown OS    loader command

            //OS specific magic values
            OS_Init = -3616,    //(short)0xF1E0
            OS_Running = -3614, //(short)0xF1E2
            OS_Panic = -1,//(short)0xFFFF

            //App specific magic values
            App_InitcodeEnd = 0x41E2,        //16866
            App_SignalProcessingEnd = 0x11E2,//4578

        }

        const string OsPowerOptimizationFirmwareVariableName = "osPowerOptimization";

        // The vars list is never consulted, so 32 is reported whatever the device holds.
        [PropertyDecoder("BlockSize")]
        public static short BlockSizeDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            return 32;
        }


        // Wraps the value unchanged. The property's declared range is 0 to 0x7FFF.
        [PropertyEncoder("PowerOptimization")]
        public static FirmwareVariable PowerOptimizationEncoder(short value)
        {
            return new FirmwareVariable(OsPowerOptimizationFirmwareVariableName, value);
        }


        [PropertyDecoder("PowerOptimization")]
        public static short PowerOptimizationDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            //Now has firmware expression
            var feature = vars.FirstOrDefault(va => va.Name == OsPowerOptimizationFirmwareVariableName);

            // Returns 0, the property's default, when the variable is absent; a variable that is
            // present is unboxed as short.
            if (feature != null)
            {
                return (short)feature.Value;
            }

            return (short)0;
        }

        // Both sides are upper-cased with the current culture, and one entry must match exactly:
        // the name, CONFIG_ plus the name, or CONFIG_SUPPORT_ plus the name. With
        // "config_support_foo;Bar", the call for "Foo" matches the third form and the call for
        // "bar" matches the first. Entries are not trimmed, so "A; B" does not enable B.
        [SharedCommand]
        public bool IsFeatureEnabled(string featureName)
        {
            // An empty property splits into one empty entry, so with the default "" only an empty
            // featureName matches.
            string[] configFlags = Blackboard.Properties["GnEnabledFeatures"].Value.ToString().ToUpper(CultureInfo.CurrentCulture).Split(';'); 
           
            return configFlags.Contains(featureName.ToUpper(CultureInfo.CurrentCulture)) ||
                   configFlags.Contains("CONFIG_" + featureName.ToUpper(CultureInfo.CurrentCulture)) ||
                   configFlags.Contains("CONFIG_SUPPORT_" + featureName.ToUpper(CultureInfo.CurrentCulture));
        }
    }
}
