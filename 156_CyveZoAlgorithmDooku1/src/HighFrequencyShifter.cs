/*
 * Parses and prints a "MasterMode:ShiftMode;BandsplitMode" triple, and holds static property
 * transformations and validators for a high frequency shifter component.
 * SetHighFrequencyShifterModeRecipe uses the shadow mode to pick a master mode from the configured
 * dictionary. HighFrequencyShifterMode then looks that master mode up in the config array to get
 * the shift and bandsplit strings. The two validators check configured values against the
 * comma-separated list of possible modes. FreqShift works on its own, turning phase rotation
 * register values into a shift in Hz.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using PropertyAttribute = CyveZo.Ratatosk.Product.PropertyAttribute;

namespace CyveZo.Algorithm.Dooku1
{
#pragma warning disable CS1591

    /// <summary>
    /// Convenience class to hold a complete set of shift configurations.
    /// </summary>
    public class HighFrequencyShifterConfigMode
    {
        public string HighFrequencyShifterShiftMode { get; set; }
        public string HighFrequencyShifterBandsplitMode { get; set; }
        public string MasterMode { get; set; }
        private const string FormatError = "The format of the HighFrequencyShifterModeConfig is not correct, should be in [MasterMode:HighFrequencyShifterShiftMode;HighFrequencyShifterBandsplitMode]";

        public static HighFrequencyShifterConfigMode Parse(string modeString)
        {
            var res = new HighFrequencyShifterConfigMode();
            // The string must hold exactly one ':' and, after it, exactly one ';'; anything else
            // throws FormatException. For example, " Mild:10 Hz;Mid (1500 Hz)" gives MasterMode
            // "Mild", shift "10 Hz" and bandsplit "Mid (1500 Hz)".
            var master = modeString.Split(':');
            if(master.Length != 2) throw new FormatException(FormatError);
            // Only the master mode is trimmed, which drops the leading space that follows each
            // comma in the default config list; the shift and bandsplit parts keep any surrounding
            // whitespace.
            res.MasterMode = master[0].Trim();
            var modes = master[1].Split(';');
            if (modes.Length != 2) throw new FormatException(FormatError);
            res.HighFrequencyShifterShiftMode = modes[0];
            res.HighFrequencyShifterBandsplitMode = modes[1];
            return res;
        }

        public override string ToString()
        {
            // Gives back the Parse format, so a parsed value serializes to an equivalent string,
            // apart from whitespace trimmed off the master mode.
            return $"{MasterMode}:{HighFrequencyShifterShiftMode};{HighFrequencyShifterBandsplitMode}";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is HighFrequencyShifterConfigMode o)) return false;
            // Compares all three fields with ordinal string equality, so two entries are equal
            // only when every part matches exactly, including case and spaces.
            return o.MasterMode == MasterMode && o.HighFrequencyShifterShiftMode == HighFrequencyShifterShiftMode && o.HighFrequencyShifterBandsplitMode == HighFrequencyShifterBandsplitMode;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the three hashes with the multiplier 397. The unchecked block lets
                // overflow wrap instead of throwing, and a null field adds 0, which keeps the hash
                // consistent with Equals.
                var hash = MasterMode?.GetHashCode() ?? 0;
                hash = hash * 397 ^ (HighFrequencyShifterShiftMode?.GetHashCode() ?? 0);
                return hash * 397 ^ (HighFrequencyShifterBandsplitMode?.GetHashCode() ?? 0);
            }
        }
    }
    /// <summary>
    /// Serialized for hw config mode
    /// </summary>
    public class HighFrequencyShifterConfigSerializer : ValueSerializer, IStringSerializer<HighFrequencyShifterConfigMode>
    {
        public HighFrequencyShifterConfigMode FromString(string text)
        {
            return HighFrequencyShifterConfigMode.Parse(text);
        }

        public string ToString(HighFrequencyShifterConfigMode instance)
        {
            return instance.ToString();
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            // Throws InvalidCastException if the value is not a HighFrequencyShifterConfigMode.
            return ToString((HighFrequencyShifterConfigMode) value);
        }
    }



    /// <summary>
    /// Handles Frequency Lowering
    /// </summary>
    [Property("AfxdfsHighFrequencyShifterMode", typeof(Dictionary<string, string>), FromConfiguration = true, CustomSerializerType = typeof(DictionarySerializer<string>),DefaultValue = "{*InitFree:Mild}")]
    [Property("HighFrequencyShifterActualShift", typeof(double), MinValue = 0, MaxValue = 1000, DefaultValue = 0d)]
    [Property("HighFrequencyShifterModeConfig", typeof(HighFrequencyShifterConfigMode[]), FromConfiguration = true, CustomSerializerType = typeof(HighFrequencyShifterConfigSerializer), DefaultValue = "{Off:Off;High (2000 Hz),Very mild:10 Hz;High (2000 Hz), Mild:10 Hz;Mid (1500 Hz),Mild-Moderate:10 Hz;Low (1000 Hz),Moderate:50 Hz;High (2000 Hz),Moderate-Strong:50 Hz;Mid (1500 Hz),Strong:100 Hz;High (2000 Hz),Extra Strong:200 Hz;High (2000 Hz)}")]
    [Property("HighFrequencyShifterPossibleShiftModes", typeof(string), FromConfiguration = true, DefaultValue = "Off,Very mild,Mild,Mild-Moderate,Moderate,Moderate-Strong,Strong,Extra Strong")]
    public class HighFrequencyShifter : BlackboardComponent
    {
        
        /// <summary>
        /// Convert the Hz value from the FLS bands mode into the shift amount
        /// </summary>
        public static void FreqShift(int sampleRate, bool highFrequencyShifterEnable, short highFrequencyShifterPhsrotnLoop, short highFrequencyShifterPhsrotnHold, int highFrequencyShifterPhsrotinvnHold, short highFrequencyShifterPhsrotincMask, out double highFrequencyShifterActualShift)
        {
            // Only the low 12 bits of the mask set the increment, so f lies in 0..4095.
            var f = highFrequencyShifterPhsrotincMask & 0x0FFF;
            if (!highFrequencyShifterEnable || f == 0)
            {
                highFrequencyShifterActualShift = 0.0;
            }
            else
            {
                // The angle per sample is f / hold / 256 turns, in radians. Because the arithmetic
                // is double, a hold of 0 gives infinity instead of throwing.
                var w = ((double)f / highFrequencyShifterPhsrotnHold / 256.0) * 2.0 * Math.PI;
                // Turns radians per sample into Hz, so the result reduces to f * sampleRate /
                // (hold * 256). For example, f=16, hold=1 and sampleRate=16000 give 1000 Hz.
                highFrequencyShifterActualShift = w * sampleRate / 2 / Math.PI;
            }
        }

        /// <summary>
        /// Here we set the shifter shift mode depending on the mode
        /// This is required since the input range in the interface must be able to handle all levels
        /// </summary>
        public static void HighFrequencyShifterMode(string highFrequencyShifterMode, HighFrequencyShifterConfigMode[] highFrequencyShifterModeConfig,out string highFrequencyShifterBandsplitMode, out string highFrequencyShifterShiftMode)
        {
            try
            {
                // Single throws InvalidOperationException when no entry or more than one entry has
                // this master mode. Both cases, and a null config array, are rethrown as
                // ArgumentException.
                var r = highFrequencyShifterModeConfig.Single(s => s.MasterMode == highFrequencyShifterMode);
                highFrequencyShifterBandsplitMode = r.HighFrequencyShifterBandsplitMode;
                highFrequencyShifterShiftMode = r.HighFrequencyShifterShiftMode;
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException("Error: unknown HighFrequencyShifterShiftMode " + e.Message);
            }
            catch (InvalidOperationException e)
            {
                throw new ArgumentException("Error: unknown HighFrequencyShifterShiftMode " + e.Message);
            }
        }

        /// <summary>
        /// Sets the highFrequencyShifterMode depending on the inputs
        /// </summary>
        /// <param name="afxdfsHighFrequencyShifterMode">The afxdfshighFrequencyShifterMode</param>
        /// <param name="afxdfsShadowMode">The current shadow mode</param>
        /// <param name="highFrequencyShifterMode">The highFrequencyShifterMode</param>
        [PropertyTransformation]
        public static void SetHighFrequencyShifterModeRecipe(Dictionary<string, string> afxdfsHighFrequencyShifterMode, string afxdfsShadowMode, string frequencyLoweringMode, out string highFrequencyShifterMode)
        {
            // The dictionary value is used only when the shadow mode is a key and
            // frequencyLoweringMode is exactly "Off" under ordinal comparison. Any other lowering
            // mode forces the shifter to "Off".
            if (afxdfsHighFrequencyShifterMode.ContainsKey(afxdfsShadowMode) && String.CompareOrdinal(frequencyLoweringMode, "Off") == 0)
            {
                highFrequencyShifterMode = afxdfsHighFrequencyShifterMode[afxdfsShadowMode].Trim();
            }
            else
            {
                highFrequencyShifterMode = "Off";
            }
        }

        [PropertyValidator("AfxdfsHighFrequencyShifterMode", "HighFrequencyShifterPossibleShiftModes")]
        public static void HighFrequencyShifterModeValidator(Dictionary<string, string> afxdfsHighFrequencyShifterMode, string highFrequencyShifterPossibleModes)
        {
            // The possible-modes list is split and trimmed, but the dictionary values are compared
            // untrimmed. A value such as " Mild" is rejected here even though the transformation
            // would trim it.
            var goodModes = highFrequencyShifterPossibleModes.Split(',').Select(mode => mode.Trim()).ToList();
            if (afxdfsHighFrequencyShifterMode.Values.Any(mode => !goodModes.Contains(mode)))
                throw new PropertyValidationException("Invalid High Frequency Shift mode, should be within " + highFrequencyShifterPossibleModes);
        }

        [PropertyValidator("HighFrequencyShifterModeConfig", "HighFrequencyShifterPossibleShiftModes")]
        public static void HighFrequencyShifterConfigModeValidator(HighFrequencyShifterConfigMode[] highFrequencyShifterModeConfig,string highFrequencyShifterPossibleShiftModes)
        {
            var goodModes = highFrequencyShifterPossibleShiftModes.Split(',').Select(mode => mode.Trim()).ToList();
            // Only MasterMode is checked, and Parse has already trimmed it; the shift and
            // bandsplit strings are not validated. An empty config array passes.
            if (highFrequencyShifterModeConfig.Any(mode => !goodModes.Contains(mode.MasterMode)))
                throw new PropertyValidationException("Invalid High Frequency Shifter mode Config, should be within " + highFrequencyShifterPossibleShiftModes);
        }
    }
}
