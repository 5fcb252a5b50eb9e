/*
 * Holds the blackboard properties for the application start address and the three per-preset
 * program names, and converts them for the device. Before a preset write, the firmware entry point
 * is copied into ApplicationStartAddress, which is then encoded into the firmware variable
 * VY_Init_Ptr when the firmware exposes it. Program names are checked against the configured
 * length bounds, encoded and decoded as GATT variables through BtleProgramGattMapping using the
 * preset number, and fitted to those bounds on decode. A separate encoder derives one program
 * category byte per GATT slot of the preset from the preset category, input mode and TSG state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Algorithm.Dooku1;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    [Property("ApplicationStartAddress", typeof(int), DefaultValue = 0)]
    [Property("ApplicationNvramLoadAddress", typeof(short), DefaultValue = (short)0, Description = "Address of the application code slot")]
    [Property("PresetNumber", typeof(short), DefaultValue = (short)-1)]
    [Property("DoBeepWhenArrivingAtPreset", typeof(bool), DefaultValue = true)]
    [Property("ProgramName", typeof(string[]), IsVisibleOn = "SoundProcessing", DefaultValue = new[] { "Unused", "Unused", "Unused" })]
    [Property("ProgramNameMinLength", typeof (int), FromConfiguration = true, DefaultValue = 3, MinValue = 0)]
    [Property("ProgramNameMaxLength", typeof (int), FromConfiguration = true, DefaultValue = 27, MinValue = 0)]
    [Property("UnusedProgramName", typeof(string), IsVisibleOn = "SoundProcessing", DefaultValue = "Unused", AllowedValues = new[] { "Unused" })]
    public class ApplicationProgramHandling : BlackboardComponent
    {
        // Category bytes for Normal presets, keyed by input mode; any mode not listed here falls
        // back to 0x01 in GetProgramCategory.
        private static readonly Dictionary<InputModeType, byte> Mapping = new Dictionary<InputModeType, byte>
            {
                {InputModeType.VirtualTSG, 0xFF},
                {InputModeType.Telecoil, 0xC8}
            };

        private const string LeaProgramCategory = "LEAProgramCategory";
        private const string LeaProgramName = "LEAProgramName";
        
        [RunBefore("PresetHandler.WriteToPresetTrigger")]
        public void SetApplicationStartAddress(){
            // The RunBefore ordering makes the property hold the loaded firmware's entry point by
            // the time the preset write trigger runs.
            Blackboard.Properties["ApplicationStartAddress"].Value = Blackboard.Firmware.EntryPoint;
        }

        [ForeignEntityEncoder("ApplicationStartAddress")]
        public static ForeignFirmwareVariable EncodeApplicationStartAddress(ReadOnlyDictionary<string, VariableSymbol> foreignVariables, int applicationStartAddress){
            // Returns null when the firmware symbols have no VY_Init_Ptr, so the address is only
            // emitted for firmware that declares that variable.
            if (foreignVariables.ContainsKey("VY_Init_Ptr")){
                return new ForeignFirmwareVariable("VY_Init_Ptr", applicationStartAddress.ToInt16Array());
            }
            return null;
        }
        
        [PropertyValidator("ProgramName", "ProgramNameMinLength", "ProgramNameMaxLength")]
        public static void ValidateProgramName(string[] val, int minLen, int maxLen)
        {
            // Requires exactly three names, each non-null with a length inside [minLen, maxLen];
            // with the defaults 3 and 27, the name "Unused" (6 characters) passes and "TV" fails.
            if (val == null)
                throw new PropertyValidationException("ProgramName Must be not be null");
            if (val.Length != 3)
                throw new PropertyValidationException("ProgramName must be an string[] of 3 elements");
            if (val.Any(p => p == null || p.Length < minLen || p.Length > maxLen))
                throw new PropertyValidationException("Element must not be null." +
                                                      "The number of characters per element must be in range[" + minLen + ", " + maxLen + "]");
        }

        // The min/max rule is registered twice, once keyed on each length property, so a change to
        // either one is checked against the other.
        [PropertyValidator("ProgramNameMinLength", "ProgramNameMaxLength")]
        public static void ValidateMinLength(int minLen, int maxLen)
        {
            if (minLen > maxLen)
                throw new PropertyValidationException("ProgramNameMinLength should not be larger than ProgramNameMaxLength");
        }

        [PropertyValidator("ProgramNameMaxLength", "ProgramNameMinLength")]
        public static void ValidateMaxLength(int maxLen, int minLen)
        {
            if (maxLen < minLen)
                throw new PropertyValidationException("ProgramNameMaxLength should not be smaller than ProgramNameMinLength");
        }

        [PropertyEncoder("ProgramName", "PresetNumber", "MaximumNumberOfNormalPresets")]
        public static IEnumerable<GattVariable> EncodeProgramName(string[] programName, short presetNumber, int maximumNumberOfNormalPresets)
        {
            return BtleProgramGattMapping.EncodeProperty(programName, LeaProgramName, presetNumber, maximumNumberOfNormalPresets);
        }
        
        [PropertyDecoder("ProgramName")]
        [PropertyDecoderDependencies("PresetNumber", "MaximumNumberOfNormalPresets", "ProgramNameMinLength", "ProgramNameMaxLength", "UnusedProgramName")]
        public static string[] DecodeProgramName(System.Collections.ObjectModel.ReadOnlyCollection<GattVariable> vars, short presetNumber, int maximumNumberOfNormalPresets
            , int minLen, int maxLen, string unusedName)
        {
            // Any negative preset number, including the default -1, yields null without reading
            // the GATT variables.
            if (presetNumber < 0)
                return null;

            var def = new[] { unusedName, unusedName, unusedName };
            // The three-element array of UnusedProgramName is passed to DecodeArrayProperty as its
            // default value.
            var ret = BtleProgramGattMapping.DecodeArrayProperty(vars, def, LeaProgramName, presetNumber, maximumNumberOfNormalPresets);
            if (ret != null)
            {
                // Each decoded name is fitted to the bounds: with minLen 3 and maxLen 27, "AB"
                // becomes "AB " and a 30-character name is cut to its first 27 characters.
                ret = ret.Select(n => SetName(n, minLen, maxLen)).ToArray();
            }
            return ret;
        }
        
        private static string SetName(string n, int minLen, int maxLen)
        {
            // A null element throws instead of being padded, so one missing name fails the whole
            // decode.
            if (n == null)
                throw new ArgumentNullException("n", "Program name should not be null");
            if (n.Length < minLen)
                return n.PadRight(minLen);
            if (n.Length > maxLen)
                return n.Substring(0, maxLen);
            return n;
        }

        [PropertyEncoder("InputMode", "Tsg.Enabled", "PresetNumber", "MaximumNumberOfNormalPresets")]
        public static IEnumerable<GattVariable> EncodeProgramCategory(string inputMode, bool tsg_Enabled, short presetNumber, int maximumNumberOfNormalPresets)
        {
            // Presets with category None produce no variables at all.
            var category = BtleProgramGattMapping.GetPresetCategory(presetNumber, maximumNumberOfNormalPresets);
            if (category == PresetCategory.None)
                yield break;
            var countAndStart = BtleProgramGattMapping.GetCountAndStartIndex(presetNumber, maximumNumberOfNormalPresets).ToArray();
            if (!countAndStart.Any())
                yield break;
            
            // The mapping returns the slot count first and the start index last; for a result of
            // [2, 5] the loop yields categories for GATT indices 5 and 6.
            int count = countAndStart.First();
            int start = countAndStart.Last();

            // Enum.Parse throws if inputMode is not the name of an InputModeType member.
            var inputModeType = (InputModeType) Enum.Parse(typeof(InputModeType), inputMode);
            for (int relativeIndex = 0; relativeIndex < count; ++relativeIndex) {
                var programCategory = GetProgramCategory(category, inputModeType, tsg_Enabled, relativeIndex);
                yield return new GattVariable(LeaProgramCategory, programCategory, start + relativeIndex);
            }
        }
       
        private static byte GetProgramCategory(PresetCategory presetCategory, InputModeType inputMode, bool tsgEnabled, int relativeIndex)
        {
            // An enabled TSG overrides both the preset category and the input mode, giving 0xFF
            // for every slot.
            if (tsgEnabled)
            {
                return 0xFF;
            }            
            switch (presetCategory)
            {
                case PresetCategory.Normal:
                    // Normal presets take the mapped byte: VirtualTSG gives 0xFF, Telecoil gives
                    // 0xC8, and any other mode gets 0x01.
                    if(Mapping.ContainsKey(inputMode))
                        return Mapping[inputMode];
                    return 0x01;//Normal
                case PresetCategory.Special:
                    if (inputMode == InputModeType.Telecoil)
                    {
                        return 0xC8;//HasTwoDescription
                    }
                    return 0x01;
                case PresetCategory.StartUp:
                    return 0xC9; //DescriptionNotAvailable
                case PresetCategory.MusicCustomization:
                    // Only the second slot of a MusicCustomization preset is marked 0xC9; every
                    // other slot gets 0x01.
                    if (relativeIndex == 1) //Description 2: Description not available
                        return 0xC9;
                    return 0x01;
                default:
                    return 0x01;//Normal
            }
        }
    }
}
