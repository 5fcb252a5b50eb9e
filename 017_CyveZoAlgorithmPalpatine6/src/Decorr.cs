/*
 * Reads decorrelation mode strings of the form "MasterMode:DecorrMode;DecorrBandsplitMode", writes
 * them back, and turns configuration properties into derived decorrelation and adaptive-reference
 * values. The Property attributes on Decorr declare each property's name, type, default and range.
 * Its static methods read some of these properties and produce others through out parameters whose
 * names match those properties. The high-frequency-shift chain runs in order:
 * SetHighFrequencyShiftModeRecipe picks a mode name for the shadow mode, and
 * HighFrequencyShiftMode looks that name up in the config array. The forgetting factor and the
 * clamp each go from a desired value, through offset rules, to an actual value, and then to short
 * values. Validators reject dictionary and config entries that are not among the allowed modes.
 */
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Palpatine6
{
    public class DecorrelationConfigMode
    {
        /// <summary>
        /// Parse uses this message for both of its shape checks, so one text covers a missing colon
        /// and a missing semicolon alike.
        /// </summary>
        private const string formatError_ = "The format of the DecorrelationModeConfig is not correct, should be in [MasterMode:DecorrMode;DecorrBandSplitMode]";

        public string DecorrMode { get; set; }
        public string DecorrBandsplitMode { get; set; }

        public string MasterMode { get; set; }

        /// <summary>
        /// Needs exactly one ':' and exactly one ';' after it, or throws FormatException. A null
        /// string fails at Split. Only MasterMode is trimmed, so " Mild:10 Hz;Mid (1500 Hz)" gives
        /// MasterMode "Mild", DecorrMode "10 Hz" and DecorrBandsplitMode "Mid (1500 Hz)". Spaces
        /// around ';' stay in the other two parts.
        /// </summary>
        public static DecorrelationConfigMode Parse(string modeString)
        {
            DecorrelationConfigMode mode = new DecorrelationConfigMode();
            var strs = modeString.Split(':');
            if (strs.Length != 2)
            {
                throw new FormatException(formatError_);
            }

            mode.MasterMode = strs[0].Trim();
            var strs2 = strs[1].Split(';');
            if (strs2.Length != 2)
            {
                throw new FormatException(formatError_);
            }
            mode.DecorrMode = strs2[0];
            mode.DecorrBandsplitMode = strs2[1];
            return mode;
        }
        /// <summary>
        /// Builds the same shape Parse reads, so its output parses back to an equal object, apart
        /// from any whitespace that Parse trimmed from the master mode.
        /// </summary>
        public override string ToString()
        {
            return MasterMode + ":" + DecorrMode + ";" + DecorrBandsplitMode;
        }
        /// <summary>
        /// Two instances are equal when all three strings match exactly, ordinal and
        /// case-sensitive. Anything that is not a DecorrelationConfigMode is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var config = obj as DecorrelationConfigMode;
            if (config == null)
            {
                return false;
            }
            return (config.MasterMode == this.MasterMode && config.DecorrMode == this.DecorrMode && config.DecorrBandsplitMode == this.DecorrBandsplitMode);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }


    /// <summary>
    /// Passes the string form through Parse and ToString so the property system can read and write
    /// values of this type. Serialize casts its argument, so any other type throws
    /// InvalidCastException, and null fails when ToString is called on it.
    /// </summary>
    public class DecorrelationConfigSerializer : ValueSerializer, IStringSerializer<DecorrelationConfigMode>
    {
        public DecorrelationConfigMode FromString(string text)
        {
            return DecorrelationConfigMode.Parse(text);
        }

        public string ToString(DecorrelationConfigMode instance)
        {
            return instance.ToString();
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((DecorrelationConfigMode)value);
        }
    }

    // The high-frequency-shift config default pairs each name in HighFrequencyShift.PossibleModes
    // with a decorrelation setting and a bandsplit setting. The Desired values are configured, and
    // the Actual values are derived from them by the methods below.
    [Property("Afxdfs.AdaptiveReference.Enable", typeof(Dictionary<string, string>), FromConfiguration = true, DefaultValue = "{}", CustomSerializerType = typeof(DictionarySerializer<string>))]
    [Property("Afxdfs.HighFrequencyShift.Mode", typeof(Dictionary<string, string>), FromConfiguration = true, DefaultValue = "{*InitFree:Mild}", CustomSerializerType = typeof(DictionarySerializer<string>))]
    [Property("DecorrActualFreqShift", typeof(double), DefaultValue = 0.0, MinValue = 0, MaxValue = 1000)]
    [Property("Decorr.HighFrequencyShiftModeConfig", typeof(DecorrelationConfigMode[]), CustomSerializerType = typeof(DecorrelationConfigSerializer), FromConfiguration = true, DefaultValue = "{Off:Off;High (2000 Hz),Very mild:10 Hz;High (2000 Hz), Mild:10 Hz;Mid (1500 Hz),Mild-Moderate:10 Hz;Low (1000 Hz),Moderate:50 Hz;High (2000 Hz),Moderate-Strong:50 Hz;Mid (1500 Hz),Strong:100 Hz;High (2000 Hz),Extra Strong:200 Hz;High (2000 Hz)}")]
    [Property("HighFrequencyShift.PossibleModes", typeof(String), FromConfiguration = true, DefaultValue = "Off,Very mild,Mild,Mild-Moderate,Moderate,Moderate-Strong,Strong,Extra Strong")]
    [Property("DesiredAdaptiveRef.ForgettingFactor", typeof(double), FromConfiguration = true, DefaultValue = 120.0, MinValue = 0, MaxValue = 1500)]
    [Property("ActualAdaptiveRef.ForgettingFactor", typeof(double), DefaultValue = 0.0, MinValue = 0, MaxValue = 1500)]
    [Property("OffsetRulesAdaptiveRefForgettingFactor", typeof(ParameterOffsets), FromConfiguration = true, IsShared = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "", Description = "Leave empty if no offset required")]
    [Property("AdaptiveRef.InterleaveOffseted", typeof(short))]
    [Property("AdaptiveRef.ForgettingFactorOffseted", typeof(short))]
    [Property("DesiredAdaptiveRef.Clamp", typeof(double), FromConfiguration = true, DefaultValue = 8.0, MinValue = 0, MaxValue = 16)]
    [Property("ActualAdaptiveRef.Clamp", typeof(double), DefaultValue = 0.0, MinValue = 0, MaxValue = 16)]
    [Property("OffsetRulesAdaptiveRefClamp", typeof(ParameterOffsets), FromConfiguration = true, IsShared = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "", Description = "Leave empty if no offset required")]
    [Property("AdaptiveRef.ClampOffseted", typeof(short))]
    public class Decorr : BlackboardComponent
    {
        // Takes the low 12 bits of the increment mask, divides them by the hold count and by 256,
        // and treats the result as a phase step in cycles per sample, converted to radians.
        // Multiplying by the sample rate and dividing by 2π gives hertz. Example: mask 16, hold 4,
        // 16000 Hz gives 16/4/256 = 1/64 cycle, which is 250 Hz.
        public static void DecorrFreqShift(int sampleRate,
                                              bool decorrEnable,
                                              short decorrPhsrotnLoop,
                                              short decorrPhsrotnHold,
                                              short decorrPhsrotinvnHold,
                                              short decorrPhsrotincMask,
                                              out double decorrActualFreqShift)
        {
            double phaseRotationIncrement = 0.0;
            // Only bits 0 to 11 count, giving 0 to 4095. A mask whose low 12 bits are all zero
            // counts as disabled, even if higher bits are set.
            int incrementMask = decorrPhsrotincMask & 0xFFF;
            if (!decorrEnable || incrementMask == 0)
            {
               decorrActualFreqShift = 0.0;
               return;
            }

            if (incrementMask != 0)
            {
                // The division is done in double, so a hold of 0 gives infinity instead of
                // throwing.
                phaseRotationIncrement = (double)incrementMask / decorrPhsrotnHold / 256.0 * 2.0 * Math.PI;
            }

            decorrActualFreqShift = phaseRotationIncrement * sampleRate / 2.0 / Math.PI;                      
        }

        // Single needs exactly one config entry whose MasterMode equals the mode, ordinal and
        // case-sensitive. Zero or several matches make Single throw InvalidOperationException,
        // which passes through unchanged. A null array raises ArgumentNullException, which the
        // handler below wraps.
        public static void HighFrequencyShiftMode(string highFrequencyShift_Mode,
                                                  DecorrelationConfigMode[] decorr_HighFrequencyShiftModeConfig,
                                                  out string decorr_Bandsplit_Mode,
                                                  out string decorr_Mode)
        {
            try
            {
                var config = decorr_HighFrequencyShiftModeConfig.Single(s => s.MasterMode == highFrequencyShift_Mode);
                decorr_Bandsplit_Mode = config.DecorrBandsplitMode;
                decorr_Mode = config.DecorrMode;
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException("Error: unknown HighFrequencyShift.Mode " + ex.Message);
            }
        }

        // Picks the value stored under the current shadow mode and trims it. If there is no such
        // key, the mode is "Off", which matches the "Off" entry in the default config.
        [PropertyTransformation]
        public static void SetHighFrequencyShiftModeRecipe(Dictionary<string, string> afxdfs_HighFrequencyShift_Mode, string afxdfs_ShadowMode, out string highFrequencyShift_Mode)
        {
            if (afxdfs_HighFrequencyShift_Mode.ContainsKey(afxdfs_ShadowMode))
            {
                var value = afxdfs_HighFrequencyShift_Mode[afxdfs_ShadowMode];
                highFrequencyShift_Mode = value.Trim();
            }
            else
            {
                highFrequencyShift_Mode = "Off";
            }
        }

        // The desired value and the chosen offset options go to the offset rules, and their result
        // becomes the actual forgetting factor.
        public static void AdaptiveRefForgettingFactorTransformation(string chosenOffsetOptions, double desiredAdaptiveRef_ForgettingFactor,
                                                                     ParameterOffsets offsetRulesAdaptiveRefForgettingFactor,
                                                                     out double actualAdaptiveRef_ForgettingFactor)
        {
            actualAdaptiveRef_ForgettingFactor = offsetRulesAdaptiveRefForgettingFactor.ApplyOffsetTo(desiredAdaptiveRef_ForgettingFactor, chosenOffsetOptions);
        }


        // Computes gamma = 1 - exp(-2.3·blockSize·order / (factor·sampleRate)) and picks the
        // interleave from it. Gamma above 2^-7 halves the filter order, below 2^-12 doubles it,
        // and anything between keeps it. Example: factor 120, 16000 Hz, block 32, order 4 gives
        // gamma ≈ 0.000153, which is below 2^-12 ≈ 0.000244, so the interleave is 8. A factor of 0
        // makes gamma exactly 1, so the order is halved.
        public static void ForgettingFactorTransformation(double actualAdaptiveRef_ForgettingFactor, int afxdfs_Feedback_FilterOrder,
                                                                                                     short blockSize,
                                                                                                     int sampleRate,
                                                                                                     out short adaptiveRef_InterleaveOffseted,
                                                                                                     out short adaptiveRef_ForgettingFactorOffseted)

        {
            double gamma = -1 / (actualAdaptiveRef_ForgettingFactor * sampleRate / (2.3 * blockSize * afxdfs_Feedback_FilterOrder));
                   gamma = (1 - Math.Exp(gamma));
            int halveInterleave = 0;

            if (gamma > Math.Pow(2, -7))
            {
                // Integer division, so an odd order rounds down: order 5 gives 2.
                halveInterleave = afxdfs_Feedback_FilterOrder / 2;
            }
            else if (gamma < Math.Pow(2, -12))
            {
                halveInterleave = afxdfs_Feedback_FilterOrder * 2;
            }
            else
            {
                halveInterleave = afxdfs_Feedback_FilterOrder;
            }
           
            adaptiveRef_InterleaveOffseted = (short)halveInterleave;
            // Gamma is narrowed to float before Conversions.Single2SFix16 turns it into the short
            // output.
            adaptiveRef_ForgettingFactorOffseted = Conversions.Single2SFix16((float)gamma);
        }

        // Works like the forgetting-factor offset step, but on the clamp value and its own rule
        // set.
        public static void AdaptiveRefClampTransformation(string chosenOffsetOptions,
                                                          double desiredAdaptiveRef_Clamp,
                                                          ParameterOffsets offsetRulesAdaptiveRefClamp,
                                                          out double actualAdaptiveRef_Clamp)
        {
            actualAdaptiveRef_Clamp = offsetRulesAdaptiveRefClamp.ApplyOffsetTo(desiredAdaptiveRef_Clamp, chosenOffsetOptions);
        }

        public static void AdaptiveReferenceClampFrontTransformation(double actualAdaptiveRef_Clamp,
                                                                     int afxdfs_Upscale,
                                                                     int afxdfs_ClampSumScale,
                                                                     out short adaptiveRef_ClampOffseted)
        {
            // Uses a sum scale of 1, so only the upscale divides the clamp.
            adaptiveRef_ClampOffseted = LogBReference(actualAdaptiveRef_Clamp, afxdfs_Upscale, 1);
        }


        // Each value, once trimmed, must be exactly "On" or "Off", case-sensitive. Keys are not
        // checked, and an empty dictionary passes.
        [PropertyValidator("Afxdfs.AdaptiveReference.Enable")]
        public static void AdatpiveReferenceEnableValidator(Dictionary<string, string> afxdfs_AdaptiveReference_Enable)
        {
            foreach (var mode in afxdfs_AdaptiveReference_Enable.Values)
            {
                if (mode.Trim() != "Off" && mode.Trim() != "On")
                {
                    throw new PropertyValidationException("Invalid adaptive reference mode, should be within [On,Off]");
                }
            }
        }

        [PropertyValidator("Afxdfs.HighFrequencyShift.Mode", "HighFrequencyShift.PossibleModes")]
        public static void HighFrequencyShiftModeValidator(Dictionary<string, string> afxdfs_HighFrequencyShift_Mode, string highFrequencyShift_PossibleModes)
        {
            // The allowed modes are trimmed, but dictionary values are compared as stored, so "
            // Mild" is rejected here even though SetHighFrequencyShiftModeRecipe would trim it.
            var strModes = highFrequencyShift_PossibleModes.Split(',').Select(mode => mode.Trim());
            foreach (var mode in afxdfs_HighFrequencyShift_Mode.Values)
            {
                if (!strModes.Contains(mode))
                {
                    throw new PropertyValidationException("Invalid High Frequency Shift mode, should be within " + highFrequencyShift_PossibleModes);
                }
            }
        }

        // Checks only that each entry's master mode is allowed. A possible mode with no entry
        // passes, and so do duplicate master modes, but either case later makes Single in
        // HighFrequencyShiftMode throw.
        [PropertyValidator("Decorr.HighFrequencyShiftModeConfig", "HighFrequencyShift.PossibleModes")]
        public static void HighFrequencyShiftConfigModeValidator(DecorrelationConfigMode[] decorr_HighFrequenyShiftModeConfig, string highFrequencyShift_PossibleModes)
        {
            var strModes = highFrequencyShift_PossibleModes.Split(',').Select(mode => mode.Trim());
            foreach (var config in decorr_HighFrequenyShiftModeConfig)
            {
                if (!strModes.Contains(config.MasterMode))
                {
                    throw new PropertyValidationException("Invalid High Frequency Shift mode Config, should be within " + highFrequencyShift_PossibleModes);
                }
            }
        }

        // Same lookup as the high-frequency-shift recipe: the trimmed value for the shadow mode,
        // or "Off" when the key is missing.
        [PropertyTransformation]
        public static void SetAdaptiveReferenceModeRecipe(Dictionary<string, string> afxdfs_AdaptiveReference_Enable, string afxdfs_ShadowMode, out string afxdfs_AdaptiveRef_Enable)
        {
            if (afxdfs_AdaptiveReference_Enable.ContainsKey(afxdfs_ShadowMode))
            {
                var value = afxdfs_AdaptiveReference_Enable[afxdfs_ShadowMode];
                afxdfs_AdaptiveRef_Enable = value.Trim();
            }
            else
            {
                afxdfs_AdaptiveRef_Enable = "Off";
            }
        }

        #region helper
        // Converts the ratio clamp/(upscale·clampSumScale) to decibels and maps it linearly, at
        // 128 steps per 3 dB, around 8192 for 0 dB. The result is capped at 8191, so any ratio of
        // 1 or more gives 8191. Example: clamp 8, upscale 16 gives ratio 0.5, about -3.01 dB,
        // about -128.4 steps, so 8063.56, which truncates to 8063.
        static short LogBReference(double clamp, int upscale, int clampSumScale)
        {
            var maxPow2 = 8192;

            var value = clamp / (upscale * clampSumScale);
            value = 10.0 * Math.Log10(value);
            value = value * 128.0 / 3.0 + maxPow2;

            return Math.Min((short)(float)value, (short)(maxPow2 - 1));
        }

        #endregion
    }
}
