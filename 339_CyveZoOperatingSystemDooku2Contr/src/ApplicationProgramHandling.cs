/*
 * Publishes the firmware entry point as the application start address and converts per-preset
 * program names and program categories to and from GATT variables. The attributes declare the
 * properties and attach each static method to them as a validator, encoder or decoder. Program
 * names are always a three-element string array that is checked against configured length bounds.
 * When decoded, each name is padded or cut to fit those bounds. Category encoding works out a
 * start index and slot count for the preset and yields one category byte per slot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyveZo.Ratatosk.Product;
using System.Linq;
using CyveZo.Algorithm.Dooku2;
using CyveZo.Ratatosk;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// ProgramName defaults to three "Unused" entries, which matches the three-element rule in
    /// ValidateProgramName. PresetNumber defaults to -1, which makes DecodeProgramName return null
    /// until a real preset number is set.
    /// </summary>
    [Property("ApplicationStartAddress", typeof(int), DefaultValue = 0)]
    [Property("ApplicationNvramLoadAddress", typeof(short), DefaultValue = (short) 0, Description = "Address of the application code slot")]
    [Property("PresetNumber", typeof(short), DefaultValue = (short) -1)]
    [Property("DoBeepWhenArrivingAtPreset", typeof(bool), DefaultValue = true)]
    [Property("ProgramName", typeof(string[]), IsVisibleOn = "SoundProcessing", DefaultValue = new[] { "Unused","Unused","Unused" })]
    [Property("ProgramNameMinLength", typeof(int), FromConfiguration = true, DefaultValue = 3, MinValue = 0 )]
    [Property("ProgramNameMaxLength", typeof(int), FromConfiguration = true, DefaultValue = 27, MinValue = 0)]
    [Property("UnusedProgramName", typeof(string), IsVisibleOn = "SoundProcessing", DefaultValue = "Unused", AllowedValues = new[] { "Unused" })]
    public class ApplicationProgramHandling : BlackboardComponent
    {
        // Raw category bytes that replace NormalProgram for NormalAsRam presets. Input modes not
        // listed here fall back to ProgramCategory.NormalProgram.
        static readonly Dictionary<InputModeType, byte> Mapping = new Dictionary<InputModeType, byte>() { { InputModeType.TinnitusSoundGenerator, 0xFF }, { InputModeType.WindNoiseReductionTest, 0xC8 } };

        private const string LeaProgramCategory = "LEAProgramCategory";

        private const string LeaProgramName = "LEAProgramName";

        // Ordered before the preset write trigger so the start address holds the current entry
        // point when the preset is written.
        [RunBefore("PresetHandler.WriteToPresetTrigger")]
        public void SetApplicationStartAddress()
        {
            Blackboard.Properties["ApplicationStartAddress"].Value = Blackboard.Firmware.EntryPoint;
        }

        [ForeignEntityEncoder("ApplicationStartAddress")]
        public static ForeignFirmwareVariable EncodeApplicationStartAddress(Ratatosk.ReadOnlyDictionary<string, VariableSymbol> foreignVariables, int applicationStartAddress)
        {
            // A variable is produced only when the firmware symbol table contains VY_Init_Ptr.
            // Otherwise null is returned and nothing is encoded.
            if (foreignVariables.ContainsKey("VY_Init_Ptr"))
                return new ForeignFirmwareVariable("VY_Init_Ptr", applicationStartAddress.ToInt16Array());            

            return null;
        }

        [PropertyValidator("ProgramName", "ProgramNameMinLength", "ProgramNameMaxLength")]
        public static void ValidateProgramName(string[] val, int minLen, int maxLen)
        {
            if (val == null)
            {
                throw new PropertyValidationException("ProgramName Must be not be null");
            }

            if (val.Length != 3)
            {
                throw new PropertyValidationException("ProgramName must be an string[] of 3 elements");
            }

            // One check covers both a null entry and a bad length. With the defaults (3 and 27),
            // "Unused" (6 characters) passes and "ab" fails.
            if (val.Any(p => p == null || p.Length < minLen || p.Length > maxLen))
            {
                throw new PropertyValidationException("Element must not be null."
                    + "The number of characters per element must be in range[" + minLen + ", " + maxLen + "]");
            }
        }

        [PropertyValidator("ProgramNameMinLength", "ProgramNameMaxLength")]
        public static void ValidateMinLength(int minLen, int maxLen)
        {
            // This and ValidateMaxLength test the same condition, each keyed on a different
            // property first. Equal bounds pass; only a minimum above the maximum is rejected.
            if(minLen > maxLen)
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

        [PropertyDecoder("ProgramName"),
        PropertyDecoderDependencies("PresetNumber", "MaximumNumberOfNormalPresets", "ProgramNameMinLength", "ProgramNameMaxLength","UnusedProgramName")]
        public static string[] DecodeProgramName(ReadOnlyCollection<GattVariable> vars, short presetNumber, int maximumNumberOfNormalPresets,
            int minLen, int maxLen, string unusedName)
        {
            //In case of not being a normal preset
            if (presetNumber < 0)
                return null;

            // The array passed to DecodeArrayProperty is seeded with the unused name in all three
            // slots.
            var programNames = new[] { unusedName, unusedName, unusedName };

            //Fetch the name from the gattvariables
            programNames = BtleProgramGattMapping.DecodeArrayProperty(vars, programNames, LeaProgramName, presetNumber, maximumNumberOfNormalPresets);

            // DecodeArrayProperty may return null, which is passed through unchanged. Otherwise
            // every name goes through SetName, and a null element there throws
            // ArgumentNullException.
            if (programNames != null)
                programNames = programNames.Select(n => SetName(n, minLen, maxLen)).ToArray();

            return programNames;
        }

        // Forces a decoded name into the configured length range. With min 3 and max 27, "P1"
        // becomes "P1 " (right-padded with spaces), a 10-character name is returned as is, and a
        // 30-character name is cut to its first 27 characters.
        private static string SetName(string n, int minLen, int maxLen)
        {
            if(n == null)
                throw new ArgumentNullException("n", "Program name should not be null");

            if (n.Length < minLen)
                return n.PadRight(minLen);
            else if (n.Length <= maxLen)
                return n;
            else
                return n.Substring(0,maxLen);
        }


        [PropertyEncoder("InputMode", "Tsg.Enabled", "PresetNumber", "MaximumNumberOfNormalPresets")]
        public static IEnumerable<GattVariable> EncodeProgramCategory(string inputMode, bool tsg_Enabled, short presetNumber, int maximumNumberOfNormalPresets)
        {
            // Presets with category None produce no variables. Because this is an iterator, the
            // check and everything below run only when the result is enumerated.
            var category = BtleProgramGattMapping.GetPresetCategory(presetNumber, maximumNumberOfNormalPresets);

            if (category == PresetCategory.None)
                yield break;

            // The helper's first element is used as the slot count and its last as the start
            // index. An empty result yields nothing.
            var results = BtleProgramGattMapping.GetCountAndStartIndex(presetNumber, maximumNumberOfNormalPresets).ToArray();

            if (!results.Any())
                yield break;

            var programStrings = results.First();
            var start = results.Last();

            // Enum.Parse throws for a mode string that is not an InputModeType member. As with the
            // rest of the iterator, this happens only when the result is enumerated.
            var inputModeType = (InputModeType)Enum.Parse(typeof(InputModeType), inputMode);

            // Each slot gets its own variable at start + relativeIndex. For example, start 4 with
            // count 2 writes indices 4 and 5.
            for (var relativeIndex = 0; relativeIndex < programStrings; relativeIndex++)
            {
                var programCategory = GetProgramCategory(category, inputModeType, tsg_Enabled, relativeIndex);

                //Set the compiled category to GA_LEA_PROGRAM_CATEGORY array on the gatt layout
                yield return new GattVariable(LeaProgramCategory, programCategory, start + relativeIndex);
            }
        }

        private static byte GetProgramCategory(PresetCategory presetCategory, InputModeType inputMode,
            bool tsgEnabled, int relativeIndex)
        {
            // An enabled tinnitus sound generator overrides both the preset category and the input
            // mode.
            if (tsgEnabled)
            {
                return (byte)ProgramCategory.TinnitusSoundGenerator;
            }

            switch (presetCategory)
            {
                case PresetCategory.NormalAsRam:
                    return Mapping.ContainsKey(inputMode) ? Mapping[inputMode] : (byte)ProgramCategory.NormalProgram;
                case PresetCategory.Wnr:
                    return inputMode == InputModeType.WindNoiseReductionTest ? (byte) ProgramCategory.WindNoiseReductionProgram : (byte) ProgramCategory.NormalProgram;
                case PresetCategory.WnrProgramAsRom:
                    return (byte) ProgramCategory.WindNoiseReductionProgramAddonAsRom;
                case PresetCategory.WnrProgramAsRam:
                    // Only the second slot (relativeIndex 1) gets the ROM add-on category; every
                    // other slot is marked NormalProgram.
                    return relativeIndex == 1 ? (byte) ProgramCategory.WindNoiseReductionProgramAddonAsRom : (byte) ProgramCategory.NormalProgram;
                default:
                    return (byte) ProgramCategory.NormalProgram;
            }
        }
    }
}
