/*
 * Computes and checks the settings for frequency lowering, which maps frequencies above a split
 * point to a compressed value plus a phase-rotation shift. Static validators check configuration
 * tables and corrected vectors. Encoders pack values into DSP commands or a persistent variable.
 * Property transformations form a chain: desired level to actual level, level to kneepoint and
 * ratio, ratio to a compression factor string, and that factor to a resampler response, a target
 * shift and an achievable fixed-point shift. Those results then correct system calibration, gain
 * limits, compressor gains and knee points by remapping frequencies on a logarithmic axis, with no
 * instance state involved.
 */
namespace CyveZo.Algorithm.Dooku2
{
    using MathNet.Numerics;
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.Transformations;
    using CyveZo.Algorithm.Core;
    using CyveZo.Algorithm.Dooku3;
    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.Numeric;
    using CyveZo.Ratatosk.Product;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    #region enums

    /// <summary>
    /// Members are compared by their string form. SetFrequencyLoweringMode stores DfcOff or DfcOn
    /// via ToString, and UpdateCorrectionsHandler enables corrections only when the mode string
    /// equals DfcOn, so renaming a member changes every stored mode value.
    /// </summary>
    public enum FrequencyLoweringModeType
    {
        DfcOff,
        DfcOn
    }

    #endregion

    // In the default level table, levels 1 and 2 use ratio 1.33 and levels 3 to 8 use ratio 2.
    // SetDesiredFrequencyLoweringCompressionMode turns these into factors 0.7500 and 0.5000. The
    // default up and down sample tables map those factors to 4/3 and 2/1, giving 3/4 = 0.75 and
    // 1/2 = 0.5. Kneepoint and factor strings are later looked up by exact match with First, so a
    // key missing from a table throws InvalidOperationException.
    [Property("FrequencyLoweringResampleTransferFunction", typeof(double[]), Description = "Transfer function of current resample module [gain]")]
    [Property("FrequencyLoweringActualBandsplitTable", typeof(Pair<string, short>[]), CustomSerializerType = typeof(PairSerializer<string, short>), 
        DefaultValue = "{(1000;1021),(1250;1275),(1500;1527),(1750;1779),(2000;2031),(2250;2282),(2500;2529),(2750;2778),(3000;3025),(3250;3269),(3500;3511),(3750;3752),(4000;3991),(4250;4230),(4500;4464),(4750;4698),(5000;4932),(5250;5161),(5500;5390),(5750;5616),(6000;5843),(6250;6064),(6500;6285),(6750;6506),(7000;6725),(7250;6941),(7500;7155),(7750;7369),(8000;7582),(8250;7793),(8500;8002),(8750;8210),(9000;8419),(9250;8625),(9500;8831),(9750;9037),(10000;9240)}", 
        Description = "Pre-calculated actual fixed point bandsplit frequency table")]
    [Property("FrequencyLoweringPhsrotActualFreqShift", typeof(short), MinValue = (short)10, MaxValue = (short)10000, DefaultValue = (short)1000, Description = "Actual applied frequency shift [Hz]")]
    [Property("DesiredFrequencyLoweringCompressionMode", typeof(string), DefaultValue = "0.7500", Description = "Desired compression mode value")]
    [Property("ActualFrequencyLoweringCompressionMode", typeof(string), Description = "Actual compression mode value")]
    [Property("FrequencyLoweringCorrectedHandles", typeof(int), DefaultValue = 4, Description = "Maximum number of frequency handles corrected by Frequency lowering")]
    [Property("FrequencyLoweringCorrectedBands", typeof(int), DefaultValue = 8, Description = "Maximum number of frequency bands corrected by Frequency lowering")]
    [Property("FrequencyLoweringCorrectedBandsSyscal", typeof(int), DefaultValue = 9, Description = "Maximum number of frequency bands in system calibration corrected by Frequency lowering")]
    [Property("FrequencyLoweringSystemCalibration", typeof(Vector), Description = "Frequency lowering corrected system calibration")]
    [Property("FrequencyLoweringMaximumSoftGain", typeof(double[]), Description = "Frequency lowering corrected maximum soft gain")]
    [Property("FrequencyLoweringMaximumLoudGain", typeof(double[]), Description = "Frequency lowering corrected maximum loud gain")]
    [Property("FrequencyLoweringMaximumAGCOKneePoints", typeof(double[]), Description = "Frequency lowering corrected maximum AGCO kneepoints")]
    [Property("FrequencyLoweringAdaptiveAGCOReductionLimitRuntime", typeof(Vector), Description = "Frequency lowering corrected Adaptive AGCO reduction in dB")]
    [Property("FrequencyLoweringInitialCompressorGain", typeof(Matrix), CustomSerializerType = typeof(MatrixSerializer), Description = "Frequency lowering corrected initial compressor gain [dB]")]
    [Property("FrequencyLoweringInitialCompressionKneePoints", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), Description = "Frequency lowering corrected initial knee points [dBSPL]")]
    [Property("FrequencyLoweringTargetCompressorGain", typeof(Matrix), CustomSerializerType = typeof(MatrixSerializer), Description = "Frequency lowering corrected target compressor gain [dB]")]
    [Property("FrequencyLoweringTargetCompressionKneePoints", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), Description = "Frequency lowering corrected target knee points [dBSPL]")]
    [Property("FrequencyLoweringOutputCompressionKneePoints", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), Description = "Frequency lowering corrected output knee points [dBSPL]")]
    [Property("FrequencyLoweringHilbertTransformMinFreq", typeof(short), MinValue = (short)100, MaxValue = (short)1000, DefaultValue = (short)900, FromConfiguration = true, Description = "Minimum allowed frequency for Hilbert transformer [Hz]")]
    [Property("FrequencyLoweringResampleCoeffFirSym5", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), DefaultValue = "{653545,5006616,2728447}", FromConfiguration = true, Description = "Resample filter coefficients for the second upsample filter")]
    [Property("FrequencyLoweringResampleCoeffFir11", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), DefaultValue = "{669955,2469786,5371046,7607121,7457884,4636863,1056224,-1076165,-1274122,-466642,28425,138448}", FromConfiguration = true, Description = "Resample zero filter coefficients for first upsample filter")]
    [Property("FrequencyLoweringResampleCoeffTwoPoles", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), DefaultValue = "{-2696107,7448559}", FromConfiguration = true, Description = "Resample pole filter coefficients for first upsample filter")]
    [Property("FrequencyLoweringCompressionUpSampleTable", typeof(Pair<string, short>[]), CustomSerializerType = typeof(PairSerializer<string, short>), FromConfiguration = true, 
        DefaultValue = "{(0.7500;4),(0.5000;2)}", Description = "Table with up-sample values for compression factors")]
    [Property("FrequencyLoweringCompressionDnSampleTable", typeof(Pair<string, short>[]), CustomSerializerType = typeof(PairSerializer<string, short>), FromConfiguration = true, 
        DefaultValue = "{(0.7500;3),(0.5000;1)}", Description = "Table with down-sample values for compression factors")]
    [Property("FrequencyLoweringLevels", typeof(FreqLowLevel[]), CustomSerializerType = typeof(FreqLowLevelSerializer), FromConfiguration = true,
       DefaultValue = "{1:5000;1.33, 2:4000;1.33, 3:4000;2, 4:3500;2, 5:3000;2, 6:2500;2, 7:2250;2, 8:2000;2}", Description = "Table to define possible FrequencyLowering Levels with format: Frequency Lowering Level:Frequency Compression Kneepoint;Frequency Compression Ratio")]
    [Property("FrequencyLoweringPossibleKneepoints", typeof(string[]), FromConfiguration = true, DefaultValue = "{2000, 2250, 2500, 2750, 3000, 3250, 3500, 3750, 4000, 4250, 4500, 4750, 5000, 5250, 5500, 5750, 6000, 6250, 6500, 6750, 7000, 7250, 7500, 7750, 8000}", Description = "String to define allowed Frequency Compression Kneepoints")]
    [Property("FrequencyLoweringPossibleCompressionRatios", typeof(string[]), FromConfiguration = true, DefaultValue = "{1.33, 2}", Description = "String to define allowed Frequency Compression Ratios")]
    [Property("DesiredFreqLow.Level", typeof(string), DefaultValue = "Off", AllowedValues = new string[] { "Off", "1", "2", "3", "4", "5", "6", "7", "8" }, IsVisibleOn = "SoundProcessing", Description = "Frequency lowering mode can be either set to Off or a number")]
    [Property("ActualFreqLow.Level", typeof(string), IsVisibleOn = "SoundProcessing")]
    [Property("FreqLow.CompressionRatio", typeof(string), DefaultValue = "1.33", IsVisibleOn = "SoundProcessing", Description = "Frequency Compression Ratio")]
    [ModelDataProperties("InputMode", "FreqLow.Kneepoint", "FrequencyLoweringTempoSearchWindowLength", "FrequencyLoweringMode", "FreqLow.LevelRecipe", "FrequencyLoweringCompression", "DeviceCalibrationSetup", "FrequencyLoweringPhsrotTargetFreqShift")]
    public class FrequencyLowering : BlackboardComponent
    {
        // Frequency lowering is offered only when the Bandwidth property equals exactly this
        // value. Both TransformFrequencyLoweringModes and FrequencyLoweringLevelDomain test it, so
        // the two stay consistent only while they share this constant.
        private const int AllowedBandwidth = 10000;
     
        // Holds the result of GetPhsrotsetup: the divisor of the block size used as hold length,
        // the loop count, the signed fixed-point increment and the shift that increment really
        // produces. Only ActualFreqShift is read back in this class.
        public class PhsrotSetupVariables
        {
            /// <summary>
            /// Number of times to process data
            /// </summary>
            public short NLoop { get; set; }

            /// <summary>
            /// Number of samples before phase is adjusted
            /// </summary>
            public short NHold { get; set; }

            /// <summary>
            /// Increment to be added to the fixed point phase value
            /// </summary>
            public short Inc { get; set; }

            /// <summary>
            /// Actual applied frequency shift
            /// </summary>
            public short ActualFreqShift { get; set; }

        }

        #region Public Function

        // Accepts the level table only if it has exactly eight entries numbered 1 to 8 in order,
        // and every kneepoint and ratio string appears in the allowed lists. Membership is an
        // exact string match, so "1.33" and "1.330" are different values.
        [PropertyValidator("FrequencyLoweringLevels", "FrequencyLoweringPossibleKneepoints", "FrequencyLoweringPossibleCompressionRatios")]
        public static void ValidateFrequencyLoweringLevels(FreqLowLevel[] frequencyLoweringLevels, string[] frequencyLoweringPossibleKneepoints, string[] frequencyLoweringPossibleCompressionRatios)
        {
            // The level strings are parsed as integers in the order check, so a non-numeric level
            // makes Convert.ToInt32 throw a FormatException rather than a
            // PropertyValidationException.
            string[] levels = frequencyLoweringLevels.Select(symbol => symbol.Level).ToArray();
            if (levels.Length != 8)
            {
                throw new PropertyValidationException("FrequencyLowering: There should be 8 Frequency Lowering Levels in FrequencyLoweringLevels");
            }

            // Position i must hold the text of i + 1. For example, {1,2,4,...} fails at index 2
            // because 4 is not 3.
            if (levels.Where((t, i) => !(Convert.ToInt32(levels.ElementAt(i)) == i + 1)).Any())
            {
                throw new PropertyValidationException("FrequencyLowering: The Frequency Lowering Levels in FrequencyLoweringLevels should be increasing integers");
            }

            // The kneepoint and ratio of every level are checked separately. The first illegal
            // value found stops validation with its own message.
            foreach (FreqLowLevel level in frequencyLoweringLevels)
            {
                if (!frequencyLoweringPossibleKneepoints.Contains(level.Kneepoint))
                {
                    throw new PropertyValidationException("FrequencyLowering: FrequencyLoweringLevels is using an illegal value for the Frequency Compression Kneepoint");
                }

                if (!frequencyLoweringPossibleCompressionRatios.Contains(level.CompressionRatio))
                {
                    throw new PropertyValidationException("FrequencyLowering: FrequencyLoweringLevels is using an illegal value for the Frequency Compression Ratio");
                }
            }
        }

        // The range -8388608 to 8388607 is the signed 24-bit range. It matches the 8388608 divisor
        // that CalculateResampleTransferFunction uses to turn these integers into fractions. The
        // range is tested before the length, so a vector failing both reports the range error.
        [PropertyValidator("FrequencyLoweringResampleCoeffFir11")]
        public static void ValidateResampleCoeffFir11(Vector frequencyLoweringResampleCoeffFir11)
        {
            if (frequencyLoweringResampleCoeffFir11.Any(s => s > 8388607 || s < -8388608))
            {
                throw new PropertyValidationException("FrequencyLowering: FrequencyLoweringResampleCoeffFir11 is not in range of 24 bit");
            }
            
            // Exactly twelve zero coefficients are expected by the resampler response calculation,
            // which filters with the whole vector as numerator.
            if (frequencyLoweringResampleCoeffFir11.Length != 12)
            {
                throw new PropertyValidationException("FrequencyLowering: FrequencyLoweringResampleCoeffFir11 does not have length 12");
            }
        }

        // The two pole coefficients become the second and third denominator terms after a leading
        // 1 in CalculateResampleTransferFunction, so any other length changes the filter order.
        [PropertyValidator("FrequencyLoweringResampleCoeffTwoPoles")]
        public static void ValidateResampleCoeffTwoPoles(Vector frequencyLoweringResampleCoeffTwoPoles)
        {
            if (frequencyLoweringResampleCoeffTwoPoles.Any(s => s > 8388607 || s < -8388608))
            {
                throw new PropertyValidationException("FrequencyLowering: ValidateResampleCoeffTwoPoles is not in range of 24 bit");
            }

            if (frequencyLoweringResampleCoeffTwoPoles.Length != 2)
            {
                throw new PropertyValidationException("FrequencyLowering: frequencyLoweringResampleCoeffTwoPoles does not have length 2");
            }
        }

        // Three coefficients are mirrored into a six-tap symmetric filter by fixed indices in
        // CalculateResampleTransferFunction, so the length must be exactly 3.
        [PropertyValidator("FrequencyLoweringResampleCoeffFirSym5")]
        public static void ValidateResampleCoeffFirSym5(Vector frequencyLoweringResampleCoeffFirSym5)
        {
            if (frequencyLoweringResampleCoeffFirSym5.Any(s => s > 8388607 || s < -8388608))
            {
                throw new PropertyValidationException("FrequencyLowering: frequencyLoweringResampleCoeffFirSym5 is not in range of 24 bit");
            }

            if (frequencyLoweringResampleCoeffFirSym5.Length != 3)
            {
                throw new PropertyValidationException("FrequencyLowering: FrequencyLoweringResampleCoeffFirSym5 does not have length 3");
            }
        }

        // Each up-sample entry must name a legal compression factor, use up-sample 2 or 4, and,
        // when a down-sample entry with the same factor exists, satisfy down / up = factor. For
        // example, "0.7500" with up 4 needs down 3.
        [PropertyValidator("FrequencyLoweringCompressionUpSampleTable", "FrequencyLoweringCompressionDnSampleTable", "FrequencyLoweringPossibleCompressionRatios")]
        public static void ValidateCompressionUpSampleTable(Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, string[] frequencyLoweringPossibleCompressionRatios)
        {
            // Legal factor strings are derived from the ratio list as round(100 / ratio) / 100 in
            // "F4" form. For example, 1.33 gives round(75.19) = 75, so "0.7500", and 2 gives
            // "0.5000". This is the same formatting as SetDesiredFrequencyLoweringCompressionMode.
            Vector possibleCompressionRatios = frequencyLoweringPossibleCompressionRatios.Select(s => Convert.ToDouble(s, CultureInfo.InvariantCulture)).ToArray();
            possibleCompressionRatios = Matlab.round(100.0 / possibleCompressionRatios) / 100;
            string[] possibleCompressionFactors = possibleCompressionRatios.Select(d => d.ToString("F4", CultureInfo.InvariantCulture)).ToArray();

            foreach (var up in frequencyLoweringCompressionUpSampleTable)
            {
                if (!possibleCompressionFactors.Any(item => item == up.First))
                {
                    throw new PropertyValidationException("FrequencyLowering: Illegal Compression Factor specified in CompressionUpSampleTable");
                }
                
                // Only 2 and 4 are accepted because CalculateResampleTransferFunction handles
                // exactly those two up-sample paths and throws on any other.
                if (up.Second != 2 && up.Second != 4)
                {
                    throw new PropertyValidationException("FrequencyLowering: Illegal up sample value specified in frequencyLoweringCompressionUpSampleTable");
                }
                
                string currentCompressionFactor = up.First;
                var matchingDnSample = frequencyLoweringCompressionDnSampleTable.Where(symbol => symbol.First == currentCompressionFactor).Select(symbol => symbol.Second).ToArray();

                // A factor with no matching down-sample entry passes here. The ratio is checked
                // only when both tables contain the factor, and only the first matching down entry
                // is used.
                if (matchingDnSample.Length != 0 && !FractionDataComparasionHelper.AlmostEqual(Convert.ToDouble(up.First, CultureInfo.InvariantCulture),
                                                    (double)matchingDnSample.First() / up.Second))
                {
                    throw new PropertyValidationException("FrequencyLowering: Up sample value specified in frequencyLoweringCompressionUpSampleTable together with matching down sample value specified in FrequencyLoweringCompressionDnSampleTable does not result in Compression Factor specified");
                }
            }
        }

        // Mirror of the up-sample check, seen from the down-sample table. Factors must be legal,
        // down-sample values must be 1 or 3, and a matching up entry must give down / up equal to
        // the factor, such as 1 / 2 for "0.5000".
        [PropertyValidator("FrequencyLoweringCompressionDnSampleTable", "FrequencyLoweringCompressionUpSampleTable", "FrequencyLoweringPossibleCompressionRatios")]
        public static void ValidateCompressionDnSampleTable(Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, string[] frequencyLoweringPossibleCompressionRatios)
        {
            Vector possibleCompressionRatios = frequencyLoweringPossibleCompressionRatios.Select(s => Convert.ToDouble(s, CultureInfo.InvariantCulture)).ToArray();
            possibleCompressionRatios = Matlab.round(100.0 / possibleCompressionRatios) / 100;
            string[] possibleCompressionFactors = possibleCompressionRatios.Select(d => d.ToString("F4", CultureInfo.InvariantCulture)).ToArray();

            foreach (var dn in frequencyLoweringCompressionDnSampleTable)
            {
                if (!possibleCompressionFactors.Any(item => item == dn.First))
                {
                    throw new PropertyValidationException("FrequencyLowering: Illegal Compression Factor specified in FrequencyLoweringCompressionDnSampleTable");
                }
                
                // With up-sample limited to 2 or 4 and down-sample to 1 or 3, the only ratios the
                // pair can form are 0.25, 0.5, 0.75 and 1.5. The factor string must also be one of
                // these.
                if (dn.Second != 1 && dn.Second != 3)
                {
                    throw new PropertyValidationException("FrequencyLowering: Illegal down sample value specified in FrequencyLoweringCompressionDnSampleTable");
                }

                string currentCompressionFactor = dn.First;
                var matchingUpSample = frequencyLoweringCompressionUpSampleTable.Where(symbol => symbol.First == currentCompressionFactor).Select(symbol => symbol.Second).ToArray();

                // The factor check uses the first up entry with the same factor string. A factor
                // that exists only in this table is not cross-checked.
                if (matchingUpSample.Length != 0 && !FractionDataComparasionHelper.AlmostEqual(Convert.ToDouble(dn.First, CultureInfo.InvariantCulture),
                                                    (double)dn.Second / matchingUpSample.First()))
                {
                    throw new PropertyValidationException("FrequencyLowering: Down sample value specified in FrequencyLoweringCompressionDnSampleTable together with matching up sample value specified in frequencyLoweringCompressionUpSampleTable does not result in Compression Factor specified");
                }
            }
        }

        // Rejects a frequency shift above one sixth of the sample rate. For example, at 24000 Hz
        // the limit is 4000 Hz.
        [PropertyValidator("FrequencyLoweringPhsrotActualFreqShift", "SampleRate")]
        public static void ValidatePhsrotActualFreqShift(short frequencyLoweringPhsrotActualFreqShift, int sampleRate)
        {
            double maxAllowedFreqlow = (1.0 / 6) * sampleRate;
            
            if (frequencyLoweringPhsrotActualFreqShift > maxAllowedFreqlow)
            {
                throw new PropertyValidationException("FrequencyLowering: Requested frequency shift not allowed for current phase rotation implementation");
            }
        }

        // A null calibration is accepted. Otherwise only the last
        // frequencyLoweringCorrectedBandsSyscal entries may differ from zero, which fits
        // TransformCalibrationCorrection storing the correction as a difference from the original
        // calibration.
        [PropertyValidator("FrequencyLoweringSystemCalibration", "FrequencyLoweringCorrectedBandsSyscal")]
        public static void ValidateSystemCalibration(Vector frequencyLoweringSystemCalibration, int frequencyLoweringCorrectedBandsSyscal)
        {
            if (frequencyLoweringSystemCalibration == null)
            {
                return;
            }

            int lSize = frequencyLoweringSystemCalibration.Length;
            // For example, 17 entries with 9 correctable bands leave 8 leading entries, indices 0
            // to 7, that must be zero within AlmostEqual.
            int fLowSyscalSize = lSize - frequencyLoweringCorrectedBandsSyscal;
            for (int i = 0; i < lSize; i++)
            {
                // The index test comes after the comparison, but the result is the same: a
                // non-zero value in the trailing correctable part never throws.
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringSystemCalibration[i], 0) && i < fLowSyscalSize)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedBandsSyscal are corrected in FrequencyLoweringSystemCalibration compared to SystemCalibration");
                }
            }
        }

        // Skipped when the calibration is invalid. Otherwise the corrected soft gain may differ
        // from the calibration's own values only in its last frequencyLoweringCorrectedHandles
        // entries. With 0 corrected handles, every entry must match.
        [PropertyValidator("FrequencyLoweringMaximumSoftGain", "Calibrations", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateMaximumSoftGain(double[] frequencyLoweringMaximumSoftGain, CyveZo.Ratatosk.Product.Calibration calibrations, int frequencyLoweringCorrectedHandles)
        {
            if (!calibrations.IsValid())
            {
                return;
            }

            // The calibration array is indexed with the corrected array's length, so it must be at
            // least as long.
            double[] maximumSoftGain = calibrations.MaximumSoftGain();
      
            int lSize = frequencyLoweringMaximumSoftGain.Length;
            // For example, eight handles with four corrected leave indices 0 to 3, which must
            // equal the calibration within AlmostEqual.
            int fLowSize = lSize - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < lSize; i++)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringMaximumSoftGain[i], maximumSoftGain[i]) && i < fLowSize)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringMaximumSoftGain compared to MaximumSoftGain");
                }
            }
        }

        // Same rule as for soft gain: when the calibration is valid, only the trailing
        // frequencyLoweringCorrectedHandles loud-gain entries may deviate from the calibration.
        [PropertyValidator("FrequencyLoweringMaximumLoudGain", "Calibrations", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateMaximumLoudGain(double[] frequencyLoweringMaximumLoudGain, CyveZo.Ratatosk.Product.Calibration calibrations, int frequencyLoweringCorrectedHandles)
        {
            if (!calibrations.IsValid())
            {
                return;
            }

            double[] maximumLoudGain = calibrations.MaximumLoudGain();

            int lSize = frequencyLoweringMaximumLoudGain.Length;
            int fLowSize = lSize - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < lSize; i++)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringMaximumLoudGain[i], maximumLoudGain[i]) && i < fLowSize)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringMaximumLoudGain compared to MaximumLoudGain");
                }
            }
        }

        // Same trailing-handles rule, applied to the AGCO knee points taken from the calibration.
        [PropertyValidator("FrequencyLoweringMaximumAGCOKneePoints", "Calibrations", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateMaximumAgcoKneePoints(double[] frequencyLoweringMaximumAGCOKneePoints, CyveZo.Ratatosk.Product.Calibration calibrations, int frequencyLoweringCorrectedHandles)
        {
            if (!calibrations.IsValid())
            {
                return;
            }

            double[] maximumAGCOKneePoints = calibrations.MaximumAGCOKneePoints();

            int lSize = frequencyLoweringMaximumAGCOKneePoints.Length;
            int fLowSize = lSize - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < lSize; i++)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringMaximumAGCOKneePoints[i], maximumAGCOKneePoints[i]) && i < fLowSize)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringMaximumAGCOKneePoints compared to MaximumAGCOKneePoints");
                }
            }
        }

        // Checks every row, but only the leading columns: each of the first ColumnCount -
        // frequencyLoweringCorrectedHandles columns must equal the AGCI initial gain. The
        // reference matrix is indexed with this matrix's shape, so it must be at least as large.
        [PropertyValidator("FrequencyLoweringInitialCompressorGain", "AgciInitialCompressorGain", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateInitialCompressorGain(Matrix frequencyLoweringInitialCompressorGain, Matrix agciInitialCompressorGain, int frequencyLoweringCorrectedHandles)
        {
            int rowCount = frequencyLoweringInitialCompressorGain.RowCount;
            int colCount = frequencyLoweringInitialCompressorGain.ColumnCount;
            // Columns are treated as gain handles here, matching TransformAgciAgcoCorrection,
            // which interpolates each row across handle frequencies.
            int fLowSize = colCount - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringInitialCompressorGain[i, j], agciInitialCompressorGain[i, j]) && j < fLowSize)
                    {
                        throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringInitialCompressorGain compared to AgciInitialCompressorGain");
                    }
                }
            }
        }

        // Leading knee points, all but the last frequencyLoweringCorrectedHandles, must equal the
        // uncorrected initial knee points.
        [PropertyValidator("FrequencyLoweringInitialCompressionKneePoints", "InitialCompressionKneePoints", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateInitialCompressionKneePoints(Vector frequencyLoweringInitialCompressionKneePoints, double[] initialCompressionKneePoints, int frequencyLoweringCorrectedHandles)
        {
            int lSize = frequencyLoweringInitialCompressionKneePoints.Length;
            int fLowSize = lSize - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < lSize; i++)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringInitialCompressionKneePoints[i], initialCompressionKneePoints[i]) && i < fLowSize)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringInitialCompressionKneePoints compared to InitialCompressionKneePoints");
                }
            }
        }

        // Same column rule as the initial gain check, comparing against the AGCI target compressor
        // gain.
        [PropertyValidator("FrequencyLoweringTargetCompressorGain", "AgciTargetCompressorGain", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateTargetCompressorGain(Matrix frequencyLoweringTargetCompressorGain, Matrix agciTargetCompressorGain, int frequencyLoweringCorrectedHandles)
        {
            int rowCount = frequencyLoweringTargetCompressorGain.RowCount;
            int colCount = frequencyLoweringTargetCompressorGain.ColumnCount;
            int fLowSize = colCount - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringTargetCompressorGain[i, j], agciTargetCompressorGain[i, j]) && j < fLowSize)
                    {
                        throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringTargetCompressorGain compared to AgciTargetCompressorGain");
                    }
                }
            }
        }

        // Leading target knee points must match the uncorrected values; only the trailing
        // corrected handles may differ.
        [PropertyValidator("FrequencyLoweringTargetCompressionKneePoints", "TargetCompressionKneePoints", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateTargetCompressionKneePoints(Vector frequencyLoweringTargetCompressionKneePoints, double[] targetCompressionKneePoints, int frequencyLoweringCorrectedHandles)
        {
            int lSize = frequencyLoweringTargetCompressionKneePoints.Length;
            int fLowSize = lSize - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < lSize; i++)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringTargetCompressionKneePoints[i], targetCompressionKneePoints[i]) && i < fLowSize)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringTargetCompressionKneePoints compared to TargetCompressionKneePoints");
                }
            }
        }

        // Checks output knee points with the same trailing-handles rule.
        [PropertyValidator("FrequencyLoweringOutputCompressionKneePoints", "OutputCompressionKneePoints", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateOutputCompressionKneePoints(Vector frequencyLoweringOutputCompressionKneePoints, Vector outputCompressionKneePoints, int frequencyLoweringCorrectedHandles)
        {
            // With no reference vector, nothing can be compared. This matches
            // TransformAgciAgcoCorrection, which substitutes a zero vector and skips correction in
            // that case.
            if (outputCompressionKneePoints == null)
            {
                return;
            }

            int lSize = frequencyLoweringOutputCompressionKneePoints.Length;
            int fLowSize = lSize - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < lSize; i++)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringOutputCompressionKneePoints[i], outputCompressionKneePoints[i]) && i < fLowSize)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringOutputCompressionKneePoints compared to OutputCompressionKneePoints");
                }
            }
        }

        // Reads a single short from the stream and maps it back to the level text.
        [PropertyDecoder("DesiredFreqLow.Level")]
        public static string DesiredFrequencyLoweringDecoder(Stream streamPersistentVariable)
        {
            PersistentVariable pv = PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodInfo.GetCurrentMethod()), typeof(short));
            pv.Read(streamPersistentVariable);
            // Stored value 0 means Off. Any other value is returned as its decimal text, so a
            // stored 3 becomes "3". This is the inverse of DesiredFrequencyLoweringEncoder.
            if ((short)pv.Value == 0)
            {
                return "Off";
            }

            return ((short)pv.Value).ToString();
        }

        // Stores the desired level as one short, using 0 for "Off".
        [PropertyEncoder("DesiredFreqLow.Level")]
        public static PersistentVariable DesiredFrequencyLoweringEncoder(string desiredFreqLow_Level)
        {
            // Any text other than "Off" must parse as a short. The allowed values "1" to "8" give
            // 1 to 8.
            short desFreqLevel = desiredFreqLow_Level == "Off" ? (short)0 : short.Parse(desiredFreqLow_Level);
            return PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodInfo.GetCurrentMethod()), typeof(short), desFreqLevel);
        }

        // Builds the system-calibration command. It starts with the position of
        // "frequencylowering_syscal_list" in customListId; List.IndexOf gives -1 when absent, and
        // that is sent as -1. The calibration payload follows.
        [PropertyEncoder("FrequencyLoweringSystemCalibration", "FrequencyLoweringSyscalCommandId", "FrequencyLoweringCorrectedBandsSyscal", "FrequencyLoweringCorrectedHandles", "CustomListId")]
        public static DspCommand FrequencyLoweringSystemCalibrationEncoder(
            Vector frequencyLoweringSystemCalibration,
            short frequencyLoweringSyscalCommandId,
            int frequencyLoweringCorrectedBandsSyscal, 
            int frequencyLoweringCorrectedHandles,
            string[] customListId)
        {
            List<short> data = new List<short> { (short)customListId.ToList().IndexOf("frequencylowering_syscal_list") };

            // Correction is enabled by the handle count, not the band count. With handles at 0,
            // two zero words are sent in place of calibration data.
            if (frequencyLoweringCorrectedHandles != 0)
            {
                short cbsys = (short)frequencyLoweringCorrectedBandsSyscal; 
                // Takes the tail of the corrected calibration beginning cbsys entries from the
                // end. With the default of 9, this is the top nine bands, converted to DSP dB
                // shorts.
                short[] compressedSysCal = frequencyLoweringSystemCalibration[new slice(frequencyLoweringSystemCalibration.Length - cbsys, cbsys, 1)].ToDSPdB();

                data.AddRange(compressedSysCal);
            }
            else
            {
                data.Add((short)0);
                data.Add((short)0);
            }

            return new DspCommand(frequencyLoweringSyscalCommandId, true, data.ToArray());
        }

        // Builds the gain-limitation command. It starts with the list position of
        // "frequencylowering_maxgainlimitation_list" and, when corrections are on, follows with
        // per-band maximum gains and then interleaved guard pairs for the top
        // frequencyLoweringCorrectedBands bands.
        [PropertyEncoder("FrequencyLoweringMaximumSoftGain", "FrequencyLoweringMaximumLoudGain", "FrequencyLoweringMaximumAGCOKneePoints", "GainCurveConfigurationEnum", "GainHandleFrequencies", "BandCenterFrequencies", "FrequencyLoweringMaxGainLimitationCommandId", "FrequencyLoweringCorrectedBands", "FrequencyLoweringCorrectedHandles", "CustomListId")]
        public static DspCommand FrequencyLoweringMaximumGainLimitationEncoder(
            double[] frequencyLoweringMaximumSoftGain, 
            double[] frequencyLoweringMaximumLoudGain, 
            double[] frequencyLoweringMaximumAGCOKneePoints, 
            GainCurveConfigurationType gainCurveConfigurationEnum, 
            int[] gainHandleFrequencies, 
            int[] bandCenterFrequencies, 
            short frequencyLoweringMaxGainLimitationCommandId, 
            int frequencyLoweringCorrectedBands,
            int frequencyLoweringCorrectedHandles,
            string[] customListId)
        {
            List<short> data = new List<short> { (short)customListId.ToList().IndexOf("frequencylowering_maxgainlimitation_list") };

            if (frequencyLoweringCorrectedHandles != 0)
            {
                // For example, 17 band centres with 8 corrected bands give an offset of 9, so
                // indices 9 to 16 are sent.
                int sub = bandCenterFrequencies.Length - frequencyLoweringCorrectedBands;
                // Guards are computed over the full band set from the corrected soft and loud
                // gains; only their tail is used below.
                Tuple<short[], short[]> compressionGainLimitationGuardsCorrected = WarpUtility.CalculateFullOnGainGuardCompression(gainCurveConfigurationEnum, gainHandleFrequencies, bandCenterFrequencies, frequencyLoweringMaximumSoftGain, frequencyLoweringMaximumLoudGain);
                // Interpolates the corrected maximum soft gain from handle frequencies to band
                // centres, converts to DSP dB, and keeps the corrected tail.
                short[] maximumAGCOGainCorrected       = WarpUtility.InterpolationOneDimension(gainHandleFrequencies, frequencyLoweringMaximumSoftGain,    bandCenterFrequencies).ToDSPdB().SubArray(sub, frequencyLoweringCorrectedBands);
                // Zips the two guard arrays into pairs and flattens them, giving Item1[k],
                // Item2[k] for each band. With 8 corrected bands, that is 16 shorts after the 8
                // gain values.
                short[] correctedCompressionGainLimitationGuards = compressionGainLimitationGuardsCorrected.Item1.SubArray(sub, frequencyLoweringCorrectedBands).
                                                                   Zip(compressionGainLimitationGuardsCorrected.Item2.SubArray(sub, frequencyLoweringCorrectedBands), (first, second) => new short[] { first, second }).
                                                                   SelectMany(x => x).ToArray();

                data.AddRange(maximumAGCOGainCorrected);
                data.AddRange(correctedCompressionGainLimitationGuards);
            }
            else
            {
                // Without corrections, the payload is one zero word after the list index, not two
                // as in the system-calibration command.
                data.Add((short)0);
            }

            return new DspCommand(frequencyLoweringMaxGainLimitationCommandId, true, data.ToArray());
        }

        // The actual level follows the desired level only when the input mode enables this feature
        // and the bandwidth equals AllowedBandwidth. Otherwise it is forced to "Off", whatever was
        // requested.
        [PropertyTransformation]
        public static void TransformFrequencyLoweringModes(string desiredFreqLow_Level, string inputMode, int bandwidth, out string actualFreqLow_Level)
        {
            var mode = InputModeTypeConverter.ConvertToInputMode(inputMode);
            actualFreqLow_Level = InputModeSetups.GetDfsInitFreeEnable(mode) && bandwidth == AllowedBandwidth ? desiredFreqLow_Level : "Off";            
        }

        // Copies the actual level into the recipe property, which SetFrequencyLoweringMode,
        // SetFrequencyLoweringKneepoint and SetFrequencyLoweringCompressionRatio read.
        [PropertyTransformation]
        public static void TransformFrequencyLoweringLevel(string actualFreqLow_Level, out string freqLow_LevelRecipe)
        {
            freqLow_LevelRecipe = actualFreqLow_Level;
        }

        // With the mode "DfcOn", the corrected handle count is the attribute default (4 as
        // declared). Otherwise it is 0, and every correction transformation and encoder treats 0
        // as "pass values through unchanged".
        [PropertyTransformation]
        public static void UpdateCorrectionsHandler(string frequencyLoweringMode, out int frequencyLoweringCorrectedHandles)
        {
            frequencyLoweringCorrectedHandles = frequencyLoweringMode == FrequencyLoweringModeType.DfcOn.ToString() ? typeof(FrequencyLowering).GetPropertyAttributeDefaultValue<int>("FrequencyLoweringCorrectedHandles") : 0;
        }

        /// <summary>
        /// Modified to incorporate 4kHz
        /// Function for correcting system calibration based on Frequency Lowering
        /// </summary>
        [PropertyTransformation]
        public static void TransformCalibrationCorrection(
            string deviceCalibrationSetup,
            int[] bandCenterFrequencies,
            int sampleRate, 
            short frequencyLoweringPhsrotActualFreqShift,
            string freqLow_Kneepoint,
            Pair<string, short>[] frequencyLoweringActualBandsplitTable,
            string frequencyLoweringCompression,
            Pair<string, short>[] frequencyLoweringCompressionUpSampleTable,
            Pair<string, short>[] frequencyLoweringCompressionDnSampleTable,
            Calibration calibrations,
            int frequencyLoweringCorrectedHandles,
            double[] frequencyLoweringResampleTransferFunction,
            Curve corfigCurveCollection,
            int[] inputCalibration,
            double warpFactor,
            out Vector frequencyLoweringSystemCalibration)
        {
            // Corrects the system calibration so the net response after frequency lowering
            // approaches the full-on gain curve. It models the current calibration's response on a
            // 256-point warped grid and builds an equalisation target from resampler ripple and
            // the gain moved by the frequency mapping. WrpFit then adjusts bands from just below
            // the split upward. The result is returned as a difference from the original
            // calibration.
            int numberOfBands = bandCenterFrequencies.Length;
            frequencyLoweringSystemCalibration = Vector.Zeros(numberOfBands); // No correction by default

            // With an invalid calibration, or with corrections off, the all-zero default is
            // returned, which the system-calibration validator accepts.
            if (!calibrations.IsValid())
            {
                return;
            }

            Vector systemCalibration            = calibrations.SystemCalibration().ToVector();

            if (frequencyLoweringCorrectedHandles == 0)
            {
                return;
            }

            // The working copy keeps WrpGain from receiving the calibration vector itself.
            Vector systemCalibrationToBeCorr    = Vector.Zeros(systemCalibration.Length);

            for (int i = 0; i < systemCalibration.Length; i++)
            { 
                systemCalibrationToBeCorr[i] = systemCalibration[i]; 
            }
    
            // A 256-point grid from 0 Hz to half the sample rate. The resampler transfer function
            // has the same 256 length, and the elementwise products below depend on that.
            Vector freqBand                     = Matlab.linspace(0, sampleRate / 2.0, 256);
            Matrix synmtx                       = SynthesisMatrix(numberOfBands);
            Vector wf                           = bandCenterFrequencies.ToVector();
            Vector omega                        = freqBand * (2 * Math.PI / sampleRate);
            // Warps each grid angle with the warp factor. At ω = 0 the result is 0; at ω = π, sin
            // is nearly zero and the second argument is -(1 - λ)², so the value sits near π.
            Vector fc                           = Matlab.atan2((1 - Math.Pow(warpFactor, 2)) * Matlab.sin(omega), (1 + Math.Pow(warpFactor, 2)) * Matlab.cos(omega) + 2 * warpFactor);
            
            // Pins the last warped point to exactly π. The spline's x axis then ends at the
            // largest ω on the grid, which BinarySearch requires because it throws for any point
            // outside the knot range.
            fc[255]                             = Math.PI;

            // Fitting the spline with warped values as x and plain angles as y, and evaluating it
            // at the plain angles, gives the inverse warping. WrpGain uses it as the frequency
            // axis for its response.
            Vector fcinv                        = Spline(fc, omega, omega);

            // Despite its name, this holds the up-sample value from the table, such as 4 for
            // "0.7500". The next lines fetch the down-sample value and the bandsplit for the
            // kneepoint, and each lookup throws if its key is absent.
            short compressionFactor             = frequencyLoweringCompressionUpSampleTable.First(s => s.First == frequencyLoweringCompression).Second;
            short dnSample                      = frequencyLoweringCompressionDnSampleTable.First(s => s.First == frequencyLoweringCompression).Second;
            short actualBandsplit               = frequencyLoweringActualBandsplitTable.First(s => s.First == freqLow_Kneepoint).Second;

            // Down divided by up, so 3 / 4 gives 0.75. This is the factor MappingFunctionM applies
            // above the split.
            double compressionUp                = (double)dnSample / compressionFactor;

            // Response in dB of the current calibration, through the synthesis filter, on the
            // 256-point grid.
            Vector synGain                      = WrpGain(synmtx, systemCalibrationToBeCorr, fcinv);
            // Keeps only the inner input calibration values, dropping the first and last entries.
            Vector calibrationCorrectionHandles = Vector.Create(inputCalibration.Where((data, index) => index > 0 & index < inputCalibration.Length - 1).Select(data => (double)data).ToArray());

            // Converts to deviations from the mean. For example, inner values {2, 4, 6} have mean
            // 4 and become {2, 0, -2}.
            calibrationCorrectionHandles    = Matlab.mean(calibrationCorrectionHandles) - calibrationCorrectionHandles;

            // The x axis is the band centres at the same inner indices as the input calibration,
            // on the log scale. The deviations are spread linearly over the grid, and
            // Handles2Bands holds end values flat beyond the outer centres.
            Vector resampCorr               = Handles2Bands(CriticalBandScaling(wf.Where((data, index) => index > 0 & index < inputCalibration.Length - 1).Select(data => (double)data).ToArray()), calibrationCorrectionHandles, CriticalBandScaling(freqBand), "linear");
            Vector fullOnGainCurveHandles   = Vector.Create(corfigCurveCollection.Frequencies.ToArray());
            Vector fullOnGainCurve          = Vector.Create(corfigCurveCollection.Decibels.ToArray());

            // Counts handles above 0.45 of the sample rate and zeroes that many gain values from
            // the end of the curve. For example, at 20000 Hz, handles ending at 9500 and 10000 Hz
            // both lie above 9000 Hz and get 0. This assumes ascending handle frequencies.
            for (int i = fullOnGainCurveHandles.Length - 1; i > fullOnGainCurveHandles.Length - 1 - fullOnGainCurveHandles.Count(p => p > 0.45 * sampleRate); i--)
            {
                fullOnGainCurve[i]          = 0;
            }

            // Gain still needed from compression: the full-on curve on the grid, minus the
            // calibration response, minus the input calibration deviations.
            Vector comprTotalGain           = Handles2Bands(CriticalBandScaling(fullOnGainCurveHandles), fullOnGainCurve, CriticalBandScaling(freqBand), "linear") - synGain - resampCorr;
            // Reads the needed gain at the frequency each grid point maps to; points at or below
            // the split map to themselves.
            Vector actualFlGainInBands      = Handles2Bands(CriticalBandScaling(freqBand), comprTotalGain, CriticalBandScaling(MappingFunctionM(freqBand, frequencyLoweringPhsrotActualFreqShift, compressionUp, actualBandsplit)), "linear");
            // Gain difference between each grid frequency and its mapped frequency. It is zero up
            // to the split, and above it, it is what the mapping shifts.
            Vector hilbGain                 = comprTotalGain - actualFlGainInBands;
            Vector resampValsCorr           = Vector.Create(frequencyLoweringResampleTransferFunction);

            // Squared in place to power. From here on, resampValsCorr holds squared magnitudes,
            // and the masks below are weighted by power.
            resampValsCorr.ArrayMultiplyInplace(resampValsCorr);
            Vector resampGaindB             = 10 * Matlab.log10(resampValsCorr);
            Vector equalizeR                = Vector.Zeros(resampGaindB.Length);

            // Equalisation for the resampler is the opposite of its gain, limited to ±3 dB. For
            // example, +5 dB gives -3, and -1.2 dB gives +1.2.
            for (int i = 0; i < resampGaindB.Length; i++)
            {
                if (resampGaindB[i] > 3)
                {
                    equalizeR[i]            = -3;
                }
                else if (resampGaindB[i] < -3)
                {
                    equalizeR[i]            = 3;
                }
                else
                {
                    equalizeR[i]            = -resampGaindB[i];
                }
            }

            // Target response for the fit: the current calibration response plus the resampler
            // equalisation plus the shifted-gain difference.
            Vector equalize                 = synGain + equalizeR + hilbGain;
            // Index of the highest band centre below the split. For example, if five centres lie
            // below it, fitting starts at index 4, the last band under the split, and runs to the
            // top band.
            int numberOfBandsToCorrect      = wf.Count(data => data < actualBandsplit) - 1;
            // Thirty-two raised-cosine values for k = 1 to 32, rising to 1 at k = 16 and falling
            // back to 0 at k = 32. They are passed to AfgcModeler with the grid angles and warp
            // factor.
            Vector mz                       = 0.5 * (1 - Matlab.cos(2 * Math.PI * (Matlab.linspace(1, 32, 32) / 32)));
            Matrix w_v                      = AfgcModeler.WarpConversionMatrixCalculate(freqBand * (2 * Math.PI / sampleRate), mz, warpFactor, numberOfBands) ;
            Matrix masks                    = Matrix.Zeros(w_v.RowCount, w_v.ColumnCount);

            // Builds one weighting row per band over the 256-point grid. Each row uses the squared
            // warp row times the resampler power, confined between the neighbouring band centres
            // and normalised to sum 1. WrpFit uses the rows to average the dB error per band.
            for (int i = 0; i < numberOfBands; i++)
            {
                Vector mask                 = Matlab.pow(w_v.GetRowVector(i), 2);

                mask.ArrayMultiplyInplace(resampValsCorr);

                if (i > 0)
                {
                    // Number of grid points strictly below the previous band centre, which is also
                    // the index of the first point at or above it. Points below it are cleared, so
                    // the first band has no lower cut.
                    int highBandInd         = freqBand.Count(p => p < wf[i - 1]);

                    for (int j = 0; j < highBandInd; j++)
                    {
                        mask[j]             = 0;
                    }
                }

                if (i < numberOfBands - 1)
                {
                    // Index of the first grid point above the next band centre. Points from there
                    // up are cleared, so the last band has no upper cut.
                    int lowBandInd          = freqBand.Length - freqBand.Count(p => p > wf[i + 1]);

                    for (int j = freqBand.Length - 1; j >= lowBandInd; j--)
                    {
                        mask[j]             = 0;
                    }
                }

                // Normalises so the weights sum to 1. A row left with all zeros would divide by
                // zero, so each band's region must keep some non-zero weight.
                mask                        = 1 / Matlab.sum(mask) * mask;
                
                masks.SetRowVector(mask, i);
            }

            // Slope limit for the final result: at least 6 dB, raised to the steepest step between
            // neighbouring bands in the original calibration. For example, steps of 2, 8 and 3
            // give 8.
            double maxDiff = 6;

            for (int i = 1; i < systemCalibration.Length; i++)
            {
                double diff = Math.Abs(systemCalibration[i] - systemCalibration[i - 1]);

                if (diff > maxDiff)
                {
                    maxDiff = diff;
                }
            }

            // Starts from the original calibration and changes only bands from
            // numberOfBandsToCorrect to the top. It runs at most 100 iterations, stops when the
            // error falls by less than 0.1 %, and limits slopes to 6 dB per band during fitting.
            Vector syscalCorrection = WrpFit(equalize, synmtx, fcinv, masks, systemCalibration, 0.999, 100, numberOfBandsToCorrect, numberOfBands - 1, 6);

            // The final slope pass runs over the whole vector with the wider limit, then the
            // correction is stored as the difference from the original calibration.
            syscalCorrection = ValidateSlope(syscalCorrection, maxDiff);
            frequencyLoweringSystemCalibration = syscalCorrection - systemCalibration;
        }

        /// <summary>
        /// Modified to incorporate 4kHz
        /// Function for correcting maximum Gain Limitation based on Frequency Lowering
        /// </summary>
        [PropertyTransformation]
        public static void TransformMaximumGainLimitationCorrection(
            string deviceCalibrationSetup,
            CyveZo.Ratatosk.Product.Calibration calibrations, 
            int frequencyLoweringCorrectedHandles, 
            short frequencyLoweringPhsrotActualFreqShift,
            string freqLow_Kneepoint,
            Pair<string, short>[] frequencyLoweringActualBandsplitTable,
            string frequencyLoweringCompression, 
            Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, 
            Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, 
            int[] gainHandleFrequencies,
            out double[] frequencyLoweringMaximumSoftGain, 
            out double[] frequencyLoweringMaximumLoudGain, 
            out double[] frequencyLoweringMaximumAGCOKneePoints)
        {
            // Outputs start as zero arrays sized by handle count. When the calibration is invalid,
            // these zeros also serve as the source values, so the result is all zeros whether
            // corrections run or not.
            frequencyLoweringMaximumSoftGain      = new double[gainHandleFrequencies.Length];
            frequencyLoweringMaximumLoudGain      = new double[gainHandleFrequencies.Length];
            frequencyLoweringMaximumAGCOKneePoints = new double[gainHandleFrequencies.Length];

            Vector maximumSoftGain;
            Vector maximumLoudGain;
            Vector maximumAGCOKneePoints;

            // The calibration values are the uncorrected limits. With corrections off, they are
            // returned unchanged, which is what the gain-limit validators compare against.
            if (calibrations.IsValid())
            {
                maximumSoftGain       = calibrations.MaximumSoftGain().ToVector();
                maximumLoudGain       = calibrations.MaximumLoudGain().ToVector();
                maximumAGCOKneePoints = calibrations.MaximumAGCOKneePoints().ToVector();
            }
            else
            {
                maximumSoftGain       = Vector.Create(frequencyLoweringMaximumSoftGain);
                maximumLoudGain       = Vector.Create(frequencyLoweringMaximumLoudGain);
                maximumAGCOKneePoints = Vector.Create(frequencyLoweringMaximumAGCOKneePoints); 
            }
            
            // Each handle takes the limit curve's value at the frequency that handle maps to.
            // Interpolation is shape-preserving cubic on the log-scaled axis. Handles at or below
            // the split keep their values.
            if (frequencyLoweringCorrectedHandles != 0)
            {
                // Do frequency lowering compression ratio down sampling
                short compressionFactor = frequencyLoweringCompressionUpSampleTable.First(s => s.First == frequencyLoweringCompression).Second;
                double compressionRatio = (double)frequencyLoweringCompressionDnSampleTable.First(s => s.First == frequencyLoweringCompression).Second / compressionFactor;

                short bandSplit         = frequencyLoweringActualBandsplitTable.First(s => s.First == freqLow_Kneepoint).Second;

                Vector handles          = gainHandleFrequencies.ToVector();
                // For a split of 4000 Hz, factor 0.75 and shift 1000 Hz, an 8000 Hz handle maps to
                // 7000 Hz while 4000 Hz stays put. The mapped points stay inside the handle range
                // when the shift equals the target shift.
                Vector mappingFunctionM = MappingFunctionM(handles, frequencyLoweringPhsrotActualFreqShift, compressionRatio, bandSplit);
                Vector wfHandlesCrit    = CriticalBandScaling(handles);
                Vector wfShiftCrit      = CriticalBandScaling(mappingFunctionM);

                // Soft gain, loud gain and AGCO knee points all use the same source and
                // destination axes.
                maximumSoftGain         = Matlab.interp1(wfHandlesCrit, maximumSoftGain, wfShiftCrit, Interp1Type.Pchip);
                maximumLoudGain         = Matlab.interp1(wfHandlesCrit, maximumLoudGain, wfShiftCrit, Interp1Type.Pchip);
                maximumAGCOKneePoints   = Matlab.interp1(wfHandlesCrit, maximumAGCOKneePoints, wfShiftCrit, Interp1Type.Pchip);
            }
            
            frequencyLoweringMaximumSoftGain      = (double[])maximumSoftGain;
            frequencyLoweringMaximumLoudGain      = (double[])maximumLoudGain;
            frequencyLoweringMaximumAGCOKneePoints = (double[])maximumAGCOKneePoints;
        }

        [PropertyTransformation]
        public static void TransformAAGCOReductionLimitCorrection(
            Vector adaptiveAGCOReductionLimitRuntime, 
            int frequencyLoweringCorrectedHandles, 
            short frequencyLoweringPhsrotActualFreqShift, 
            string freqLow_Kneepoint, 
            Pair<string, short>[] frequencyLoweringActualBandsplitTable, 
            string frequencyLoweringCompression, 
            Pair<string, short>[] frequencyLoweringCompressionUpSampleTable,
            Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, 
            int[] bandCenterFrequencies,
            out Vector frequencyLoweringAdaptiveAGCOReductionLimitRuntime)
        {
            // Uncorrected, the output is the clone, or null when the input is null. Corrected, it
            // is a new interpolated vector.
            Vector wf = adaptiveAGCOReductionLimitRuntime != null ? adaptiveAGCOReductionLimitRuntime.Clone() : null; //The caller may expect the input not change, for example SignalPathAnalyzer tool.

            // Remaps over band centre frequencies rather than gain handles, because this vector is
            // per band.
            if (frequencyLoweringCorrectedHandles != 0)
            {
                // Do frequency lowering compression ratio down sampling
                short compressionFactor = frequencyLoweringCompressionUpSampleTable.First(s => s.First == frequencyLoweringCompression).Second;
                double compressionRatio = (double)frequencyLoweringCompressionDnSampleTable.First(s => s.First == frequencyLoweringCompression).Second / compressionFactor;
                short bandSplit         = frequencyLoweringActualBandsplitTable.First(s => s.First == freqLow_Kneepoint).Second;

                Vector handles          = bandCenterFrequencies.ToVector();
                Vector mappingFunctionM = MappingFunctionM(handles, frequencyLoweringPhsrotActualFreqShift, compressionRatio, bandSplit);

                Vector wfHandlesCrit    = CriticalBandScaling(handles);
                Vector wfShiftCrit      = CriticalBandScaling(mappingFunctionM);

                // Interpolates from the original input; the clone is replaced, not read. Each band
                // receives the reduction limit found at its mapped frequency.
                wf = Matlab.interp1(wfHandlesCrit, adaptiveAGCOReductionLimitRuntime, wfShiftCrit, Interp1Type.Pchip);
            }
            
            frequencyLoweringAdaptiveAGCOReductionLimitRuntime = wf;
        }

        /// <summary>
        /// Modified to incorporate 4 kHz
        /// </summary>
        [PropertyTransformation]
        public static void TransformAgciAgcoCorrection(
            Matrix agciTargetCompressorGain,
            double[] targetCompressionKneePoints,
            Vector outputCompressionKneePoints,
            short frequencyLoweringPhsrotActualFreqShift,
            string freqLow_Kneepoint,
            Pair<string, short>[] frequencyLoweringActualBandsplitTable,
            string frequencyLoweringCompression,
            Pair<string, short>[] frequencyLoweringCompressionUpSampleTable,
            Pair<string, short>[] frequencyLoweringCompressionDnSampleTable,
            int[] gainHandleFrequencies,
            int frequencyLoweringCorrectedHandles,
            Matrix agciInitialCompressorGain,
            double[] initialCompressionKneePoints,
            out Matrix frequencyLoweringTargetCompressorGain,
            out Vector frequencyLoweringOutputCompressionKneePoints,
            out Vector frequencyLoweringTargetCompressionKneePoints,
            out Matrix frequencyLoweringInitialCompressorGain,
            out Vector frequencyLoweringInitialCompressionKneePoints)
        {
            // Rows of the target gain matrix are treated as level rows and columns as gain
            // handles. Every input must agree with this shape before any correction is made.
            int frequenceyCount = agciTargetCompressorGain.RowCount;
            int gainHandleCount = agciTargetCompressorGain.ColumnCount;

            frequencyLoweringInitialCompressorGain  = agciInitialCompressorGain.Clone();
            frequencyLoweringTargetCompressorGain   = agciTargetCompressorGain.Clone();
            frequencyLoweringInitialCompressionKneePoints  = initialCompressionKneePoints;
            frequencyLoweringTargetCompressionKneePoints   = targetCompressionKneePoints;

            // A missing output knee vector becomes zeros of handle length. Because the shape test
            // below requires a non-null vector, the gains and knee points then stay as uncorrected
            // copies.
            frequencyLoweringOutputCompressionKneePoints = outputCompressionKneePoints ?? new Vector(gainHandleCount);

            // Correction runs only when both gain matrices and all three knee vectors match the
            // handle count. Any mismatch leaves the outputs as the clones and inputs assigned
            // above.
            if (outputCompressionKneePoints != null &&
                agciInitialCompressorGain.RowCount == frequenceyCount && agciInitialCompressorGain.ColumnCount == gainHandleCount &&
                agciTargetCompressorGain.RowCount == frequenceyCount & agciTargetCompressorGain.ColumnCount == gainHandleCount &&
                initialCompressionKneePoints.Length == gainHandleCount &&
                targetCompressionKneePoints.Length == gainHandleCount &&
                outputCompressionKneePoints.Length == gainHandleCount)
            {
                // Working copies are made so the interpolated rows are written into new matrices
                // rather than the AGCI inputs.
                Matrix initialCorr                  = Matrix.Create((double[][])agciInitialCompressorGain);
                Matrix initialCorrInterp            = Matrix.Create((double[][])agciInitialCompressorGain);
                Vector  initialXCorrInterp          = Vector.Create(initialCompressionKneePoints);
                Vector  initialXCorrInterpShifted   = Vector.Create(initialCompressionKneePoints);

                Matrix targetCorr                   = Matrix.Create((double[][])agciTargetCompressorGain);
                Matrix targetCorrInterp             = Matrix.Create((double[][])agciTargetCompressorGain);
                Vector targetXCorrInterp            = Vector.Create(targetCompressionKneePoints);
                Vector targetXCorrInterpShifted     = Vector.Create(targetCompressionKneePoints);

                Vector outputXCorr                  = Vector.Create((double[])outputCompressionKneePoints);
                Vector outputXCorrInterp            = Vector.Create((double[])outputCompressionKneePoints);

                // Each gain row, read across handles, is remapped so a handle receives the gain at
                // its mapped frequency. gainHandleFrequencies must have one entry per column,
                // since it forms the interpolation axis for every row.
                if (frequencyLoweringCorrectedHandles != 0)
                {
                    // Do frequency lowering compression ratio down sampling
                    short compressionFactor         = frequencyLoweringCompressionUpSampleTable.First(s => s.First == frequencyLoweringCompression).Second;
                    double compressionRatio         = (double)frequencyLoweringCompressionDnSampleTable.First(s => s.First == frequencyLoweringCompression).Second / compressionFactor;
                    short bandSplit                 = frequencyLoweringActualBandsplitTable.First(s => s.First == freqLow_Kneepoint).Second;              
                
                    Vector handles                  = gainHandleFrequencies.ToVector();
                    Vector mappingFunctionM         = MappingFunctionM(handles, frequencyLoweringPhsrotActualFreqShift, compressionRatio, bandSplit);
                    Vector wfHandlesCrit            = CriticalBandScaling(handles);
                    Vector wfShiftCrit              = CriticalBandScaling(mappingFunctionM);
            
                    for (int i = 0; i < frequenceyCount; i++)
                    {
                        initialCorrInterp.SetRowVector(Matlab.interp1(wfHandlesCrit, initialCorr.GetRowVector(i), wfShiftCrit, Interp1Type.Pchip), i);
                        targetCorrInterp.SetRowVector(Matlab.interp1(wfHandlesCrit, targetCorr.GetRowVector(i), wfShiftCrit, Interp1Type.Pchip), i);
                    }

                    // The initial, target and output knee points are remapped with the same axes
                    // as the gain rows, so the knee points stay aligned with their gains.
                    initialXCorrInterpShifted       = Matlab.interp1(wfHandlesCrit, initialXCorrInterp, wfShiftCrit, Interp1Type.Pchip);
                    targetXCorrInterpShifted        = Matlab.interp1(wfHandlesCrit, targetXCorrInterp, wfShiftCrit, Interp1Type.Pchip);
                    outputXCorrInterp               = Matlab.interp1(wfHandlesCrit, outputXCorr, wfShiftCrit, Interp1Type.Pchip);
                }

                // With corrections off, these outputs equal the unmodified copies, matching the
                // validators that compare leading handles with the AGCI inputs.
                frequencyLoweringInitialCompressorGain = initialCorrInterp;
                frequencyLoweringInitialCompressionKneePoints = initialXCorrInterpShifted.CopyToArray();
                frequencyLoweringTargetCompressorGain = targetCorrInterp;
                frequencyLoweringTargetCompressionKneePoints = targetXCorrInterpShifted.CopyToArray();
                frequencyLoweringOutputCompressionKneePoints = outputXCorrInterp;
            }
        }

        // Only the exact text "Off" turns the mode off. Any other recipe value, including an
        // unexpected one, gives DfcOn.
        [PropertyTransformation]
        public static void SetFrequencyLoweringMode(string freqLow_LevelRecipe, out string frequencyLoweringMode)
        {
            frequencyLoweringMode = freqLow_LevelRecipe == "Off" ? FrequencyLoweringModeType.DfcOff.ToString() : FrequencyLoweringModeType.DfcOn.ToString();
        }

        // Looks up the kneepoint for the recipe level. "Off" borrows the first level's kneepoint,
        // 5000 in the default table, so later table lookups still get a valid key. An unknown
        // level makes First throw.
        [PropertyTransformation]
        public static void SetFrequencyLoweringKneepoint(string freqLow_LevelRecipe, FreqLowLevel[] frequencyLoweringLevels, out string freqLow_Kneepoint)
        {
            if (freqLow_LevelRecipe == "Off")
            {
                IEnumerable<string> levels = frequencyLoweringLevels.Select(level => level.Level);
                freqLow_LevelRecipe = levels.First();
            }

            IEnumerable<string> freqLowKneepoint = frequencyLoweringLevels.Where(level => level.Level == freqLow_LevelRecipe).Select(level => level.Kneepoint);
            freqLow_Kneepoint = freqLowKneepoint.First();
        }

        // Same lookup for the ratio. "Off" borrows the first level's ratio, 1.33 by default.
        [PropertyTransformation]
        public static void SetFrequencyLoweringCompressionRatio(string freqLow_LevelRecipe, FreqLowLevel[] frequencyLoweringLevels, out string freqLow_CompressionRatio)
        {
            if (freqLow_LevelRecipe == "Off")
            {
                IEnumerable<string> levels = frequencyLoweringLevels.Select(level => level.Level);
                freqLow_LevelRecipe = levels.First();             
            }

            IEnumerable<string> freqLowKneepoint = frequencyLoweringLevels.Where(level => level.Level == freqLow_LevelRecipe).Select(level => level.CompressionRatio);
            freqLow_CompressionRatio = freqLowKneepoint.First();
        }
        
        // Converts a ratio into the compression factor string used as the key of the up and down
        // sample tables.
        [PropertyTransformation]
        public static void SetDesiredFrequencyLoweringCompressionMode(string freqLow_CompressionRatio, out string desiredFrequencyLoweringCompressionMode)
        {
            double compressionRatio = Convert.ToDouble(freqLow_CompressionRatio, CultureInfo.InvariantCulture);
            // For example, 1.33 gives 100 / 1.33 = 75.19, rounded to 75, then 0.75, written
            // "0.7500". A ratio of 2 gives "0.5000".
            compressionRatio = Math.Round(100 / compressionRatio) / 100;
            desiredFrequencyLoweringCompressionMode = compressionRatio.ToString("F4", CultureInfo.InvariantCulture);
        }

        // Keeps the desired factor if the kneepoint allows it. Otherwise it falls back to the last
        // allowed factor, in up-sample table order.
        [PropertyTransformation]
        public static void SetActualFrequencyLoweringCompressionMode(string desiredFrequencyLoweringCompressionMode, string freqLow_Kneepoint, short frequencyLoweringHilbertTransformMinFreq, Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, out string actualFrequencyLoweringCompressionMode)
        {
            string[] possibleCompressionValues = SetFrequencyLoweringCompressionModeDomain(freqLow_Kneepoint, frequencyLoweringHilbertTransformMinFreq, frequencyLoweringCompressionUpSampleTable).ToArray();

            if (possibleCompressionValues.Contains(desiredFrequencyLoweringCompressionMode))
            {
                actualFrequencyLoweringCompressionMode = desiredFrequencyLoweringCompressionMode;
            }
            else
            {
                // For example, a desired "0.6000" becomes "0.5000" when both default factors are
                // allowed. An empty domain makes Last throw.
                actualFrequencyLoweringCompressionMode = possibleCompressionValues.Last();
            }
        }

        // Copies the actual mode into the compression property that the resampler, shift and
        // correction transformations use as their table key.
        [PropertyTransformation]
        public static void SetFrequencyLoweringCompression(string actualFrequencyLoweringCompressionMode, out string FrequencyLoweringCompression)
        {
            FrequencyLoweringCompression = actualFrequencyLoweringCompressionMode;
        }

        /// <summary>
        /// Modifed to implement VIP for up sampling
        /// </summary>
        [PropertyTransformation]
        public static void CalculateResampleTransferFunction(Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, string frequencyLoweringCompression, Vector frequencyLoweringResampleCoeffFir11, Vector frequencyLoweringResampleCoeffTwoPoles, Vector frequencyLoweringResampleCoeffFirSym5, out double[] frequencyLoweringResampleTransferFunction)
        {
            // Computes the resampler's magnitude response on 256 points for the active factor. A
            // unit impulse passes through the up-sampling filters and is then down-sampled, and
            // freqz evaluates the result. The result must have 256 values to line up with the grid
            // in TransformCalibrationCorrection.
            frequencyLoweringResampleTransferFunction = new double[256];

            short[] upSampleVal         = frequencyLoweringCompressionUpSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray();
            short[] dnSampleVal         = frequencyLoweringCompressionDnSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray();
            // Down divided by up, such as 3 / 4 = 0.75. Both lookups use the first entry whose
            // factor string matches.
            double compressionFactor    = (double)dnSampleVal.First() / upSampleVal.First();

            // Evaluation angles run from 0 to π times the factor, such as 0.75π for "0.7500".
            Vector frequencyValues      = Matlab.linspace(0, System.Math.PI * compressionFactor, 256);

            Vector a                    = Vector.Ones(1);
            // Dividing by 2^23 turns the 24-bit integers accepted by the validators into fractions
            // in [-1, 1).
            Vector poles                = frequencyLoweringResampleCoeffTwoPoles / 8388608.0;

            // Denominator [1, p0, p1] for the IIR stage, with the twelve zero coefficients as
            // numerator.
            a                           = Matlab.valcat(a, poles);
            Vector firCoefZero          = frequencyLoweringResampleCoeffFir11 / 8388608.0;
            Vector shortPulse           = Vector.Zeros(256);

            // Unit impulse, so the filtered output is the cascade's impulse response.
            shortPulse[0]               = 1;

            // Zero-stuffing doubles the impulse to 512 samples before the first filter.
            Vector yOut                 = Upsampleby2(shortPulse);
            
            yOut                        = Matlab.filter(firCoefZero, a, yOut);

            // A second doubling, to 1024 samples, feeds the four-times path.
            Vector upSampled2           = Upsampleby2(yOut);
            Vector firCoefSym5          = frequencyLoweringResampleCoeffFirSym5 / 8388608.0;
            Vector firCoefSym5Full      = Vector.Zeros(firCoefSym5.Length * 2);

            // Mirrors the three coefficients into the symmetric taps [c0, c2, c1, c1, c2, c0].
            // Changing any index here breaks the symmetry and the computed response.
            firCoefSym5Full[0]          = firCoefSym5Full[5] = firCoefSym5[0];
            firCoefSym5Full[1]          = firCoefSym5Full[4] = firCoefSym5[2];   
            firCoefSym5Full[2]          = firCoefSym5Full[3] = firCoefSym5[1];

            upSampled2                  = Matlab.filter(firCoefSym5Full, 1, upSampled2);

            Vector y;

            // Up-sample 2 uses the once-doubled response and up-sample 4 the twice-doubled one;
            // any other value throws. For example, 0.75 down-samples 1024 samples by 3 to 342, and
            // 0.5 keeps all 512 samples with down-sample 1.
            switch(upSampleVal.First())
            {
                // using 48 kHz filter
                case 2:
                    y                   = Downsample(yOut, dnSampleVal.First()); 
                    break;

                // using 96 kHz filter
                case 4:
                    y                   = Downsample(upSampled2, dnSampleVal.First());
                    break;

                default:
                    throw new Exception("Upsample value not supported");
            }
        
            // The magnitude is scaled by the factor. TransformCalibrationCorrection squares these
            // values to power, converts them to dB and uses them to weight its band masks.
            frequencyLoweringResampleTransferFunction = (double[])(Matlab.abs(Matlab.freqz(y, 1, frequencyValues)) * compressionFactor);
        }

        /// <summary>
        /// Modified to incorporate VIP for target frequency calculation
        /// </summary>
        [PropertyTransformation]
        public static void CalculateFrequencyLoweringPhsrotTargetFreqShift(string freqLow_Kneepoint, string frequencyLoweringCompression, Pair<string, short>[] frequencyLoweringActualBandsplitTable, Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, out string frequencyLoweringPhsrotTargetFreqShift)
        {
            // Each lookup takes the first match, and an empty result makes First throw.
            short[] upSampleVal             = frequencyLoweringCompressionUpSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray();
            short[] dnSampleVal             = frequencyLoweringCompressionDnSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray();
            short[] freqLowActualBandsplit  = frequencyLoweringActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second).ToArray();
            
            double compressionFactor        = (double)dnSampleVal.First() / upSampleVal.First(); 

            // Shift = split × (1 − factor), which keeps the split frequency fixed under
            // MappingFunctionM. For example, a 4000 Hz split gives 1000 Hz at 0.75 and 2000 Hz at
            // 0.5. The cast to short truncates any fraction.
            frequencyLoweringPhsrotTargetFreqShift = Convert.ToString((short)(freqLowActualBandsplit.First() - compressionFactor * freqLowActualBandsplit.First()), CultureInfo.InvariantCulture);
        }

        // Replaces the target shift with the nearest shift the fixed-point phase rotator can
        // produce, using a 5 % tolerance.
        [PropertyTransformation]
        public static void CalculateFrequencyLoweringPhsrotActualFreqShift(int sampleRate, short blockSize, string frequencyLoweringPhsrotTargetFreqShift, out short frequencyLoweringPhsrotActualFreqShift)
        {
            short targetFreqShift           = Convert.ToInt16(frequencyLoweringPhsrotTargetFreqShift, CultureInfo.InvariantCulture);
            // The sample rate is cast to short, so it must be at most 32767. An ArgumentException
            // from GetPhsrotsetup propagates out of this transformation.
            FrequencyLowering.PhsrotSetupVariables phsrotSetupVariables = GetPhsrotsetup((short)sampleRate, blockSize, targetFreqShift, 0.05);

            frequencyLoweringPhsrotActualFreqShift = phsrotSetupVariables.ActualFreqShift;
        }

        // Sets the search window to the number of samples in one period of the split frequency,
        // rounded up and clamped to 10 to 34.
        [PropertyTransformation]
        public static void CalculateFrequencyLoweringTempoSearchWindowLength(int sampleRate, string freqLow_Kneepoint, Pair<string, short>[] frequencyLoweringActualBandsplitTable, out string frequencyLoweringTempoSearchWindowLength)
        {
            IEnumerable<short> freqLowActualBandsplit = frequencyLoweringActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second);
            // For example, 20000 / 4000 = 5 is raised to 10; 20000 / 1000 = 20 stays; 20000 / 500
            // = 40 is capped at 34.
            int searchWindow = (int)Math.Ceiling((double)sampleRate / freqLowActualBandsplit.First());

            if (searchWindow < 10)
            {
                searchWindow = 10;
            }

            if (searchWindow > 34)
            {
                searchWindow = 34;
            }

            frequencyLoweringTempoSearchWindowLength = searchWindow.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region Product Property Value Domains

        // Offers the configured ratio strings unchanged, so the same list drives both this domain
        // and the level-table validator.
        [ValueDomainCoordinator("FreqLow.CompressionRatio", "FrequencyLoweringPossibleCompressionRatios")]
        public static IEnumerable<string> SetFrequencyLoweringCompressionRatioDomain(string[] frequencyLoweringPossibleCompressionRatios)
        {
            return frequencyLoweringPossibleCompressionRatios;
        }

        // Admits factors in table order while factor × kneepoint is at least the minimum
        // frequency. With the defaults, every allowed kneepoint (at least 2000) admits both
        // factors. SetActualFrequencyLoweringCompressionMode falls back to the last admitted one.
        [ValueDomainCoordinator("FrequencyLoweringCompressionMode", "FreqLow.Kneepoint", "FrequencyLoweringHilbertTransformMinFreq", "FrequencyLoweringCompressionUpSampleTable")]
        public static IEnumerable<string> SetFrequencyLoweringCompressionModeDomain(string freqLow_Kneepoint, short frequencyLoweringHilbertTransformMinFreq, Pair<string, short>[] frequencyLoweringCompressionUpSampleTable)
        {
            IEnumerable<string> upSamples = frequencyLoweringCompressionUpSampleTable.Select(symbol => symbol.First);
            short kneepoint = Convert.ToInt16(freqLow_Kneepoint);

            List<string> validCompressionModes = new List<string>();

            // Creating possibility for bypassed Hilbert transforms if frequencies are too low
            foreach (string upSample in upSamples)
            {
                // For example, kneepoint 2000 with a minimum of 1200 admits 0.75 (1500) but not
                // 0.5 (1000).
                if (Convert.ToDouble(upSample, CultureInfo.InvariantCulture) * kneepoint >= frequencyLoweringHilbertTransformMinFreq)
                {
                    validCompressionModes.Add(upSample);
                }
                else
                {
                    // Stops at the first failure, so later entries are dropped even if they would
                    // pass. Only a table ordered by decreasing factor gives a plain threshold.
                    break;
                }
            }

            return validCompressionModes;
        }

        // Offers all levels only under the same input mode and bandwidth test as
        // TransformFrequencyLoweringModes; otherwise only the first allowed value, "Off".
        [ValueDomainCoordinator("FreqLow.Level", "InputMode", "Bandwidth")]
        public static IEnumerable<string> FrequencyLoweringLevelDomain(string inputMode, int bandwidth)
        {
            string[] allowedVal = typeof(FrequencyLowering).GetPropertyAttributeAllowedValues("DesiredFreqLow.Level");
            
            return InputModeSetups.GetDfsInitFreeEnable(InputModeTypeConverter.ConvertToInputMode(inputMode)) && bandwidth == AllowedBandwidth ? allowedVal : new string[] { allowedVal.First() };
        }

        #endregion

        #region PhaseRotator Support Functions

        // Doubles the length by zero insertion: {a, b} becomes {a, 0, b, 0}.
        public static Vector Upsampleby2(Vector fin)
        {
            Vector fout = Vector.Zeros(2 * fin.Length);
            
            for (int i = 0; i < fout.Length; i++)
            {
                // Even output positions take input sample i / 2, and odd positions keep the zero
                // from Vector.Zeros.
                if ((i & 1) == 0)
                {
                    fout[i] = fin[i / 2];
                }
            }

            return fout;
        }

        // Keeps every dn-th sample, starting at index 0, so dn must be positive.
        public static Vector Downsample(Vector fin, int dn)
        {
            // The length rounds up. For example, {a, b, c, d, e} with dn 3 gives {a, d}, length
            // ceil(5 / 3) = 2.
            Vector fout = Vector.Zeros((int)Math.Ceiling(fin.Length / (double)dn));
            int outIndex = 0;

            for (int i = 0; i < fin.Length; i++)
            {
                if (i % dn == 0)
                {
                    fout[outIndex++] = fin[i];
                }
            }

            return fout;
        }

        // Searches the divisors of the block size, from 1 upward, for a hold length. The shift ×
        // 256 × hold / fs must round to an increment with a relative error below tol. The first
        // divisor under tol is used. If none qualifies, or the best error exceeds tol, an
        // ArgumentException is thrown.
        public static FrequencyLowering.PhsrotSetupVariables GetPhsrotsetup(short fs, short blockSize, short targetFreqShift, double tol)
        {
            FrequencyLowering.PhsrotSetupVariables ret = new FrequencyLowering.PhsrotSetupVariables();
            // The increment is counted in units of 1/256 of a turn per hold period, so the phase
            // step is inc / 256 × 2π.
            short rechijkaLength = 256;
            int minDif = 1; // initialization of the minimal difference between ideal and actual algorithm configurations 
            short nHoldVal = blockSize;

            // configuration selection
            short candN = 0;
            double actdif = Double.MaxValue; // initialization of the minimized value
            double incrementDouble = 0;
            
            // Candidates run from 1 to blockSize inclusive.
            for (short curN = (short)minDif; curN < (nHoldVal + 1); curN++)
            {
                // Only exact divisors qualify; integer division makes the product equal blockSize
                // only then. For block 32, these are 1, 2, 4, 8, 16 and 32.
                if (((blockSize / curN) * curN) == blockSize)
                {
                    double incDoubleCur = ((double)targetFreqShift * rechijkaLength * curN) / ((double)fs); // Requested increment to be applied
                    incrementDouble = Math.Round(incDoubleCur);

                    // A zero increment is skipped because it gives no rotation and its relative
                    // error would be undefined. A target shift of 0 therefore skips every divisor
                    // and ends in the exception below.
                    if ((short)incrementDouble != 0)
                    {
                        // --- Recalculating algorithm parameters caused by the rounding --- 
                        double curDif = (Math.Abs(incDoubleCur - incrementDouble) / Math.Abs(incDoubleCur)); // Current fractional difference

                        // --- Cheching, whether the tested configuration is better than the previous one ---
                        if (curDif < actdif)  // New configuration is found
                        {      
                            // A new best is recorded only when strictly better. Breaking as soon
                            // as it beats tol keeps incrementDouble belonging to candN.
                            actdif = curDif;
                            candN = curN;
                            
                            if (curDif < tol) 
                            break;
                        }
                    }
                }
            }

            // Reached only when every divisor rounded to a zero increment.
            if (candN == 0)
            {
                throw new ArgumentException("Fixed point phase rotation will fail to meet desired target frequency shift");
            }

            ret.NHold = candN; // Number of samples before phase is adjusted
            // For example, fs 20000, block 32 and shift 1000 give 12.8 at hold 1, rounded to 13
            // with error 0.016. That breaks at once, giving NHold 1 and NLoop 32.
            ret.NLoop = (short)(blockSize / candN); // Number of times to process data 
            // The sign is inverted, so a positive shift gives a negative increment; in that
            // example, -13.
            ret.Inc = (short)(incrementDouble * (short)Math.Sign(targetFreqShift) * -1); // Incrementation to be added to the fixed point phase value
            
            // Returning requires the best error to be at most tol. Apart from an exact tie, that
            // happens only through the early break, so the increment and candN used below come
            // from the same divisor.
            if (actdif > tol)  // At worst, it should be as accurate as tol.
            {
                throw new ArgumentException("Fixed point phase rotation frequency is inaccurate");
            }

            // Actual shift = inc / hold / 256 × fs. In the example, 13 / 1 / 256 × 20000 = 1015.6,
            // stored as 1016 Hz instead of the 1000 Hz target.
            double actincT = (incrementDouble / candN / rechijkaLength) * 2 * Math.PI; // Actual frequency shift in rad
            ret.ActualFreqShift = (short)Math.Round((actincT * fs) / 2 / Math.PI, 0); // Actual frequency shift in Hertz
         
            return ret;
        }
        #endregion

        #region AGC Support Functions

        /// <summary>
        /// Mirror compression A in a given point, and count from the other end 
        /// </summary>
        /// <param name="fin">Frequency input</param>
        /// <param name="freqShift">Target shift</param>
        /// <param name="compressionFactor">Total frequency compression ratio (up/down sampling ratio)</param>
        /// <param name="kneepoint">frequency kneepoint</param>
        /// <returns>New frequency axis</returns>
        public static Vector MappingFunctionM(Vector fin, int freqShift, double compressionFactor, int kneepoint)
        {  
            // Frequencies above the kneepoint become factor × f + shift; the others are copied
            // unchanged. For example, {1000, 3000, 5000, 7000} with kneepoint 4000, factor 0.75
            // and shift 1000 gives {1000, 3000, 4750, 6250}.
            Vector fout = fin.Clone();
            // Values above the kneepoint are collected in their original order and written back
            // from the end.
            double[] vIndices = fin.Where(d => d > kneepoint).ToArray();
            // Writing at the tail assumes an ascending input, so every value above the kneepoint
            // sits after every value at or below it.
            int index = fin.Length - vIndices.Length;

            foreach (double p in vIndices)
            {
                fout[index++] = compressionFactor * p + freqShift;
            }
            
            return fout;
        }

        /// <summary>
        /// Critical band scaling of frequency
        /// </summary>
        public static Vector CriticalBandScaling(Vector fin)
        {
            // Maps frequency to ln(1 + 0.00437 f), so 0 Hz gives 0 and 1000 Hz gives about 1.68.
            // The mapping is monotonic, so it serves as an interpolation axis that spaces high
            // frequencies more closely.
            double alfaCrit = 0.00437;
            Vector fout = Matlab.log(1 + alfaCrit * fin);

            return fout;
        }

        /// <summary>
        /// Returns synthesis matrix for a given number of bins
        /// </summary>
        public static Matrix SynthesisMatrix(int nBands)
        {
            // Returns a (nBands − 1) × nBands matrix. Its rows are windowed taps of a real,
            // symmetric-spectrum filter whose spectrum samples are the band gains. WrpGain
            // multiplies it by linear band gains.
            int freqbins = nBands - 1; // Forcing duplex
            int fftlength = 2 * freqbins; // FFT length
            ComplexFourierTransformation fft = new ComplexFourierTransformation(TransformationConvention.InverseExponent);
            // Transforming each identity row gives the transform matrix row by row. Its real part
            // divided by fftlength is kept as row k.
            ComplexMatrix dataMat = ComplexMatrix.Identity(fftlength, fftlength);
            Matrix fftsmtx = Matrix.Zeros(fftlength);
            
            for (int k = 0; k < fftlength; k++)
            {
                ComplexVector data = dataMat.GetRowVector(k);
                fft.TransformForward((System.Numerics.Complex[])data);
                fftsmtx.SetRowVector((data.Real()) / fftlength, k);
            }

            // Mirrors band rows into the upper half so the spectrum is even. For example, nBands 4
            // gives fftlength 6, and rows 4 and 5 copy rows 2 and 1, so gains [g0..g3] become [g0,
            // g1, g2, g3, g2, g1].
            Matrix nullIns = Matrix.Identity(fftlength, nBands);

            for (int i = nBands, j = fftlength - nBands; i < fftlength; i++, j--)
            {
                nullIns.SetRowVector(nullIns.GetRowVector(j), i);
            }

            // Keeps the first freqbins time samples for all nBands columns.
            Matrix rawwin = (fftsmtx * nullIns).GetMatrix(0, freqbins - 1, 0, nBands - 1);    
                     
            Matrix eyeMat = Matrix.Identity(freqbins, freqbins);

            // flipud
            for (int k = 0; k < freqbins; k++)
            {
                // Reversing each row of the identity gives the anti-identity, so multiplying by it
                // reverses the row order of the taps.
                eyeMat.SetRowVector(Matlab.fliplr(eyeMat.GetRowVector(k)), k);
            }

            rawwin = eyeMat * rawwin;

            // Scales tap k by 0.5(1 − cos(2πk / fftlength)) for k = 1 to freqbins. For four bands,
            // these are 0.25, 0.75 and 1.0.
            rawwin = Matrix.Diagonal(0.5 * (1 - (Matlab.cos(2 * Math.PI * (Matlab.linspace(1, freqbins, freqbins) / fftlength))))) * rawwin;

            return rawwin;
        }

        // Returns the dB magnitude, at the given warped angles, of a symmetric FIR filter built
        // from band gains in dB. Here nBands is the synthesis matrix's row count, one less than
        // the band count.
        public static Vector WrpGain(Matrix synmtx, Vector bandGaindB, Vector fr_invwarped)
        {
            int nBands = synmtx.RowCount;
            Vector bandGain = Vector.Zeros(nBands);

            for (int i = 0; i < synmtx.RowCount; i++)
            {
                // The factor 0.11512925 equals ln(10) / 20, so e raised to (dB × 0.11512925) is
                // 10^(dB / 20). For example, 6 dB gives about 2.0. Each tap is that gain vector
                // weighted by one synthesis row.
                bandGain[i] = Vector.ScalarProduct(synmtx.GetRowVector(i), Matlab.pow(Math.E, bandGaindB * 0.11512925));
            }

            // Appends the first nBands − 1 taps reversed, giving an odd, symmetric tap sequence.
            // For example, 16 taps become 31.
            bandGain = Vector.Create(bandGain.Concat(bandGain.Take(nBands - 1).Reverse()).ToArray());

            // Evaluates the filter at the inverse-warped angles, so the response is sampled on the
            // warped frequency axis.
            var fftWraped = Matlab.freqz(bandGain, 1, fr_invwarped);
            Vector tempVec = (20 * Matlab.log10(Matlab.abs(fftWraped)));

            return tempVec;
        }

        // Iteratively nudges band gains from firstBin to lastBin. Each step adds the mask-weighted
        // average of the dB error to a band, then limits slopes. Bands outside that range are
        // never changed. It stops after maxItt rounds or when the summed absolute error fails to
        // drop below stopFactor times its previous value.
        public static Vector WrpFit(Vector Gtarget, Matrix synmtx, Vector fr_invwarped, Matrix bandBinWeight, Vector bandGain, double stopFactor, int maxItt, int firstBin, int lastBin, int slopeLimit)
        {
            int ittCounter = 0;
            // The starting reference of 10000 means an initial summed error of at least 9990
            // (10000 × 0.999) stops the fit before any update.
            double lastErr = 10000;
            Vector currentBW = Vector.Zeros(bandGain.Length);
            
            for (int i = 0; i < bandGain.Length; i++)
            {
                currentBW[i] = bandGain[i];
            }

            while (ittCounter < maxItt)
            {
                Vector gainT = WrpGain(synmtx, currentBW, fr_invwarped);
                Vector Error = Gtarget - gainT;

                double diff = lastErr;
                lastErr = Matlab.sum(Matlab.abs(Error));

                // On stopping, the returned gains are those whose error triggered the stop, not
                // the last ones that improved it.
                if (lastErr >= stopFactor * diff)
                {
                    break;
                }
  
                for (int c = firstBin; c <= lastBin; c++)
                {
                    // With each mask row summing to 1, this adds the band's weighted mean error in
                    // dB. For example, a band whose region is 2 dB short on average rises by 2 dB.
                    currentBW[c] = currentBW[c] + Matlab.sum(Error * bandBinWeight.GetRowVector(c));
                }

                // The slope limit may shift and reshape the whole vector, but only the fitted
                // range is copied back, so lower bands keep their starting values.
                Vector val = ValidateSlope(currentBW, slopeLimit);

                for (int j = firstBin; j <= lastBin; j++)
                {
                    currentBW[j] = val[j];
                }

                ittCounter++;
            }

            return currentBW;
        }

        // Interpolates y from x to xi with the named method, holding the first or last y for
        // points outside x. This assumes x is ascending. Type names other than "pchip" and
        // "linear" throw.
        public static Vector Handles2Bands(Vector x, Vector y, Vector xi, string type)
        {
            Interp1Type type2;
            switch (type)
            {
                case "pchip":
                    type2 = Interp1Type.Pchip;
                    break;

                case "linear":
                    type2 = Interp1Type.Linear;
                    break;

                default:
                    throw new Exception("FrequencyLowering handles2bands not supported interpolation");
            }

            Vector yi = Matlab.interp1(x, y, xi, type2);

            // Replaces whatever interp1 returned outside the range with flat end values. For
            // example, x {1, 2} and y {5, 7} give 5 at xi 0 and 7 at xi 3.
            for (int i = 0; i < yi.Length; i++)
            {
                if (xi[i] < x[0])
                {
                 yi[i] = y[0];   
                }
                else if (xi[i] > x[x.Length -1])
                {
                 yi[i] = y[x.Length -1];   
                }
            }

            return yi;
        }
        
        // Limits neighbour differences to ±max_slope. It gives half of each clipped excess to the
        // two adjacent slopes, clips again, and rebuilds the curve. The new curve is shifted so
        // the median offset from the input is zero.
        public static Vector ValidateSlope(Vector x, double max_slope)
        {
            Vector Slope = Matlab.diff(x);
            // Clipped slopes. Slope keeps the unclipped values for computing the excess.
            Vector slopeT = Matlab.min(max_slope, Matlab.max(-max_slope, Slope));
            Vector slopeDiff = Slope - slopeT;
            // Full convolution with [0.5 0 0.5], so position i + 1 holds half the excess of slopes
            // i − 1 and i + 1.
            Vector slopeDiffF = Matlab.conv(Vector.ParseMatlabString("[0.5 0 0.5]"), slopeDiff);

            for (int i = 0; i < Slope.Length; i++)
            {
                // For example, x {0, 10, 10} with limit 6 has slopes {10, 0} and excess {4, 0}, so
                // the slopes become {6, 0 + 2} = {6, 2}.
                Slope[i] = slopeT[i] + slopeDiffF[i + 1];
            }

            slopeT = Matlab.min(max_slope, Matlab.max(-max_slope, Slope));
            Vector xNew = Vector.Zeros(1);
            // Cumulative sum from 0. The example becomes {0, 6, 8}.
            xNew = Vector.Create(xNew.Concat(Matlab.cumsum(slopeT)).ToArray());

            // The differences {0, 4, 2} have median 2, so the example returns {2, 8, 10}.
            return xNew.Add(Matlab.median(x.Subtract(xNew)));
        }

        // Cubic spline through (x, y), evaluated at xi. It solves a system for the slopes at
        // interior knots, folds the end slopes into the first and last rows, and recovers them as
        // df0 and dfn. x must rise strictly, have at least four points and cover every xi.
        public static Vector Spline(Vector x, Vector y, Vector xi)
        {
            int n = x.Length;

            Vector h = Matlab.diff((x));
            Vector delta = Matlab.diff(y) / h;
            Matrix hmat = Matrix.Zeros(n - 2, n - 2);
            Vector deltamat = Vector.Zeros(n - 2);

            // Interior rows 1 to n − 4 form the tridiagonal slope equations; rows 0 and n − 3 are
            // filled below.
            for (int i = 1; i < n - 3; i++)
            {
                hmat[i, i] = 2 * (h[i] + h[i + 1]);
                hmat[i, i - 1] = h[i + 1];
                hmat[i, i + 1] = h[i];
                deltamat[i] = 3 * (h[i + 1] * delta[i] + h[i] * delta[i + 1]);
            }

            // The first row absorbs the left end slope through hh = h0² / h1; the last row does
            // the same at the right end.
            double hh = h[0] * h[0] / h[1];
            hmat[0, 0] = 2 * h[0] + h[1] + hh;
            hmat[0, 1] = h[0] + hh;
            deltamat[0] = h[1] * delta[0] + h[0] * delta[1] + 2 * delta[1] * (hh + h[0]);
            hh = h[n - 2] * h[n - 2] / h[n - 3];
            hmat[n - 3, n - 3] = 2 * h[n - 2] + h[n - 3] + hh;
            hmat[n - 3, n - 4] = h[n - 2] + hh;
            deltamat[n - 3] = h[n - 2] * delta[n - 3] + h[n - 3] * delta[n - 2] + 2 * delta[n - 3] * (h[n - 2] + hh);

            // Solves for the n − 2 interior slopes as a single-column matrix.
            Matrix temp = hmat.Solve(deltamat.ToColumnMatrix()); // Practically the same as matlab backslash operator: mldivide

            // Reconstructs the end slopes from the first two and last two interior slopes,
            // completing b as one slope per knot.
            double df0 = -temp[0, 0] + 2 * delta[0];
            df0 += System.Math.Pow(h[0] / h[1], 2) * (temp[0, 0] + temp[1, 0] - 2 * delta[1]);
            double dfn = -temp[n - 3, 0] + 2 * delta[n - 2];
            dfn += System.Math.Pow(h[n - 2] / h[n - 3], 2) * (temp[n - 4, 0] + temp[n - 3, 0] - 2 * delta[n - 3]);
            Vector b = Vector.Zeros(temp.RowCount + 2);
            b[0] = df0;
            b[n - 1] = dfn;

            for (int i = 1; i < n - 1; i++)
            {
                b[i] = temp[i - 1, 0];
            }

            // For interval k, c holds the value and b2 the slope at the left knot; d and e add the
            // higher-order terms.
            Vector c = y.Where((data, index) => index < n - 1).Select(data => data).ToArray();
            Vector b2 = b.Where((data, index) => index < n - 1).Select(data => data).ToArray();

            Vector d = (delta - b2) / h;
            Vector e = ((b.Where((data, index) => index > 0).Select(data => data).ToArray() + b2 - (2 * delta)) / (h * h));
            Vector yi = Vector.Zeros(xi.Length);

            // Evaluates ((e(t − x[k+1]) + d)(t − x[k]) + b2)(t − x[k]) + c for the interval found
            // by BinarySearch, where t is the xi value. Any xi outside x throws there.
            for (int xind = 0; xind < xi.Length; xind++)
            {
                int index = BinarySearch(x, xi[xind]);
                yi[xind] = e[index] * (xi[xind] - x[index + 1]) + d[index];
                yi[xind] = yi[xind] * (xi[xind] - x[index]) + b2[index];
                yi[xind] = yi[xind] * (xi[xind] - x[index]) + c[index];
            }

            return yi;
        }

        // Returns the index k with x[k] < xi ≤ x[k + 1], or 0 when xi equals x[0], so k + 1 is
        // always a valid index. Values outside the range throw. For example, x {0, 1, 2, 3} gives
        // 2 for xi 2.5 and 1 for xi 2.
        public static int BinarySearch(Vector x, double xi)
        {
            int high = x.Length - 1;
            int low = 0;
            int mid;

            if (xi < x[0] | xi > x[x.Length - 1])
            {
                throw new ArgumentException("FrequencyLowering: Spline error, xi is not in the range of x vector");
            }

            // Keeps x[low] < xi ≤ x[high] true while narrowing the bracket until the two indices
            // are adjacent.
            while (high - low > 1)
            {
                mid = (low + high) / 2;

                if (x[mid] < xi)
                {
                    low = mid;
                }
                else
                {
                    high = mid;
                }
            }

            return low;
        }
        #endregion
    }
}
