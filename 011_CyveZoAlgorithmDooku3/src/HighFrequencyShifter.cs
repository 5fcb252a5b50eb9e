/*
 * Declares the shifter settings as blackboard properties and supplies the static rules that link
 * them. The recipe step picks a master mode name from a dictionary keyed by shadow mode, or forces
 * "Off". SetHighFrequencyShifterMode then looks that name up in the config table to get a shift
 * mode and a bandsplit mode. Two validators check the dictionary values and the table's master
 * modes against the comma-separated list of possible modes. ConvertPhsrotToFrequencyShift turns
 * the masked increment and hold values into a shift in Hz.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Algorithm.Core;
using CyveZo.Algorithm.Dooku3;
using CyveZo.Algorithm.Dooku3.TypesAndConverters;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Each table entry is written as MasterMode:ShiftMode;BandsplitMode. Every master mode in the
    /// default table (" Mild" after Parse trims it) appears in the default possible-mode list, so
    /// the default table passes the config validator.
    /// </summary>
    [Property("HighFrequencyShifterModeConfig", typeof(HighFrequencyShifterConfigMode[]), UseEqualForComparison = true, CustomSerializerType = typeof(HighFrequencyShifterConfigSerializer), FromConfiguration = true, DefaultValue = "{Off:Off;High (2000 Hz),Very mild:10 Hz;High (2000 Hz), Mild:10 Hz;Mid (1500 Hz),Mild-Moderate:10 Hz;Low (1000 Hz),Moderate:50 Hz;High (2000 Hz),Moderate-Strong:50 Hz;Mid (1500 Hz),Strong:100 Hz;High (2000 Hz),Extra Strong:200 Hz;High (2000 Hz)}")]
    [Property("HighFrequencyShifterPossibleShiftModes", typeof(string), FromConfiguration = true, DefaultValue = "Off,Very mild,Mild,Mild-Moderate,Moderate,Moderate-Strong,Strong,Extra Strong")]
    [Property("HighFrequencyShifterActualShift", typeof(double), MinValue = 0d, MaxValue = 1000d, DefaultValue = 0d)]
    [Property("AfxdfsHighFrequencyShifterMode", typeof(Dictionary<string, string>), CustomSerializerType = typeof(DictionarySerializer<string, string>), FromConfiguration = true, DefaultValue = "{*InitFree:Mild}")]
    public class HighFrequencyShifter : BlackboardComponent
    {
        public static void ConvertPhsrotToFrequencyShift(int sampleRate, bool highFrequencyShifterEnable, short highFrequencyShifterPhsrotnHold, 
            short highFrequencyShifterPhsrotincMask, out double highFrequencyShifterActualShift)
        {
            // Only the low 12 bits are kept, so the value lies in 0..4095 whatever the short's
            // sign bit is; a masked value of zero means no shift.
            int highFrequencyShifterPhsrotincMaskUnsign = highFrequencyShifterPhsrotincMask & 0x0FFF;  // unsigned
            if (!highFrequencyShifterEnable || highFrequencyShifterPhsrotincMaskUnsign == 0)
            {
                highFrequencyShifterActualShift = 0;
            }
            else
            {
                // The cast to double makes the division fractional. The result reduces to mask /
                // hold / 256 * sampleRate; e.g. mask 64, hold 4 and sampleRate 16000 give 64/4 =
                // 16, then 16/256 = 0.0625 cycles per sample, then times 16000 = 1000 Hz.
                double meanFrequency = ((double)highFrequencyShifterPhsrotincMaskUnsign /
                                        highFrequencyShifterPhsrotnHold) / 256 * 2 * Math.PI;  // unit rad/sample
                highFrequencyShifterActualShift = meanFrequency * sampleRate / 2 / Math.PI;     // Hz
            }
        }

        public static void SetHighFrequencyShifterMode(string highFrequencyShifterMode,
       HighFrequencyShifterConfigMode[] highFrequencyShifterModeConfig, out string highFrequencyShifterBandsplitMode,
       out string highFrequencyShifterShiftMode)
        {
            try
            {
                // Single needs exactly one entry whose MasterMode equals the name,
                // case-sensitively, so both a missing and a duplicated master mode fail here.
                var mode =
                    highFrequencyShifterModeConfig.Single(
                        s => s.MasterMode == highFrequencyShifterMode);
                highFrequencyShifterBandsplitMode = mode.HighFrequencyShifterBandsplitMode;
                highFrequencyShifterShiftMode = mode.HighFrequencyShifterShiftMode;

            }
            catch (ArgumentException e)
            {
                throw new ArgumentException("Error: unknown HighFrequencyShifterShiftMode " + e.Message);
            }
        }

        [PropertyTransformation]
        public static void SetHighFrequencyShifterModeRecipe(
                Dictionary<string, string> afxdfsHighFrequencyShifterMode,
                string afxdfsShadowMode,
                int frequencyLoweringCorrectedHandles,
                out string highFrequencyShifterMode)
        {
            // A mode is taken only when the shadow mode has an entry and
            // frequencyLoweringCorrectedHandles is zero; otherwise the shifter is forced "Off".
            // E.g. {X:"Mild "} with shadow X gives "Mild" when handles is 0 and "Off" when it is
            // 1.
            if (afxdfsHighFrequencyShifterMode.ContainsKey(afxdfsShadowMode) && frequencyLoweringCorrectedHandles == 0)
            {
                string mode = afxdfsHighFrequencyShifterMode[afxdfsShadowMode];
                highFrequencyShifterMode = mode.Trim();
            }
            else
            {
                highFrequencyShifterMode = "Off";
            }
        }

        [PropertyValidator("AfxdfsHighFrequencyShifterMode", "HighFrequencyShifterPossibleShiftModes")]
        public static void ValidateHighFrequencyShifterMode(Dictionary<string, string> afxdfsHighFrequencyShifterMode, string highFrequencyShifterPossibleModes)
        {
            // The possible modes are trimmed after splitting, but dictionary values are compared
            // as stored, so each value must match a listed name exactly, including case.
            var validModes = highFrequencyShifterPossibleModes.Split(',');
            var goodModes = validModes.Select(mode => mode.Trim()).ToList();

            if (afxdfsHighFrequencyShifterMode.Values.Any(mode => !goodModes.Contains(mode)))
            {
                throw new PropertyValidationException("Invalid High Frequency Shift mode, should be within " + highFrequencyShifterPossibleModes);
            }
        }

        [PropertyValidator("HighFrequencyShifterModeConfig", "HighFrequencyShifterPossibleShiftModes")]
        public static void HighFrequencyShifterConfigModeValidator(HighFrequencyShifterConfigMode[] highFrequencyShifterModeConfig, string highFrequencyShifterPossibleShiftModes)
        {
            var validModes = highFrequencyShifterPossibleShiftModes.Split(',');
            var goodModes = validModes.Select(mode => mode.Trim()).ToList();

            // Parse has already trimmed MasterMode, so only the list needs trimming here; shift
            // and bandsplit modes are not checked.
            if (highFrequencyShifterModeConfig.Any(mode => !goodModes.Contains(mode.MasterMode)))
            {
                throw new PropertyValidationException("Invalid High Frequency Shifter mode Config, should be within " + highFrequencyShifterPossibleShiftModes);
            }
        }
    }
}
