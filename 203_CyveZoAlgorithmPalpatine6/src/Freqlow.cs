/*
 * Turns a frequency-lowering level and its lookup tables into DSP parameters, and corrects
 * calibration and gain curves for the frequency mapping this implies. Frequencies at or below a
 * bandsplit frequency stay where they are. Higher ones are scaled by a down/up resampling factor
 * and shifted by a frequency offset (mappingfunctionM). The transformations chain roughly in this
 * order: level to mode, kneepoint and ratio; ratio to a desired compression-mode string; that
 * string is filtered by a domain to give the compression; then a target shift, and an actual shift
 * from getPhsrotsetup. The correction transformations use that shift to resample curves on a
 * log-like frequency axis (CBS). Validators and encoders then check and pack the corrected curves.
 * Every member is static, and the tables are looked up by exact string keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Transformations;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using MathNet.Numerics.Interpolation;
using AfgcModeler = CyveZo.Algorithm.Dooku1.AfgcModeler;

namespace CyveZo.Algorithm.Palpatine6
{
    // The Pair tables are keyed by strings that are compared with ==, so a key must match
    // character for character. A compression key must be written as "0.7500", not "0.75", and a
    // kneepoint as "2000". FreqLow.ActualBandsplitTable gives, for each kneepoint, the bandsplit
    // frequency that the mapping and shift calculations actually use.
    [Property("FreqLow.ActualBandsplitTable", typeof(Pair<string, short>[]), DefaultValue = "{(1000;1019),(1250;1271),(1500;1523),(1750;1773),(2000;2021),(2250;2269),(2500;2513),(2750;2753),(3000;2994),(3250;3232),(3500;3467),(3750;3699),(4000;3928),(4250;4157),(4500;4382),(4750;4603),(5000;4825),(5250;5044),(5500;5260),(5750;5473),(6000;5687)}", CustomSerializerType = typeof(PairSerializer<string, short>), Description = "Pre-calculated actual fixed point bandsplit frequency table")]
    [Property("FreqLowPhsrotActualFreqShift", typeof(short), DefaultValue = (short)1000, MinValue = (short)10, MaxValue = (short)8000, Description = "Actual applied frequency shift [Hz]")]
    [Property("FreqLowResampleTransferFunction", typeof(double[]), Description = "Transfer function of current resample module [gain]")]
    [Property("DesiredFreqLow.CompressionMode", typeof(string), DefaultValue = "0.7500", Description = "Desired compression mode value")]
    [Property("ActualFreqLow.CompressionMode", typeof(string), Description = "Actual compression mode value")]
    [Property("FreqLowTempoFirstEnable", typeof(bool), DefaultValue = true, Description = "Enabling of tempo alignment first (MIPS optimization), [true/false]")]
    [Property("FreqLowCorrectedHandles", typeof(int), DefaultValue = 3, Description = "Maximum number of frequency handles corrected by Frequency lowering")]
    [Property("FreqLowCorrectedBands", typeof(int), DefaultValue = 7, Description = "Maximum number of frequency bands corrected by Frequency lowering")]
    [Property("FreqLowCorrectedBandsSyscal", typeof(int), DefaultValue = 8, Description = "Maximum number of frequency bands in system calibration corrected by Frequency lowering")]
    [Property("FreqLowSystemCalibration", typeof(double[]), Description = "Frequency lowering corrected system calibration")]
    [Property("FreqLowFeedbackPathReferenceGain", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), Description = "Frequency lowering corrected feedback path reference gain")]
    [Property("FreqLowMaximumSoftGain", typeof(double[]), Description = "Frequency lowering corrected maximum soft gain")]
    [Property("FreqLowMaximumLoudGain", typeof(double[]), Description = "Frequency lowering corrected maximum loud gain")]
    [Property("FreqLowMaximumAGCOKneePoints", typeof(double[]), Description = "Frequency lowering corrected maximum AGCO kneepoints")]
    [Property("FreqLowAdaptiveAGCOReductionLimitRuntime", typeof(float[]), Description = "Frequency lowering corrected Adaptive AGCO reduction in dB")]
    [Property("FreqLowInitialCompressorGain", typeof(double[,]), Description = "Frequency lowering corrected initial compressor gain [dB]")]
    [Property("FreqLowInitialCompressionKneePoints", typeof(double[]), Description = "Frequency lowering corrected initial knee points [dBSPL]")]
    [Property("FreqLowTargetCompressorGain", typeof(double[,]), Description = "Frequency lowering corrected target compressor gain [dB]")]
    [Property("FreqLowTargetCompressionKneePoints", typeof(double[]), Description = "Frequency lowering corrected target knee points [dBSPL]")]
    [Property("FreqLowOutputCompressionKneePoints", typeof(double[]), Description = "Frequency lowering corrected output knee points [dBSPL]")]
    [Property("FreqLowHilbertTransformMinFreq", typeof(short), DefaultValue = (short)900, MinValue = (short)100, MaxValue = (short)1000, FromConfiguration = true, Description = "Minimum allowed frequency for Hilbert transformer [Hz]")]
    [Property("FreqLowResampleCoeffirsym5", typeof(short[]), DefaultValue = "{2553,19557,10658}", MinValue = short.MinValue, MaxValue = short.MaxValue, FromConfiguration = true, Description = "Resample filter coefficients")]
    [Property("FreqLowResampleCoeffir11", typeof(short[]), DefaultValue = "{2617,9648,20981,29715,29132,18113,4126,-4204,-4977,-1823,111,541}", MinValue = short.MinValue, MaxValue = short.MaxValue, FromConfiguration = true, Description = "Resample filter coefficients 11th order FIR")]
    [Property("FreqLowResampleCoeftwopoles", typeof(short[]), DefaultValue = "{29096,-10532}", MinValue = short.MinValue, MaxValue = short.MaxValue, FromConfiguration = true, Description = "Resample filter coefficients 2nd order iir. Reversed and no leading one [a2 a1]")]
    [Property("FreqLow.CompressionUpSampleTable", typeof(Pair<string, short>[]), FromConfiguration = true, DefaultValue = "{(0.7500;4),(0.5000;2)}", CustomSerializerType = typeof(PairSerializer<string, short>), Description = "Table with up-sample values for compression factors")]
    [Property("FreqLow.CompressionDnSampleTable", typeof(Pair<string, short>[]), FromConfiguration = true, DefaultValue = "{(0.7500;3),(0.5000;1)}", CustomSerializerType = typeof(PairSerializer<string, short>), Description = "Table with down-sample values for compression factors")]
    [Property("FreqLow.Levels", typeof(FreqlowLevel[]), FromConfiguration = true, DefaultValue = "{1:5000;1.33, 2:4000;1.33, 3:4000;2, 4:3500;2, 5:3000;2, 6:2500;2, 7:2250;2, 8:2000;2}", CustomSerializerType = typeof(FreqlowLevelSerializer), Description = "Table to define possible FreqLow Levels with format: Frequency Lowering Level:Frequency Compression Kneepoint;Frequency Compression Ratio")]
    [Property("FreqLow.PossibleKneepoints", typeof(string[]), FromConfiguration = true, DefaultValue = "{2000, 2250, 2500, 2750, 3000, 3250, 3500, 3750, 4000, 4250, 4500, 4750, 5000, 5250, 5500, 5750, 6000}", Description = "String to define allowed Frequency Compression Kneepoints")]
    [Property("FreqLow.PossibleCompressionRatios", typeof(string[]), FromConfiguration = true, DefaultValue = "{1.33, 2}", Description = "String to define allowed Frequency Compression Ratios")]
    [Property("FreqLow.CompressionRatio", typeof(string), DefaultValue = "1.33", IsVisibleOn = "SoundProcessing", Description = "Frequency Compression Ratio")]
    public class Freqlow : BlackboardComponent
    {
        #region Property Validators
        // Requires exactly eight levels, numbered 1 to 8 in order. Each level must use a kneepoint
        // and a ratio taken from the allowed lists.
        [PropertyValidator("FreqLow.Levels", "FreqLow.PossibleKneepoints", "FreqLow.PossibleCompressionRatios")]
        public static void ValidateFreqLowLevels(FreqlowLevel[] freqLow_Levels, string[] freqLow_PossibleKneepoints, string[] freqLow_PossibleCompressionRatios)
        {
            // The level sequence is enumerated again by each Count and ElementAt call below; this
            // is harmless for a short array.
            var levels = freqLow_Levels.Select(symbol => symbol.Level);
            if (levels.Count() != 8)
            {
                throw new PropertyValidationException("Freqlow: There should be 8 Frequency Lowering Levels in FreqLow.Levels");
            }
            // Level i must convert to i + 1, so the table has to list "1", "2", …, "8" in
            // ascending order. A table in another order fails even if all eight numbers are
            // present.
            for (int i = 0; i < levels.Count(); i++)
            {
                if (Convert.ToInt32(levels.ElementAt(i)) != i + 1)
                {
                    throw new PropertyValidationException("Freqlow: The Frequency Lowering Levels in FreqLow.Levels should be increasing integers");
                }
            }        
            // Contains is an exact string match, so "1.33" and "1.330" are different values here.
            foreach (FreqlowLevel ll in freqLow_Levels)
            {
                if (!freqLow_PossibleKneepoints.Contains(ll.Kneepoint))
                {
                    throw new PropertyValidationException("Freqlow: FreqLow.Levels is using an illegal value for the Frequency Compression Kneepoint");
                }
                if (!freqLow_PossibleCompressionRatios.Contains(ll.CompressionRatio))
                {
                    throw new PropertyValidationException("Freqlow: FreqLow.Levels is using an illegal value for the Frequency Compression Ratio");
                }
            }
        }

        // The resample transfer-function calculation reads these coefficient arrays at fixed
        // positions, so their lengths are checked here.
        [PropertyValidator("FreqLowResampleCoeffir11")]
        public static void ValidateResampleCoeffir11(short[] freqLowResampleCoeffir11)
        {
            if (freqLowResampleCoeffir11.Length != 12)
            {
                throw new PropertyValidationException("Freqlow: FreqLowResampleCoeffir11 does not have length 12");
            }
        }

        [PropertyValidator("FreqLowResampleCoeftwopoles")]
        public static void ValidateResampleCoeftwopoles(short[] freqLowResampleCoeftwopoles)
        {
            if (freqLowResampleCoeftwopoles.Length != 2)
            {
                throw new PropertyValidationException("Freqlow: FreqLowResampleCoeftwopoles does not have length 2");
            }
        }

        [PropertyValidator("FreqLowResampleCoeffirsym5")]
        public static void ValidateResampleCoeffirsym5(short[] freqLowResampleCoeffirsym5)
        {
            if (freqLowResampleCoeffirsym5.Length != 3)
            {
                throw new PropertyValidationException("Freqlow: FreqLowResampleCoeffirsym5 does not have length 3");
            }
        }

        // Each up-sample entry must be keyed by a factor derived from an allowed ratio, must use 2
        // or 4, and must agree with any matching down-sample entry.
        [PropertyValidator("FreqLow.CompressionUpSampleTable", "FreqLow.CompressionDnSampleTable", "FreqLow.PossibleCompressionRatios")]
        public static void ValidateCompressionUpSampleTable(Pair<string, short>[] freqLow_CompressionUpSampleTable, Pair<string, short>[] freqLow_CompressionDnSampleTable, string[] freqLow_PossibleCompressionRatios)
        {
            // Derives the keys exactly as SetDesiredFreqLowCompressionModeTransformation does. For
            // example, ratio "1.33" gives 100/1.33 = 75.19, which rounds to 75 and becomes
            // "0.7500"; ratio "2" gives "0.5000".
            var validCompressionFactors =
                freqLow_PossibleCompressionRatios.Select(s => Convert.ToDouble(s, CultureInfo.InvariantCulture)).ToArray().
                   Select(d => Math.Round(100 / d) / 100).ToArray().
                   Select(d => d.ToString("F4", CultureInfo.InvariantCulture)).ToArray();

            foreach (var up in freqLow_CompressionUpSampleTable)
            {
                if (!validCompressionFactors.Any(item => string.Compare(item, up.First) == 0))
                {
                    throw new PropertyValidationException("Freqlow: Illegal Compression Factor specified in FreqLow.CompressionUpSampleTable");
                }
                // Only up-sample values 2 and 4 are accepted, because
                // CalculateResampleTransferFunctionTransformation has a filter path for just these
                // two.
                if (!(up.Second.Equals((short)2) || up.Second.Equals((short)4)))
                {
                    throw new PropertyValidationException("Freqlow: Illegal up sample value specified in FreqLow.CompressionUpSampleTable");
                }
                // If no down-sample entry has the same key, the ratio check is skipped. Otherwise
                // down/up must match the factor: for "0.7500", 3/4 = 0.75 passes.
                var matchingDownSamples = freqLow_CompressionDnSampleTable.Where(symbol => symbol.First == up.First).Select(symbol => symbol.Second);
                if (matchingDownSamples.Count() > 0 && !FractionDataComparasionHelper.AlmostEqual(Convert.ToDouble(up.First, CultureInfo.InvariantCulture), (double)matchingDownSamples.First() / (double)up.Second))
                {
                    throw new PropertyValidationException("Freqlow: Up sample value specified in FreqLow.CompressionUpSampleTable together with matching down sample value specified in FreqLow.CompressionDnSampleTable does not result in Compression Factor specified");
                }
            }
        }

        // Mirrors the up-sample validator. Each down-sample value must be 1 or 3, and down/up must
        // give the key's factor, as with (0.5000; 1) and (0.5000; 2).
        [PropertyValidator("FreqLow.CompressionDnSampleTable", "FreqLow.CompressionUpSampleTable", "FreqLow.PossibleCompressionRatios")]
        public static void ValidateCompressionDnSampleTable(Pair<string, short>[] freqLow_CompressionDnSampleTable, Pair<string, short>[] freqLow_CompressionUpSampleTable, string[] freqLow_PossibleCompressionRatios)
        {
            var validCompressionFactors =
                freqLow_PossibleCompressionRatios.Select(s => Convert.ToDouble(s, CultureInfo.InvariantCulture)).ToArray().
                   Select(d => Math.Round(100 / d) / 100).ToArray().
                   Select(d => d.ToString("F4", CultureInfo.InvariantCulture)).ToArray();
            
            foreach (var dn in freqLow_CompressionDnSampleTable)
            {
                if (!validCompressionFactors.Any(item => string.Compare(item, dn.First) == 0))
                {
                    throw new PropertyValidationException("Freqlow: Illegal Compression Factor specified in FreqLow.CompressionDnSampleTable");
                }
                // Only 1 and 3 are accepted, which together with up values 2 and 4 gives the
                // factors 0.5 and 0.75.
                if (!(dn.Second.Equals((short)1) || dn.Second.Equals((short)3)))
                {
                    throw new PropertyValidationException("Freqlow: Illegal down sample value specified in FreqLow.CompressionDnSampleTable");
                }
                var matchingUpSamples = freqLow_CompressionUpSampleTable.Where(symbol => symbol.First == dn.First).Select(symbol => symbol.Second);
                if (matchingUpSamples.Count() > 0 && !FractionDataComparasionHelper.AlmostEqual(Convert.ToDouble(dn.First, CultureInfo.InvariantCulture), (double)dn.Second / (double)matchingUpSamples.First()))
                {
                    throw new PropertyValidationException("Freqlow: Down sample value specified in FreqLow.CompressionDnSampleTable together with matching up sample value specified in FreqLow.CompressionUpSampleTable does not result in Compression Factor specified");
                }
            }
        }

        // Rejects a shift above one sixth of the sample rate. At 24000 Hz the largest allowed
        // shift is 4000 Hz.
        [PropertyValidator("FreqLowPhsrotActualFreqShift", "SampleRate")]
        public static void ValidatePhsrotActualFreqShift(short freqLowPhsrotActualFreqShift, int sampleRate)
        {
            var freqLowPhsrotMaxTargetFreqShift = 0.16666666666666666 * (double)sampleRate;
            if (freqLowPhsrotActualFreqShift > freqLowPhsrotMaxTargetFreqShift)
            {
                throw new PropertyValidationException("Freqlow: Requested frequency shift not allowed for current phase rotation implementation");
            }
        }

        // FreqLowSystemCalibration holds differences from the device calibration, as built in
        // CalibrationCorrectionTransformation. Only its last freqLowCorrectedBandsSyscal entries
        // may therefore be nonzero.
        [PropertyValidator("FreqLowSystemCalibration", "FreqLowCorrectedBandsSyscal")]
        public static void ValidateSystemCalibration(double[] freqLowSystemCalibration, int freqLowCorrectedBandsSyscal)
        {
            int maxbands = freqLowSystemCalibration.Length;
            // With 16 entries and 8 corrected bands, startIndex is 8, so entries 0 to 7 must be
            // about zero. A count at or above the length makes startIndex zero or negative, and
            // then nothing is checked.
            int startIndex = maxbands - freqLowCorrectedBandsSyscal;

            for (int ii = 0; ii < maxbands; ++ii)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(freqLowSystemCalibration[ii], 0d) && ii < startIndex)
                {
                    throw new PropertyValidationException("Freqlow: More than FreqLowCorrectedBandsSyscal are corrected in FreqLowSystemCalibration compared to SystemCalibration");
                }
            }
        }

        // Picks the omni or dual reference gain by input mode, the same way
        // FeedbackPathReferenceGainCorrectionTransformation does. It then requires every band
        // before the last freqLowCorrectedBands to be unchanged.
        [PropertyValidator("FreqLowFeedbackPathReferenceGain", "InputMode", "Afgc.FeedbackPathReferenceGain.Omni", "Afgc.FeedbackPathReferenceGain.Dual", "FreqLowCorrectedBands")]
        public static void ValidateFeedbackPathReferenceGain(Vector freqLowFeedbackPathReferenceGain, string inputMode, Vector afgc_FeedbackPathReferenceGain_Omni, Vector afgc_FeedbackPathReferenceGain_Dual, int freqLowCorrectedBands)
        {
            Vector FeedbackPathReferenceGain = new Vector();

            DfsEnableMode.InputType  dfsEnableModeInputType = DfsEnableMode.CheckInputMode(inputMode);
            if ((dfsEnableModeInputType == DfsEnableMode.InputType.Omni) || (dfsEnableModeInputType == DfsEnableMode.InputType.Unknown))
            {
                FeedbackPathReferenceGain = afgc_FeedbackPathReferenceGain_Omni;
            }
            else if (dfsEnableModeInputType == DfsEnableMode.InputType.Dual)
            {
                FeedbackPathReferenceGain = afgc_FeedbackPathReferenceGain_Dual;
            }
            else
            {
                throw new PropertyValidationException("FreqLow: Unknown DFS type for input mode " + inputMode);
            }

            var reference = freqLowFeedbackPathReferenceGain;
            var results = FeedbackPathReferenceGain;
            int maxbands = reference.Length;
            // The loop indexes results with the length of reference, so the selected
            // reference-gain vector must be at least as long as the corrected one.
            int startIndex = maxbands - freqLowCorrectedBands;

            for (int ii = 0; ii < maxbands; ++ii)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(Convert.ToDouble(reference[ii]), Convert.ToDouble(results[ii])) && ii < startIndex)
                {
                    throw new PropertyValidationException("Freqlow: More than FreqLowCorrectedBands are corrected in FreqLowFeedbackPathReferenceGain compared to FeedbackPathReferenceGain");
                }
            }
        }

        // The soft, loud and AGCO kneepoint validators compare against the active calibration set.
        // Only the last freqLowCorrectedHandles handles may differ from it.
        [PropertyValidator("FreqLowMaximumSoftGain", "Calibrations", "FreqLowCorrectedHandles")]
        public static void ValidateMaximumSoftGain(double[] freqLowMaximumSoftGain, Calibration calibrations, int freqLowCorrectedHandles)
        {
            // Without calibration sets there is nothing to compare against. This matches the
            // all-zero curves that MaximumGainLimitationCorrectionTransformation produces in that
            // case.
            if (calibrations != null && calibrations.Sets != null)
            {
                var reference = (double[])calibrations.ActiveSet["DeviceSetup.MaximumSoftGain"].Value;
                var results = freqLowMaximumSoftGain;
                int maxbands = results.Length;
                // For example, 8 handles with 3 corrected give startIndex 5, so handles 0 to 4
                // must match the reference.
                int startIndex = maxbands - freqLowCorrectedHandles;

                for (int ii = 0; ii < maxbands; ++ii)
                {
                    if (!FractionDataComparasionHelper.AlmostEqual(results[ii], reference[ii]) && ii < startIndex)
                    {
                        throw new PropertyValidationException("Freqlow: More than FreqLowCorrectedHandles are corrected in FreqLowMaximumSoftGain compared to MaximumSoftGain");
                    }
                }
            }
        }

        [PropertyValidator("FreqLowMaximumLoudGain", "Calibrations", "FreqLowCorrectedHandles")]
        public static void ValidateMaximumLoudGain(double[] freqLowMaximumLoudGain, Calibration calibrations, int freqLowCorrectedHandles)
        {
            if (calibrations != null && calibrations.Sets != null)
            {
                var reference = (double[])calibrations.ActiveSet["DeviceSetup.MaximumLoudGain"].Value;
                var results = freqLowMaximumLoudGain;
                int maxbands = results.Length;
                int startIndex = maxbands - freqLowCorrectedHandles;

                for (int ii = 0; ii < maxbands; ++ii)
                {
                    if (!FractionDataComparasionHelper.AlmostEqual(results[ii], reference[ii]) && ii < startIndex)
                    {
                        throw new PropertyValidationException("Freqlow: More than FreqLowCorrectedHandles are corrected in FreqLowMaximumLoudGain compared to MaximumLoudGain");
                    }
                }
            }
        }

        [PropertyValidator("FreqLowMaximumAGCOKneePoints", "Calibrations", "FreqLowCorrectedHandles")]
        public static void ValidateMaximumAGCOKneePoints(double[] freqLowMaximumAGCOKneePoints, Calibration calibrations, int freqLowCorrectedHandles)
        {
            if (calibrations != null && calibrations.Sets != null)
            {
                var reference = (double[])calibrations.ActiveSet["DeviceSetup.MaximumAGCOKneePoints"].Value;
                var results = freqLowMaximumAGCOKneePoints;
                int maxbands = results.Length;
                int startIndex = maxbands - freqLowCorrectedHandles;

                for (int ii = 0; ii < maxbands; ++ii)
                {
                    if (!FractionDataComparasionHelper.AlmostEqual(results[ii], reference[ii]) && ii < startIndex)
                    {
                        throw new PropertyValidationException("Freqlow: More than FreqLowCorrectedHandles are corrected in FreqLowMaximumAGCOKneePoints compared to MaximumAGCOKneePoints");
                    }
                }
            }
        }

        // Rows are bands and columns are handles. In every band, only the last
        // freqLowCorrectedHandles columns may differ from the uncorrected gain table.
        [PropertyValidator("FreqLowInitialCompressorGain", "AgciInitialCompressorGain", "FreqLowCorrectedHandles")]
        public static void ValidateInitialCompressorGain(double[,] freqLowInitialCompressorGain, double[,] agciInitialCompressorGain, int freqLowCorrectedHandles)
        {
            int numBands = freqLowInitialCompressorGain.GetLength(0);
            int numHandles = freqLowInitialCompressorGain.GetLength(1);
            // The column count of the corrected table sets the range; the reference table must
            // have at least as many rows and columns.
            int startIndex = numHandles - freqLowCorrectedHandles;

            for (int ii = 0; ii < numBands; ++ii)
            {
                for (int jj = 0; jj < numHandles; ++jj)
                {
                    if (!FractionDataComparasionHelper.AlmostEqual(freqLowInitialCompressorGain[ii, jj], agciInitialCompressorGain[ii, jj]) && jj < startIndex)
                    {
                        throw new PropertyValidationException("Freqlow: More than FreqLowCorrectedHandles are corrected in FreqLowInitialCompressorGain compared to AgciInitialCompressorGain");
                    }
                }
            }
        }

        // The initial and target kneepoint checks work like the handle checks above: leading
        // handles must equal the uncorrected kneepoints.
        [PropertyValidator("FreqLowInitialCompressionKneePoints", "InitialCompressionKneePoints", "FreqLowCorrectedHandles")]
        public static void ValidateInitialCompressionKneePoints(double[] freqLowInitialCompressionKneePoints, double[] initialCompressionKneePoints, int freqLowCorrectedHandles)
        {
            int maxbands = freqLowInitialCompressionKneePoints.Length;
            int startIndex = maxbands - freqLowCorrectedHandles;

            for (int ii = 0; ii < maxbands; ++ii)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(freqLowInitialCompressionKneePoints[ii], initialCompressionKneePoints[ii]) && ii < startIndex)
                {
                    throw new PropertyValidationException("Freqlow: More than FreqLowCorrectedHandles are corrected in FreqLowInitialCompressionKneePoints compared to InitialCompressionKneePoints");
                }
            }
        }

        [PropertyValidator("FreqLowTargetCompressorGain", "AgciTargetCompressorGain", "FreqLowCorrectedHandles")]
        public static void ValidateTargetCompressorGain(double[,] freqLowTargetCompressorGain, double[,] agciTargetCompressorGain, int freqLowCorrectedHandles)
        {
            int numBands = freqLowTargetCompressorGain.GetLength(0);
            int numHandles = freqLowTargetCompressorGain.GetLength(1);
            int startIndex = numHandles - freqLowCorrectedHandles;

            for (int ii = 0; ii < numBands; ++ii)
            {
                for (int jj = 0; jj < numHandles; ++jj)
                {
                    if (!FractionDataComparasionHelper.AlmostEqual(freqLowTargetCompressorGain[ii, jj], agciTargetCompressorGain[ii, jj]) && jj < startIndex)
                    {
                        throw new PropertyValidationException("Freqlow: More than FreqLowCorrectedHandles are corrected in FreqLowTargetCompressorGain compared to AgciTargetCompressorGain");
                    }
                }
            }
        }

        [PropertyValidator("FreqLowTargetCompressionKneePoints", "TargetCompressionKneePoints", "FreqLowCorrectedHandles")]
        public static void ValidateTargetCompressionKneePoints(double[] freqLowTargetCompressionKneePoints, double[] targetCompressionKneePoints, int freqLowCorrectedHandles)
        {
            int maxbands = freqLowTargetCompressionKneePoints.Length;
            int startIndex = maxbands - freqLowCorrectedHandles;

            for (int ii = 0; ii < maxbands; ++ii)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(freqLowTargetCompressionKneePoints[ii], targetCompressionKneePoints[ii]) && ii < startIndex)
                {
                    throw new PropertyValidationException("Freqlow: More than FreqLowCorrectedHandles are corrected in FreqLowTargetCompressionKneePoints compared to TargetCompressionKneePoints");
                }
            }
        }

        // The output kneepoints are optional.
        [PropertyValidator("FreqLowOutputCompressionKneePoints", "OutputCompressionKneePoints", "FreqLowCorrectedHandles")]
        public static void ValidateOutputCompressionKneePoints(double[] freqLowOutputCompressionKneePoints, double[] outputCompressionKneePoints, int freqLowCorrectedHandles)
        {
            // A null reference skips the check. AgciAgcoCorrectionTransformation leaves the output
            // kneepoints all zero in that case, so there is nothing to compare.
            if (outputCompressionKneePoints != null)
            {
                int maxbands = freqLowOutputCompressionKneePoints.Length;
                int startIndex = maxbands - freqLowCorrectedHandles;

                for (int ii = 0; ii < maxbands; ++ii)
                {
                    if (!FractionDataComparasionHelper.AlmostEqual(freqLowOutputCompressionKneePoints[ii], outputCompressionKneePoints[ii]) && ii < startIndex)
                    {
                        throw new PropertyValidationException("Freqlow: More than FreqLowCorrectedHandles are corrected in FreqLowOutputCompressionKneePoints compared to OutputCompressionKneePoints");
                    }
                }
            }
        }
        #endregion

        #region Property Encoders
        //SETUP:COMMAND:DYN:FL:SYSC
        [PropertyEncoder("FreqLowSystemCalibration", "FreqLow.SyscalCommandId", "FreqLowCorrectedBandsSyscal", "FreqLow.Mode")]
        public static DspCommand FreqLowSystemCalibrationEncoder(double[] freqLowSystemCalibration, short freqLow_SyscalCommandId, int freqLowCorrectedBandsSyscal, string freqLow_Mode)
        {
            // With the mode not "On", the command carries an empty parameter list.
            var parameters = new short[] { };

            if (string.Compare(freqLow_Mode, "On") == 0)
            {
                short len = (short)freqLowCorrectedBandsSyscal;
                parameters = new short[len];
                Array.Clear(parameters, 0, len);
                // Sends only the highest len bands, in dB converted by Db2DspDb. With 16 entries
                // and len 8, entries 8 to 15 fill parameters[0..7]; if the array is shorter than
                // len, the unused tail stays zero.
                freqLowSystemCalibration.Select(s => Conversions.Db2DspDb((float)s)).Skip(freqLowSystemCalibration.Length - len).Take(len).ToArray().CopyTo(parameters, 0);
            }

            return new DspCommand(freqLow_SyscalCommandId, true, parameters);
        }

        //SETUP:COMMAND:DYN:FL:FBREFGAIN FL_FBREFGAIN  (values in dB)(10bit+3bit)
        [PropertyEncoder("FreqLowFeedbackPathReferenceGain", "FreqLow.FbrefgainCommandId", "FreqLowCorrectedBands", "FreqLow.Mode")]
        public static DspCommand FreqLowFeedbackPathReferenceGainEncoder(Vector freqLowFeedbackPathReferenceGain, short freqLow_FbrefgainCommandId, int freqLowCorrectedBands, string freqLow_Mode)
        {
            var parameters = new short[] { };

            if (string.Compare(freqLow_Mode, "On") == 0)
            {
                short len = (short)freqLowCorrectedBands;
                parameters = new short[len];
                Array.Clear(parameters, 0, len);
                // Same slicing as the calibration encoder. The last freqLowCorrectedBands
                // reference gains are converted to DSP dB in ascending band order.
                freqLowFeedbackPathReferenceGain.Select(s => Conversions.Db2DspDb((float)s)).Skip(freqLowFeedbackPathReferenceGain.Length - len).Take(len).ToArray().CopyTo(parameters, 0);
            }

            return new DspCommand(freqLow_FbrefgainCommandId, true, parameters);
        }

        //SETUP:COMMAND:DYN:FL:MAXGAINLIM
        [PropertyEncoder("FreqLowMaximumSoftGain", "FreqLowMaximumLoudGain", "FreqLowMaximumAGCOKneePoints", "GainCurveConfiguration", "GainHandleFrequencies", "BandCenterFrequencies", "FreqLow.MaxGainLimitationCommandId", "FreqLowCorrectedBands", "FreqLow.Mode")]
        public static DspCommand FreqLowMaximumGainLimitationEncoder(double[] freqLowMaximumSoftGain, double[] freqLowMaximumLoudGain, double[] freqLowMaximumAGCOKneePoints, string gainCurveConfiguration, int[] gainHandleFrequencies, int[] bandCenterFrequencies, short freqLow_MaxGainLimitationCommandId, int freqLowCorrectedBands, string freqLow_Mode)
        {
            // The parameter list stays empty unless the mode is "On".
            var parameters = new short[] { };

            if (string.Compare(freqLow_Mode, "On") == 0)
            {
                int maxbands = bandCenterFrequencies.Length;
                // Only the highest freqLowCorrectedBands bands are encoded. With 16 band centres
                // and 7 corrected, startBand is 9.
                int startBand = maxbands - freqLowCorrectedBands;
                // The layout is N soft-gain limits followed by 2N halves of the linear correction
                // factors, so 3N shorts in all.
                int size = 3 * freqLowCorrectedBands;
                int size64 = 2 * freqLowCorrectedBands;

                var gChMMaxSoft = new short[maxbands];
                var gChLinFactorCorrection = new int[maxbands];
                var gChLinFactor = new int[maxbands];

                parameters = new short[size];
                var parameters64 = new short[size64];

                Array.Clear(gChMMaxSoft, 0, maxbands);
                Array.Clear(gChLinFactorCorrection, 0, maxbands);
                Array.Clear(gChLinFactor, 0, maxbands);
                Array.Clear(parameters, 0, size);
                Array.Clear(parameters64, 0, size64);

                // Only the contents of gChMMaxSoft and gChLinFactorCorrection after this call are
                // used below. Both are indexed per band over all maxbands bands.
                WarpUtility.CalculateMaximumGainLimitationData(gainCurveConfiguration, gainHandleFrequencies, bandCenterFrequencies, freqLowMaximumSoftGain, freqLowMaximumLoudGain, freqLowMaximumAGCOKneePoints, gChMMaxSoft, gChLinFactorCorrection, gChLinFactor);

                gChMMaxSoft.Skip(startBand).Take(freqLowCorrectedBands).ToArray().CopyTo(parameters, 0);

                for (int i = 0; i < freqLowCorrectedBands; i++)
                {
                    // Splits each 32-bit correction into its high and low 16 bits, high half
                    // first. 0x00012345 becomes 0x0001 followed by 0x2345.
                    parameters64[2 * i] = (short)(((gChLinFactorCorrection[startBand + i]) & (UInt32) 0xffff0000) >> 16);
                    parameters64[2 * i + 1] = (short)(gChLinFactorCorrection[startBand + i] & 0x0000ffff);
                }

                // Appends the 2N halves after the N soft-gain values.
                parameters64.CopyTo(parameters, freqLowCorrectedBands);
            }

            return new DspCommand(freqLow_MaxGainLimitationCommandId, true, parameters);
        }
        #endregion

        #region Algorithm Special Transformations
        // Refits the per-band system calibration so that its warped-filter response matches a
        // target. The target is built from the current response, the remapped correction curve and
        // the resampler gain. Returns each band's difference from the device calibration. Without
        // calibrations it returns zeros, and with the mode off the refit is skipped, which also
        // yields zeros.
        public static void CalibrationCorrectionTransformation(string deviceCalibrationSetup, int[] bandCenterFrequencies, int sampleRate, short freqLowPhsrotActualFreqShift, string freqLow_Kneepoint, Pair<string, short>[] freqLow_ActualBandsplitTable, string freqLow_Compression, Pair<string, short>[] freqLow_CompressionUpSampleTable, Pair<string, short>[] freqLow_CompressionDnSampleTable, Calibration calibrations, string freqLow_Mode, double[] freqLowResampleTransferFunction, Curve corfigCurveCollection, int[] inputCalibration, WarpFactor[] warpFactor, string audioBandwidth, out double[] freqLowSystemCalibration)
        {
            int numOfBands = bandCenterFrequencies.Length;

            // No calibration set means no correction, so every band gets a difference of 0.
            if (calibrations == null || calibrations.Sets == null)
            {
                freqLowSystemCalibration = new double[numOfBands];
                for (int ii = 0; ii < numOfBands; ++ii)
                {
                    freqLowSystemCalibration[ii] = 0;
                }
                return;
            }

            // fo starts as the device SystemCalibration, converted from int to double. It is
            // replaced by the fit only when the mode is "On".
            int maxbands = ((int[])calibrations.ActiveSet["DeviceSetup.SystemCalibration"].Value).Length;
            var fo = new double[maxbands];
            for (int ii = 0; ii < maxbands; ++ii)
            {
                fo[ii] = ((int[])calibrations.ActiveSet["DeviceSetup.SystemCalibration"].Value)[ii];
            }

            if (string.Compare(freqLow_Mode, "On") == 0)
            {
                var fr = Vector.Zeros(fo.Length);
                for (int ii = 0; ii < fo.Length; ++ii)
                {
                    fr[ii] = (double)fo[ii];
                }

                // Single requires exactly one warp-factor entry for the current audio bandwidth;
                // zero or several entries make it throw.
                var factor = warpFactor.Single(s => s.Bandwidth.Equals(audioBandwidth)).Factor;
                // There are 256 evenly spaced bins from 0 Hz to half the sample rate. p is the
                // same grid in radians per sample, from 0 to π.
                var fbins = Matlab.linspace(0, sampleRate / 2d, 256);
                var synmtx = synthesismatrix(numOfBands);
                var wf = Vector.Create(bandCenterFrequencies.Select(s => (double)s).ToArray());
                var p = fbins * (2 * Math.PI / sampleRate);
                // Maps each bin angle p through the warp factor to a warped angle fv. At p = 0 the
                // result is 0.
                var fv = Matlab.atan2((1 - Math.Pow(factor, 2d)) * Matlab.sin(p), (1 + Math.Pow(factor, 2d)) * Matlab.cos(p) + 2 * factor);
                // Pins the top of the warped axis to π, so that spline, which calls binarySearch,
                // accepts every query point up to π.
                fv[fv.Length - 1] = 3.141592653589793;
                // Swaps the roles of x and y: for each angle p, spline returns the unwarped angle
                // that the warp maps onto p. wrpGain evaluates responses at these angles.
                var fr_invwarped = spline(fv, p, p);
                var upfac = freqLow_CompressionUpSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
                var downfac = freqLow_CompressionDnSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
                var actualbandsplit = freqLow_ActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second);
                // The compression factor is down/up. For the "0.7500" entries, 3/4 = 0.75.
                double freqCompressionFactor = (double)downfac.First() / (double)upfac.First();

                // Gives the dB response of the current calibration on the 256 bins. It is both the
                // starting point of the target and the fit's first estimate.
                var wPhsrot = wrpGain(synmtx, fr, fr_invwarped);
                // Drops the first and last input-calibration entries. The rest are centred so that
                // an entry 2 above the mean becomes -2.
                var wwp = Vector.Create(inputCalibration.Where((data, index) => index > 0 & index < inputCalibration.Length - 1).Select(s => (double)s).ToArray());
                wwp = Matlab.mean(wwp) - wwp;
                // Spreads the centred input-calibration values onto the bins by linear
                // interpolation on the CBS axis, using band centres at the same inner positions.
                var wp = handles2bands(Vector.Create(wf.Where((data, index) => index > 0 & index < inputCalibration.Length - 1).ToArray()), wwp, CBS(fbins), "linear");

                var corfigFrequencies = Vector.Create(corfigCurveCollection.Frequencies.ToArray());
                var corfigDecibels = Vector.Create(corfigCurveCollection.Decibels.ToArray());
                // Zeroes the correction curve above 0.45 of the sample rate, from the end
                // backwards. This assumes ascending frequencies. At 20000 Hz, points above 9000 Hz
                // are set to 0 dB.
                int aboveLimit = corfigFrequencies.Count(f => f > 0.45 * sampleRate);
                for (int ii = corfigFrequencies.Length - 1; ii > corfigFrequencies.Length - 1 - aboveLimit; --ii)
                {
                    corfigDecibels[ii] = 0;
                }

                // The correction curve is brought onto the bins, and the current response and the
                // input-calibration term are taken away.
                var corfigCurveb = handles2bands(CBS(corfigFrequencies), corfigDecibels, CBS(fbins), "linear") - wPhsrot - wp;
                // Reads the curve at each bin's mapped frequency. With bandsplit 2021, factor 0.75
                // and shift 500, the 4000 Hz bin takes the value at 3500 Hz; bins at or below 2021
                // Hz read themselves.
                var corfigMapped = handles2bands(CBS(fbins), corfigCurveb, CBS(mappingfunctionM(fbins, freqLowPhsrotActualFreqShift, freqCompressionFactor, actualbandsplit.First())), "linear");
                // ysd is what the frequency mapping changes in the curve. It is zero wherever the
                // mapping leaves the frequency alone.
                var ysd = corfigCurveb - corfigMapped;

                // Squares the resampler's magnitude response in place, giving power. Both the dB
                // value and the band weights below use this squared form.
                var intEntryGain = Vector.Create(freqLowResampleTransferFunction);
                intEntryGain.ArrayMultiplyInplace(intEntryGain);
                var intEntryGaindB = 10 * Matlab.log10(intEntryGain);
                var upDn = Vector.Zeros(intEntryGaindB.Length);

                // Compensates the resampler gain by its negative dB, limited to ±3 dB. +5 dB gives
                // -3; -1.2 dB gives +1.2.
                for (int jj = 0; jj < intEntryGaindB.Length; ++jj)
                {
                    if (intEntryGaindB[jj] > 3)
                    {
                        upDn[jj] = -3;
                    }
                    else if (intEntryGaindB[jj] < -3)
                    {
                        upDn[jj] = 3;
                    }
                    else
                    {
                        upDn[jj] = -intEntryGaindB[jj];
                    }
                }

                // The fit target is the current response, plus the resampler compensation, plus
                // the change caused by the mapping.
                var ysw = wPhsrot + upDn + ysd;
                // Index of the last band centre below the bandsplit, where the fit starts. It is
                // -1 if no centre lies below it.
                int firstBin = (wf.Where(data => data < actualbandsplit.First()).ToArray()).Length - 1;

                // A raised-cosine window over n = 1 to 32, equal to 0.5(1 - cos(2πn/32)). Its last
                // value is 0.
                var window = 0.5 * (1 - Matlab.cos(2 * Math.PI * (Matlab.linspace(1, 32, 32) / 32)));
                var warpMatrix = AfgcModeler.WarpConversionMatrixCalculate(p, window, factor, numOfBands);
                var bandBinWeight = Matrix.Zeros(warpMatrix.RowCount, warpMatrix.ColumnCount);

                // Builds one weight row per band. Each row is the squared warp row times the
                // resampler power, keeping only bins between the neighbouring band centres and
                // summing to 1.
                for (int k = 0; k < numOfBands; ++k)
                {
                    var weight = Matlab.pow(warpMatrix.GetRowVector(k), 2);
                    weight.ArrayMultiplyInplace(intEntryGain);
                    // Bins below the previous band centre get no weight. Because fbins is
                    // ascending, these are the first lowerCount bins.
                    if (k > 0)
                    {
                        int lowerCount = fbins.Count(f => f < wf[k - 1]);
                        for (int jj = 0; jj < lowerCount; ++jj)
                        {
                            weight[jj] = 0;
                        }
                    }
                    // Bins above the next band centre are cleared from the top down. The highest
                    // band keeps everything above its lower neighbour.
                    if (k < numOfBands - 1)
                    {
                        int upperStart = fbins.Length - fbins.Count(f => f > wf[k + 1]);
                        for (int jj = fbins.Length - 1; jj >= upperStart; --jj)
                        {
                            weight[jj] = 0;
                        }
                    }
                    // Normalises so that each band's update in wrpFit is a weighted average of the
                    // bin errors.
                    weight = 1d / Matlab.sum(weight) * weight;
                    bandBinWeight.SetRowVector(weight, k);
                }

                // The final slope limit is at least 6 dB and at least the steepest step already in
                // the device calibration. Steps of 4 and 8 give 8.
                var slopeLimit = 6d;
                for (int ii = 1; ii < fo.Length; ++ii)
                {
                    var change = Math.Abs(fo[ii] - fo[ii - 1]);
                    if (change > slopeLimit)
                    {
                        slopeLimit = change;
                    }
                }

                // Fits bands firstBin through the last band, stopping when the error shrinks by
                // less than 0.1 percent or after 100 iterations. A slope limit of 6 applies inside
                // the iterations.
                var fo_fit = wrpFit(ysw, synmtx, fr_invwarped, bandBinWeight, (Vector)fo, 0.999, 100, firstBin, numOfBands - 1, 6);
                fo = (double[])validate_slope(fo_fit, slopeLimit);
            }

            // The output is the fitted calibration minus the device calibration, which
            // ValidateSystemCalibration expects to be zero outside the corrected bands.
            freqLowSystemCalibration = new double[fo.Length];
            for (int ii = 0; ii < fo.Length; ++ii)
            {
                freqLowSystemCalibration[ii] = fo[ii] - ((int[])calibrations.ActiveSet["DeviceSetup.SystemCalibration"].Value)[ii];
            }
        }

        // Moves the omni or dual feedback reference gain along the frequency mapping, one value
        // per band centre. With the mode off, the selected input vector itself is returned.
        public static void FeedbackPathReferenceGainCorrectionTransformation(Vector afgc_FeedbackPathReferenceGain_Omni, Vector afgc_FeedbackPathReferenceGain_Dual, string inputMode, string freqLow_Mode, short freqLowPhsrotActualFreqShift, string freqLow_Kneepoint, Pair<string, short>[] freqLow_ActualBandsplitTable, string freqLow_Compression, Pair<string, short>[] freqLow_CompressionUpSampleTable, Pair<string, short>[] freqLow_CompressionDnSampleTable, int[] bandCenterFrequencies, out Vector freqLowFeedbackPathReferenceGain)
        {            
            Vector inputFeedbackPathReferenceGain = new Vector();
            DfsEnableMode.InputType dfsEnableModeInputType = DfsEnableMode.CheckInputMode(inputMode);

            // An input mode of neither microphone group (Unknown) is treated like omni.
            if ((dfsEnableModeInputType == DfsEnableMode.InputType.Omni) || (dfsEnableModeInputType == DfsEnableMode.InputType.Unknown))
            {
                inputFeedbackPathReferenceGain = afgc_FeedbackPathReferenceGain_Omni;
            }
            else if (dfsEnableModeInputType == DfsEnableMode.InputType.Dual)
            {
                inputFeedbackPathReferenceGain = afgc_FeedbackPathReferenceGain_Dual;
            }
            else
            {
                throw new Exception("FreqLow: Unknown DFS type for input mode " + inputMode);
            }

            var fgAFGCOmni = inputFeedbackPathReferenceGain;
            var fgfreqLow = fgAFGCOmni;
            // Only this branch creates a new vector; otherwise fgfreqLow still refers to the
            // chosen input.
            if (string.Compare(freqLow_Mode, "On") == 0)
            {
                var upsample = freqLow_CompressionUpSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
                var downsample = freqLow_CompressionDnSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
                double freqCompressionFactor = (double)downsample.First() / (double)upsample.First();
                var actualbandsplit = freqLow_ActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second);
                var wf = Vector.Create(bandCenterFrequencies.Select(s => (double)s).ToArray());
                // The mapping is applied to the band centres. Bands at or below the bandsplit map
                // to themselves, so their gains stay the same.
                var bwmap = mappingfunctionM(wf, freqLowPhsrotActualFreqShift, freqCompressionFactor, actualbandsplit.First());
                var bwmapi = wf;
                // A Hermite spline on the CBS axis evaluates the original gain curve at each
                // band's mapped frequency.
                fgfreqLow = MatlabCubicSplineInterp(CBS(bwmapi), fgAFGCOmni, CBS(bwmap));
            }

            freqLowFeedbackPathReferenceGain = fgfreqLow;
        }

        // Remaps the maximum soft gain, loud gain and AGCO kneepoints per gain handle along the
        // frequency mapping. The three output arrays have one entry per handle frequency.
        public static void MaximumGainLimitationCorrectionTransformation(string deviceCalibrationSetup, Calibration calibrations, string freqLow_Mode, short freqLowPhsrotActualFreqShift, string freqLow_Kneepoint, Pair<string, short>[] freqLow_ActualBandsplitTable, string freqLow_Compression, Pair<string, short>[] freqLow_CompressionUpSampleTable, Pair<string, short>[] freqLow_CompressionDnSampleTable, int[] gainHandleFrequencies, out double[] freqLowMaximumSoftGain, out double[] freqLowMaximumLoudGain, out double[] freqLowMaximumAGCOKneePoints)
        {

            freqLowMaximumSoftGain = new double[gainHandleFrequencies.Length];
            freqLowMaximumLoudGain = new double[gainHandleFrequencies.Length];
            freqLowMaximumAGCOKneePoints = new double[gainHandleFrequencies.Length];

            Vector MaximumSoftGain;
            Vector MaximumLoudGain;
            Vector MaximumAGCOKneePoints;

            // Without calibrations the curves are all zero, so the outputs are zero whether the
            // mode is on or off.
            if (calibrations == null || calibrations.Sets == null)
            {
                MaximumSoftGain = Vector.Create(freqLowMaximumSoftGain);
                MaximumLoudGain = Vector.Create(freqLowMaximumLoudGain);
                MaximumAGCOKneePoints = Vector.Create(freqLowMaximumAGCOKneePoints);
            }
            else
            {
                MaximumSoftGain = Vector.Create((double[])calibrations.ActiveSet["DeviceSetup.MaximumSoftGain"].Value);
                MaximumLoudGain = Vector.Create((double[])calibrations.ActiveSet["DeviceSetup.MaximumLoudGain"].Value);
                MaximumAGCOKneePoints = Vector.Create((double[])calibrations.ActiveSet["DeviceSetup.MaximumAGCOKneePoints"].Value);
            }

            // All three curves share the same mapped axis bwmapi. Each is resampled independently
            // with a Hermite spline.
            if (string.Compare(freqLow_Mode, "On") == 0)
            {
                var upsample = freqLow_CompressionUpSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
                var downsample = freqLow_CompressionDnSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
                var freqCompressionFactor = (double)downsample.First() / (double)upsample.First();
                var actualbandsplitTable = freqLow_ActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second);
                var wf = Vector.Create(gainHandleFrequencies.Select(s => (double)s).ToArray());
                var bwmap = mappingfunctionM(wf, freqLowPhsrotActualFreqShift, freqCompressionFactor, actualbandsplitTable.First());
                var bs = CBS(wf);
                var bwmapi = CBS(bwmap);

                var newSoft = MatlabCubicSplineInterp(bs, MaximumSoftGain, bwmapi);
                var newLoud = MatlabCubicSplineInterp(bs, MaximumLoudGain, bwmapi);
                var newAGCOKneePoints = MatlabCubicSplineInterp(bs, MaximumAGCOKneePoints, bwmapi);

                MaximumSoftGain = newSoft;
                MaximumLoudGain = newLoud;
                MaximumAGCOKneePoints = newAGCOKneePoints;
            }

            freqLowMaximumSoftGain = MaximumSoftGain.CopyToArray();
            freqLowMaximumLoudGain = MaximumLoudGain.CopyToArray();
            freqLowMaximumAGCOKneePoints = MaximumAGCOKneePoints.CopyToArray();
        }

        // Remaps the adaptive AGCO reduction limit per gain handle, the same way the maximum-gain
        // curves are remapped. The mapping is computed in double and the result is converted back
        // to float.
        public static void AAGCOReductionLimitCorrectionTransformation(float[] adaptiveAGCOReductionLimitRuntime, string freqLow_Mode, short freqLowPhsrotActualFreqShift, string freqLow_Kneepoint, Pair<string, short>[] freqLow_ActualBandsplitTable, string freqLow_Compression, Pair<string, short>[] freqLow_CompressionUpSampleTable, Pair<string, short>[] freqLow_CompressionDnSampleTable, int[] gainHandleFrequencies, out float[] freqLowAdaptiveAGCOReductionLimitRuntime)
        {
            freqLowAdaptiveAGCOReductionLimitRuntime = new float[gainHandleFrequencies.Length];
            var freqLowAdaptiveAGCOReductionLimit = Vector.Create(adaptiveAGCOReductionLimitRuntime.Select(s => (double)s).ToArray());

            if (string.Compare(freqLow_Mode, "On") == 0)
            {
                var upsample = freqLow_CompressionUpSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
                var downsample = freqLow_CompressionDnSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
                var freqCompressionFactor = (double)downsample.First() / (double)upsample.First();
                var actualbandsplitTable = freqLow_ActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second);
                var wf = Vector.Create(gainHandleFrequencies.Select(s => (double)s).ToArray());
                var bwmap = mappingfunctionM(wf, freqLowPhsrotActualFreqShift, freqCompressionFactor, actualbandsplitTable.First());
                var bs = CBS(wf);
                var bwmapi = CBS(bwmap);

                var newAAGCO = MatlabCubicSplineInterp(bs, freqLowAdaptiveAGCOReductionLimit, bwmapi);

                freqLowAdaptiveAGCOReductionLimit = newAAGCO;
            }

            // This replaces the zero array allocated at entry. Its length is that of the input
            // limits, not the handle count.
            freqLowAdaptiveAGCOReductionLimitRuntime = freqLowAdaptiveAGCOReductionLimit.CopyToArray().Select(s => (float)s).ToArray();
        }

        // Remaps the initial and target compressor gain tables row by row, and the three kneepoint
        // vectors, along the frequency mapping over gain handles. If any input is missing or has
        // an unexpected size, the outputs are plain copies.
        public static void AgciAgcoCorrectionTransformation(double[,] agciTargetCompressorGain, double[] targetCompressionKneePoints, double[] outputCompressionKneePoints, short freqLowPhsrotActualFreqShift, string freqLow_Kneepoint, Pair<string, short>[] freqLow_ActualBandsplitTable, string freqLow_Compression, Pair<string, short>[] freqLow_CompressionUpSampleTable, Pair<string, short>[] freqLow_CompressionDnSampleTable, int[] gainHandleFrequencies, string freqLow_Mode, double[,] agciInitialCompressorGain, double[] initialCompressionKneePoints, out double[,] freqLowTargetCompressorGain, out double[] freqLowOutputCompressionKneePoints, out double[] freqLowTargetCompressionKneePoints, out double[,] freqLowInitialCompressorGain, out double[] freqLowInitialCompressionKneePoints)
        {
            int numBands = agciTargetCompressorGain.GetLength(0);
            int numHandles = agciTargetCompressorGain.GetLength(1);

            freqLowInitialCompressorGain = new double[numBands, numHandles];
            freqLowInitialCompressionKneePoints = new double[numHandles];

            freqLowTargetCompressorGain = new double[numBands, numHandles];
            freqLowTargetCompressionKneePoints = new double[numHandles];
            freqLowOutputCompressionKneePoints = new double[numHandles];

            // Copies come first, so the early return below still leaves usable outputs. The output
            // kneepoints stay zero when none are given.
            for (int ii = 0; ii < numBands; ++ii)
            {
                for (int jj = 0; jj < numHandles; ++jj)
                {
                    freqLowInitialCompressorGain[ii, jj] = agciInitialCompressorGain[ii, jj];
                    freqLowTargetCompressorGain[ii, jj] = agciTargetCompressorGain[ii, jj];
                }
            }
            initialCompressionKneePoints.CopyTo(freqLowInitialCompressionKneePoints, 0);
            targetCompressionKneePoints.CopyTo(freqLowTargetCompressionKneePoints, 0);
            if (outputCompressionKneePoints != null)
            {
                outputCompressionKneePoints.CopyTo(freqLowOutputCompressionKneePoints, 0);
            }

            // Any null output kneepoints or any size mismatch returns the copies unchanged, even
            // when the mode is "On".
            if ((outputCompressionKneePoints == null) || ((agciInitialCompressorGain.Length != numBands * numHandles) || (agciTargetCompressorGain.Length != numBands * numHandles) || (initialCompressionKneePoints.Length != numHandles) || (targetCompressionKneePoints.Length != numHandles) || (outputCompressionKneePoints.Length != numHandles)))
            {
                return;
            }

            var response = Matrix.Create(agciInitialCompressorGain);
            var kneepoint = Vector.Create(initialCompressionKneePoints);
            var response2 = Matrix.Create(agciTargetCompressorGain);
            var kneepoint2 = Vector.Create(targetCompressionKneePoints);
            var kneepoint3 = Vector.Create(outputCompressionKneePoints);

            if (string.Compare(freqLow_Mode, "On") == 0)
            {
                var upsample = freqLow_CompressionUpSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
                var downsample = freqLow_CompressionDnSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
                var freqCompressionFactor = (double)downsample.First() / (double)upsample.First();
                var actualbandsplitTable = freqLow_ActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second);

                var wf = Vector.Create(gainHandleFrequencies.Select(s => (double)s).ToArray());
                var bwmap = mappingfunctionM(wf, freqLowPhsrotActualFreqShift, freqCompressionFactor, actualbandsplitTable.First());

                var bs = CBS(wf);
                var bwmapi = CBS(bwmap);

                for (int ii = 0; ii < numBands; ++ii)
                {
                    // Each row is one band's gain across the handles, and it is resampled onto the
                    // mapped handle frequencies.
                    response.SetRowVector(MatlabCubicSplineInterp(bs, response.GetRowVector(ii), bwmapi), ii);
                    response2.SetRowVector(MatlabCubicSplineInterp(bs, response2.GetRowVector(ii), bwmapi), ii);
                }

                kneepoint = MatlabCubicSplineInterp(bs, kneepoint, bwmapi);
                kneepoint2 = MatlabCubicSplineInterp(bs, kneepoint2, bwmapi);
                kneepoint3 = MatlabCubicSplineInterp(bs, kneepoint3, bwmapi);
            }

            freqLowInitialCompressorGain = response.CopyToArray();
            freqLowInitialCompressionKneePoints = kneepoint.CopyToArray();

            freqLowTargetCompressorGain = response2.CopyToArray();
            freqLowTargetCompressionKneePoints = kneepoint2.CopyToArray();
            freqLowOutputCompressionKneePoints = kneepoint3.CopyToArray();
        }

        // Any level other than exactly "Off" turns the mode on, including an unknown level string.
        public static void SetFreqLowModeTransformation(string freqLow_Level, out string freqLow_Mode)
        {
            if (string.Compare(freqLow_Level, "Off") == 0)
            {
                freqLow_Mode = "Off";
                return;
            }
            freqLow_Mode = "On";
        }

        // Looks up the kneepoint for the level. With the default table, level "3" gives "4000".
        public static void SetFreqLowKneepointTransformation(string freqLow_Level, FreqlowLevel[] freqLow_Levels, out string freqLow_Kneepoint)
        {
            // For "Off", the first level stands in, so a kneepoint stays defined. With the default
            // table this gives "5000". First throws if no level matches.
            if (string.Compare(freqLow_Level, "Off") == 0)
            {
                var levels = freqLow_Levels.Select(level => level.Level);
                freqLow_Level = levels.First().ToString();
            }
            var kneepoints = freqLow_Levels.Where(level => level.Level == freqLow_Level).Select(level => level.Kneepoint);
            freqLow_Kneepoint = kneepoints.First().ToString();
        }

        // Same lookup as the kneepoint, returning the ratio. Level "3" gives "2", and "Off" falls
        // back to the first level's "1.33".
        public static void SetFreqLowCompressionRatioTransformation(string freqLow_Level, FreqlowLevel[] freqLow_Levels, out string freqLow_CompressionRatio)
        {
            if (string.Compare(freqLow_Level, "Off") == 0)
            {
                var levels = freqLow_Levels.Select(level => level.Level);
                freqLow_Level = levels.First().ToString();
            }
            var compressionratios = freqLow_Levels.Where(level => level.Level == freqLow_Level).Select(level => level.CompressionRatio);
            freqLow_CompressionRatio = compressionratios.First().ToString();
        }

        // Turns a ratio string into a compression-mode key of the tables. "2" gives 100/2 = 50,
        // which becomes 0.5 and then "0.5000".
        public static void SetDesiredFreqLowCompressionModeTransformation(string freqLow_CompressionRatio, out string desiredFreqLow_CompressionMode)
        {
            var compressionFactor = Convert.ToDouble(freqLow_CompressionRatio, CultureInfo.InvariantCulture);
            //Round the compression factor to 2 digits (as in the dropdown), and convert it to a 4 digit string
            compressionFactor = Math.Round(100 / compressionFactor) / 100;
            desiredFreqLow_CompressionMode = compressionFactor.ToString("F4", CultureInfo.InvariantCulture);
        }

        // Keeps the desired mode if the kneepoint allows it; otherwise it takes the last allowed
        // mode. If the domain is empty, Last throws.
        public static void SetActualFreqLowCompressionModeTransformation(string desiredFreqLow_CompressionMode, string freqLow_Kneepoint, short freqLowHilbertTransformMinFreq, Pair<string, short>[] freqLow_CompressionUpSampleTable, out string actualFreqLow_CompressionMode)
        {
            var domain = SetFreqLowCompressionModeDomain(freqLow_Kneepoint, freqLowHilbertTransformMinFreq, freqLow_CompressionUpSampleTable);

            actualFreqLow_CompressionMode = domain.Contains(desiredFreqLow_CompressionMode)
                ? desiredFreqLow_CompressionMode : domain.Last();
        }

        // Copies the actual mode, which every later table lookup uses as the compression key.
        public static void SetFreqLowCompressionTransformation(string actualFreqLow_CompressionMode, out string freqLow_Compression)
        {
            freqLow_Compression = actualFreqLow_CompressionMode;
        }

        // Builds the magnitude response of the resampling chain as 256 values over 0 to πn, scaled
        // by n. The chain feeds an impulse through the 11th-order FIR and two-pole IIR at double
        // rate. For up-sampling by 4 it adds the symmetric FIR at double rate again, then
        // down-samples.
        public static void CalculateResampleTransferFunctionTransformation(Pair<string, short>[] freqLow_CompressionUpSampleTable, Pair<string, short>[] freqLow_CompressionDnSampleTable, string freqLow_Compression, short[] freqLowResampleCoeffir11, short[] freqLowResampleCoeftwopoles, short[] freqLowResampleCoeffirsym5, out double[] freqLowResampleTransferFunction)
        {
            /*************************************
            % calculate the response of the resampling section of frequency lowering
            % (HW#2330)
            **************************************/
        
            freqLowResampleTransferFunction = new double[256];
        
            var upfac = freqLow_CompressionUpSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
            var downfac = freqLow_CompressionDnSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
            // n is the compression factor down/up, so 0.75 or 0.5 with the default tables.
            var n = (double)downfac.First() / (double)upfac.First();
        
            // The response grid is limited to πn, so for 0.75 it covers 0 to 0.75π.
            var wa = Matlab.linspace(0, Math.PI * n, 256);
        
            // denominator: leading one followed by the reversed two-pole coefficients
            var two_poles_den = Vector.Create(freqLowResampleCoeftwopoles.Select(s => (double)s).ToArray()) / 32768;
            var den = Vector.Ones(1);
            // The denominator becomes [1, a1, a2] after division by 32768. Each coefficient was
            // stored as a short and is scaled into [-1, 1).
            den = Vector.Create(den.Concat(two_poles_den.Reverse()).ToArray());
        
            var fir_num = Vector.Create(freqLowResampleCoeffir11.Select(s => (double)s).ToArray()) / 32768;
        
            // unit impulse: all zeros except for the first sample
            var fir_den = Vector.Zeros(256);
            fir_den[0] = 1;
            // Doubling the rate turns the 256-sample impulse into 512 samples, with the impulse
            // still at index 0.
            var y1a = upsampleby2(fir_den);
            var y1b = Matlab.filter(fir_num, den, y1a);
        
            // generate the response of the symmetrical fir taps
            var lpfilt_symsfir_5_new = Vector.Create(freqLowResampleCoeffirsym5.Select(s => (double)s).ToArray()) / 32768;
            // Builds six symmetric taps from three stored values in the order c0, c2, c1, c1, c2,
            // c0. ValidateResampleCoeffirsym5 guarantees exactly three.
            var num2 = Vector.Zeros(lpfilt_symsfir_5_new.Length * 2);
            num2[0] = num2[5] = lpfilt_symsfir_5_new[0];
            num2[1] = num2[4] = lpfilt_symsfir_5_new[2];
            num2[2] = num2[3] = lpfilt_symsfir_5_new[1];
            var siga = Matlab.filter(num2, 1, upsampleby2(y1b));
        
            Vector yf;
            // Up-sampling by 2 uses only the first stage. Up-sampling by 4 uses the second 2x
            // stage and its 1024 samples. Any other value throws.
            switch(upfac.First())
            {
                case (short)2:
                yf = downsample(y1b, (int)downfac.First());
                break;
                case (short)4:
                yf = downsample(siga, (int)downfac.First());
                break;
                default:
                throw new Exception("Upsample value not supported");
            }
            
            // response of frequency lowering (abs of freqz)
            freqLowResampleTransferFunction = (Matlab.abs(Matlab.freqz(yf, 1, wa)) * n).ToArray();
        }

        // Computes the shift that makes the compressed band start at the bandsplit frequency, so
        // the mapping is continuous there. Kneepoint "2000" gives bandsplit 2021; with factor
        // 0.75, 2021 - 1515.75 = 505.25, which becomes "505".
        public static void CalculateFreqLowPhsrotTargetFreqShiftTransformation(string freqLow_Kneepoint, string freqLow_Compression, Pair<string, short>[] freqLow_ActualBandsplitTable, Pair<string, short>[] freqLow_CompressionUpSampleTable, Pair<string, short>[] freqLow_CompressionDnSampleTable, out string freqLow_PhsrotTargetFreqShift)
        {
            var upsample = freqLow_CompressionUpSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
            var downsample = freqLow_CompressionDnSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
            var actualbandsplit = freqLow_ActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second);

            double freqCompressionFactor = (double)downsample.First() / (double)upsample.First();

            // The cast to short drops the fractional part rather than rounding.
            freqLow_PhsrotTargetFreqShift = Convert.ToString((short)((short)actualbandsplit.First() - (freqCompressionFactor * (short)actualbandsplit.First())), CultureInfo.InvariantCulture);
        }

        // Rounds the target shift to the nearest shift that the fixed-point phase rotation can
        // produce, with a 5 percent tolerance. The sample rate must fit in a short.
        public static void CalculateFreqLowPhsrotActualFreqShiftTransformation(int sampleRate, short blockSize, string freqLow_PhsrotTargetFreqShift, out short freqLowPhsrotActualFreqShift)
        {
            var targetFreqShift = Convert.ToInt16(freqLow_PhsrotTargetFreqShift, CultureInfo.InvariantCulture);
            var phsrotsetup = getPhsrotsetup((short)sampleRate, blockSize, targetFreqShift, 0.05);
            freqLowPhsrotActualFreqShift = phsrotsetup.ActualFreqShift;
        }

        // The tempo search window is the input rate divided by the bandsplit frequency, rounded up
        // to an even number and clamped to 10–34. At 16000 Hz with tempo-first, 16000/2021 gives
        // 8, which is clamped to 10.
        public static void CalculateFreqLowTempoSearchWindowLengthTransformation(int sampleRate, bool freqLowTempoFirstEnable, string freqLow_Kneepoint, string freqLow_Compression, Pair<string, short>[] freqLow_ActualBandsplitTable, Pair<string, short>[] freqLow_CompressionUpSampleTable, Pair<string, short>[] freqLow_CompressionDnSampleTable, out string freqLow_TempoSearchWindowLength)
        {
            var upsample = freqLow_CompressionUpSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
            var downsample = freqLow_CompressionDnSampleTable.Where(symbol => symbol.First == freqLow_Compression).Select(symbol => symbol.Second);
            var actualbandsplit = freqLow_ActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second);

            // Without tempo-first, the rate is scaled by up/down. For 0.75, 16000 × 4/3 = 21333,
            // and 21333/2021 gives 11, which becomes 12.
            double inputfreq = sampleRate * ((double)upsample.First() / (double)downsample.First());
            if (freqLowTempoFirstEnable)
            {
                inputfreq = sampleRate;
            }

            int tempsearch = (int)Math.Ceiling((inputfreq / (short)actualbandsplit.First()));
            tempsearch = (tempsearch % 2 != 0) ? tempsearch + 1 : tempsearch;
            tempsearch = (tempsearch < 10) ? 10 : tempsearch;
            tempsearch = (tempsearch > 34) ? 34 : tempsearch;

            freqLow_TempoSearchWindowLength = tempsearch.ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region Algorithm Special Domains
        // The selectable ratios are exactly the configured possible ratios.
        [ValueDomainCoordinator("FreqLow.CompressionRatio", "FreqLow.PossibleCompressionRatios")]
        public static IEnumerable<string> SetFreqLowCompressionRatioDomain(string[] freqLow_PossibleCompressionRatios)
        {
            return freqLow_PossibleCompressionRatios;
        }

        // Keeps the compression factors in table order while the factor times the kneepoint stays
        // at or above the lowest frequency the Hilbert transformer allows.
        [ValueDomainCoordinator("FreqLow.CompressionMode", "FreqLow.Kneepoint", "FreqLowHilbertTransformMinFreq", "FreqLow.CompressionUpSampleTable")]
        public static IEnumerable<string> SetFreqLowCompressionModeDomain(string freqLow_Kneepoint, short freqLowHilbertTransformMinFreq, Pair<string, short>[] freqLow_CompressionUpSampleTable)
        {
            var originalDomain = freqLow_CompressionUpSampleTable.Select(symbol => symbol.First);
            var kneePoint = Convert.ToInt16(freqLow_Kneepoint);

            // build the available list of compression factors
            var domain = new List<string>();
            // Stops at the first factor that fails, so the table must list larger factors first
            // for this to drop all the small ones.
            foreach (var cf in originalDomain)
            {
                // With kneepoint 2000 and minimum 1000, 0.75 × 2000 = 1500 and 0.5 × 2000 = 1000
                // both pass.
                if (Convert.ToDouble(cf, CultureInfo.InvariantCulture.NumberFormat) * kneePoint >= freqLowHilbertTransformMinFreq)
                {
                    domain.Add(cf);
                }
                else
                {
                    break;
                }
            }

            return domain;
        }
        #endregion

        #region Algorithm Functions
        /********************************************/
        /* getPhsrotsetup: calculate setup parameters*/
        /* given a phase offset (in "not yet mixed"  */
        /* radians             */
        public static phsrotsetupvariables getPhsrotsetup(short fs, short blockSize, short targetFreqShift, double tol)
        {
            // Finds the shortest hold count that evenly divides the block size and brings the
            // rounded phase step within the tolerance. At fs 16000, block 4 and target 505, hold 1
            // gives spmix 8.08 and step 8, an error of 1 percent. The result is inc -8 and an
            // actual shift of 500 Hz.
            var phsrotsetup = new phsrotsetupvariables();

            var cosTableSize = 256; //parameter from fixed point implementation

            var minnLoop = 1;
            var noHoldPerFrameSize = blockSize;
            var selIndex = 0;
            var phsErrSel = double.MaxValue;

            double spmix = 0;
            double phsDiff = 0;
            double phsErr = 0;

            for (short nHold = (short)minnLoop; nHold < noHoldPerFrameSize + 1; ++nHold)
            {
                // Only hold counts that divide the block size exactly are tried, so nLoop × nHold
                // always equals blockSize.
                if (blockSize / nHold * nHold == blockSize)   // then we have an integer number of loops
                {
                    // ideal spmix per output sample
                    spmix = (double)targetFreqShift * (double)cosTableSize * nHold / (double)fs;
                    phsDiff = Math.Round(spmix, 0);

                    if (phsDiff != 0)
                    {
                        // The error is relative to the ideal step. A rounded step of 0 is skipped,
                        // since it would give no rotation at all.
                        phsErr = Math.Abs(spmix - phsDiff) / Math.Abs(spmix);
                        if (phsErr < phsErrSel)
                        {
                            phsErrSel = phsErr;
                            selIndex = nHold;
                            if (phsErr < tol)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // This happens when every divisor's ideal step rounded to zero, for example with a
            // very small target shift.
            if (selIndex == 0)
            {
                throw new ArgumentException("Fixed point phase rotation will fail to meet desired target frequency shift");
            }

            phsrotsetup.nHold = (short)selIndex;
            phsrotsetup.nLoop = (short)(blockSize / selIndex);
            // The increment takes the sign opposite to the target shift.
            phsrotsetup.inc = (short)(phsDiff * (short)Math.Sign(targetFreqShift) * (-1));

            // Even the best hold count missed the tolerance, so the setup is rejected rather than
            // returned.
            if (phsErrSel > tol)
            {
                throw new ArgumentException("Fixed point phase rotation frequency is inaccurate");
            }

            // Converts the whole-number table step per hold into radians per sample, and then into
            // Hz. With 8/256 per sample at 16000 Hz, the shift is 500 Hz.
            var phsdiff_radians = (phsDiff / selIndex) / cosTableSize * 2 * Math.PI;

            phsrotsetup.ActualFreqShift = (short)Math.Round(phsdiff_radians * (double)fs / 2d / Math.PI, 0);

            return phsrotsetup;
        }

        // Splits an output block into dn interleaved phases, each with a start offset and a sample
        // count. For block 8 and dn 3 the offsets are 0, 1, 2 and the sizes 3, 3, 2. At most 15
        // phases fit.
        public static downsamplesetuparrays getDownsamplesetup(short blocksizeout, short dn)
        {
            var downsamplesetuparray = new downsamplesetuparrays();
            short x = 0;
            var sizes = new short[15];
            var offsets = new short[15];
            short n, s;
            
            // Each phase steps by dn until it passes the block end. Its next start is where it
            // wrapped, modulo the block size.
            for (int k = 0; k < dn; k++)
            {
                s = x;
                n = 0;
                do
                {
                    s = (short)(s + dn);
                    n = (short)(n + 1);
                } while (s <= blocksizeout - 1);
                offsets[k] = x;
                sizes[k] = n;
                x = (short)(s % blocksizeout);
            }
            downsamplesetuparray.offsets = offsets;
            downsamplesetuparray.sizes = sizes;
            return downsamplesetuparray;
        }

        // Leaves frequencies at or below the kneepoint unchanged and maps higher ones to factor ×
        // f + shift. With kneepoint 2021, factor 0.75 and shift 505, the values 1000, 2000, 3000
        // become 1000, 2000, 2755.
        public static Vector mappingfunctionM(Vector fin, int freqshift, double compressionfactor, int kneepoint)
        {
            var bwmap = fin.Clone();
            var bwmap_new = fin.Where(d => d > kneepoint);
            // The mapped values are written to the last positions. This is correct only when fin
            // is in ascending order, so that every value above the kneepoint sits at the end.
            int index = fin.Length - bwmap_new.Count();
            foreach (var item in bwmap_new)
            {
                bwmap[index++] = compressionfactor * item + freqshift;
            }
            return bwmap;
        }

        // Inserts a zero after every sample, so [a, b] becomes [a, 0, b, 0].
        public static Vector upsampleby2(Vector fin)
        {
            var fout = Vector.Zeros(2 * fin.Length);
            for (int i = 0; i < fout.Length; i++)
            {
                if ((i & 1) == 0)
                {
                    fout[i] = fin[i / 2];
                }
            }
            return fout;
        }

        // Keeps samples 0, dn, 2dn, …. A length of 10 with dn 3 gives ceil(10/3) = 4 samples, from
        // indices 0, 3, 6 and 9.
        public static Vector downsample(Vector fin, int dn)
        {
            var fout = Vector.Zeros((int)Math.Ceiling((double)fin.Length / (double)dn));
            int count = 0;
            for (int i = 0; i < fin.Length; i++)
            {
                if ((i % dn) == 0)
                {
                    fout[count++] = fin[i];
                }
            }
            return fout;
        }

        // Maps each frequency to ln(1 + 0.00437·f), so 1000 Hz gives about 1.68. The map rises
        // with f, so ascending frequencies stay ascending for interpolation.
        public static Vector CBS(Vector fin)
        {
            var fout = fin.Clone();
            int index = 0;
            foreach (var item in fin)
            {
                fout[index++] = Math.Log(1 + 0.00437 * item);
            }
            return fout;
        }

        // Builds a (nBands-1) × nBands matrix. Multiplying it by the linear band gains gives one
        // half of a symmetric filter, which wrpGain completes and evaluates.
        public static Matrix synthesismatrix(int nBands)
        {
            int numCalibrationBands = nBands - 1;
            // The spectrum length is 2(nBands-1). For 17 bands that is 32 bins, and the result has
            // 16 rows.
            int fftlen = 2 * numCalibrationBands;

            var ftrans = new ComplexFourierTransformation(TransformationConvention.InverseExponent);
            var cI = ComplexMatrix.Identity(fftlen, fftlen);
            var mod = Matrix.Zeros(fftlen);
            var shift = ComplexVector.Zeros(fftlen);
            
            // Each row of mod is the real part of the transform of one unit vector, divided by
            // fftlen. Together the rows turn a real, even spectrum into its impulse response.
            for (int i = 0; i < fftlen; i++)
            {
                shift = cI.GetRowVector(i);
                ftrans.TransformForward((System.Numerics.Complex[])shift);
                mod.SetRowVector(shift.Real() / (double)fftlen, i);
            }

            // The first nBands rows are the identity. Rows nBands onward copy rows fftlen-nBands
            // downward, so with 5 bands the spectrum reads b0 b1 b2 b3 b4 b3 b2 b1.
            Matrix synmtx = Matrix.Identity(fftlen, nBands);

            int j = nBands;
            int idx = fftlen - nBands;
            while (j < fftlen)
            {
                synmtx.SetRowVector(synmtx.GetRowVector(idx), j);
                ++j;
                --idx;
            }
            // Keeps only the first numCalibrationBands time samples of the response.
            synmtx = (mod * synmtx).GetMatrix(0, numCalibrationBands - 1, 0, nBands - 1);

            // The flipped identity reverses the row order, so the last row holds time index 0.
            Matrix mirrorMatrix = Matrix.Identity(numCalibrationBands, numCalibrationBands);
            for (int i = 0; i < numCalibrationBands; i++)
            {
                mirrorMatrix.SetRowVector(Matlab.fliplr(mirrorMatrix.GetRowVector(i)), i);
            }

            synmtx = mirrorMatrix * synmtx;
            // Tapers the rows by 0.5(1 - cos(2πk/fftlen)) for k = 1 to numCalibrationBands. With 4
            // rows the weights are 0.146, 0.5, 0.854 and 1, and the last row, at time 0, keeps
            // full weight.
            synmtx = Matrix.Diagonal(0.5 * ((1 - Matlab.cos(2 * Math.PI * (Matlab.linspace(1, numCalibrationBands, numCalibrationBands)) / fftlen)))) * synmtx;

            return synmtx;
        }

        // Converts dB band gains to linear, turns them into taps with synmtx, and mirrors the taps
        // into a symmetric filter. It returns that filter's magnitude in dB at the given
        // frequencies.
        public static Vector wrpGain(Matrix synmtx, Vector bandGaindB, Vector fr_invwarped)
        {
            int numTaps = synmtx.RowCount;
            var bandGainlin = Vector.Zeros(numTaps);
            for (int ii = 0; ii < synmtx.RowCount; ++ii)
            {
                bandGainlin[ii] = Vector.ScalarProduct(synmtx.GetRowVector(ii), Matlab.pow(Math.E, bandGaindB * 0.11512925));
            }
            // Appends the first numTaps-1 taps in reverse, giving 2·numTaps-1 taps that are
            // symmetric about the last original tap.
            bandGainlin = Vector.Create(bandGainlin.Concat(bandGainlin.Take(numTaps - 1).Reverse()).ToArray());

            // The magnitude is taken at fr_invwarped, so the response is read on the unwarped
            // frequency axis.
            return 20 * Matlab.log10(Matlab.abs(Matlab.freqz(bandGainlin, 1, fr_invwarped)));
        }

        // Repeatedly nudges the bands from firstBin to lastBin toward the target response by
        // weighted dB errors, and slope-limits them after each step. It stops when the summed
        // absolute error drops by less than stopFactor or after maxItt rounds.
        public static Vector wrpFit(Vector Gtarget, Matrix synmtx, Vector fr_invwarped, Matrix bandBinWeight, Vector bandGain, double stopFactor, int maxItt, int firstBin, int lastBin, int slopeLimit)
        {
            // prevErr starts at 10000, so the first round stops at once only if the initial error
            // is already at least 9990.
            int k = 0;
            double prevErr = 10000;
            double err;

            var fo = Vector.Zeros(bandGain.Length);
            var fo_fit = Vector.Zeros(bandGain.Length);

            for (int ii = 0; ii < bandGain.Length; ++ii)
            {
                fo[ii] = bandGain[ii];
            }

            var dBdiff = Vector.Zeros(Gtarget.Length);
            var estimate = Vector.Zeros(Gtarget.Length);
            while (k < maxItt)
            {
                estimate = wrpGain(synmtx, fo, fr_invwarped);
                dBdiff = Gtarget - estimate;
                err = prevErr;
                // The error is the sum of absolute dB differences over all bins. The loop ends
                // without another update once the error is no longer below stopFactor times the
                // previous one.
                prevErr = Matlab.sum(Matlab.abs(dBdiff));
                if (prevErr >= stopFactor * err)
                {
                    break;
                }

                // Each band moves by the bin errors weighted with its row of bandBinWeight.
                // Because each row sums to 1, this is a weighted mean error in dB.
                for (int frb = firstBin; frb < lastBin + 1; ++frb)
                {
                    fo[frb] = fo[frb] + Matlab.sum(dBdiff * bandBinWeight.GetRowVector(frb));
                }

                // Only the fitted range takes the slope-limited values. Bands outside it keep
                // their starting values.
                fo_fit = validate_slope(fo, slopeLimit);
                for (int ii = firstBin; ii < lastBin + 1; ++ii)
                {
                    fo[ii] = fo_fit[ii];
                }
                ++k;
            }
            return fo;
        }

        // Interpolates y over x at the points xi, using a linear spline or, for "cubic", a Hermite
        // spline. Any other type string throws.
        public static Vector handles2bands(Vector x, Vector y, Vector xi, string type)
        {
            IInterpolationMethod interp = null;
            switch (type)
            {
                case "cubic":
                    interp = Interpolation.CreateHermiteSpline(x, y);
                    break;
                case "linear":
                    interp = Interpolation.CreateLinearSpline(x, y);
                    break;
                default:
                    throw new Exception("Freqlow handles2bands not supported interpolation");
            }

            var gainbands = Vector.Zeros(xi.Length);
            for (int i = 0; i < gainbands.Length; i++)
            {
                gainbands[i] = interp.Interpolate(xi[i]);
            }
            return gainbands;
        }

        // Hermite-spline interpolation of x1 sampled at f1, evaluated at each point of f2. It is
        // used for every per-handle and per-band remapping.
        public static Vector MatlabCubicSplineInterp(Vector f1, Vector x1, Vector f2)
        {
            var bwmapi = new Vector(f2.Length);
            IInterpolationMethod intervalScale = null;

            intervalScale = Interpolation.CreateHermiteSpline(f1, x1);
            for (int i = 0; i < f2.Length; i++)
            {
                bwmapi[i] = intervalScale.Interpolate(f2[i]);
            }

            return bwmapi;
        }

        // Limits each step between neighbours to ±max_slope. Half of each cut-off excess goes to
        // the two neighbouring steps before clipping again. The curve is rebuilt and shifted by
        // the median offset. With x = [0, 10, 10] and limit 6 the result is [2, 8, 10].
        public static Vector validate_slope(Vector x, double max_slope)
        {
            var d = Matlab.diff(x);
            var d2 = Matlab.min(max_slope, Matlab.max(-max_slope, d));
            var d1 = d - d2;
            // For step i this adds half the excess of steps i-1 and i+1. Step i's own excess sits
            // under the middle tap 0 of the kernel, so it is dropped.
            var d5 = Matlab.conv(Vector.ParseMatlabString("[0.5 0 0.5]"), d1);
            for (int i = 0; i < d.Length; i++)
            {
                d[i] = d2[i] + d5[i + 1];
            }

            d2 = Matlab.min(max_slope, Matlab.max(-max_slope, d));
            // The rebuilt curve starts at 0 and has one more entry than the step vector, so it
            // matches x in length.
            var y = Vector.Zeros(1);
            y = Vector.Create(y.Concat(cumsum(d2)).ToArray());

            // The median offset places the shaped curve where x is. In the example, x - y = [0, 4,
            // 2] gives a median of 2.
            return y.Add(median(x.Subtract(y)));
        }

        // Running sum, so [1, 2, 3] becomes [1, 3, 6]. The sums are written into x itself, since
        // cumsumx refers to the same vector. The only caller does not use that vector afterwards.
        public static Vector cumsum(Vector x)
        {
            var cumsumx = x;
            for (int i = 0; i < x.Length - 1; i++)
            {
                cumsumx[i + 1] = cumsumx[i] + x[i + 1];
            }
            return cumsumx;
        }

        // Sorts into a new vector, so the caller's vector keeps its order. An even count averages
        // the two middle values: [3, 1, 2, 5] gives 2.5.
        public static double median(Vector x)
        {
            int N = x.Length;
            int m = N / 2;
            x = Vector.Create(x.OrderBy(a => a).ToArray());

            if (N % 2 == 0)
            {
                return ((double)x[m] + (double)x[m - 1]) / 2D;
            }
            return (double)x[m];
        }

        // Fits a cubic through (x, y) by solving for the slopes at the knots, then evaluates each
        // xi in its interval. The knots must be strictly increasing, there must be at least four,
        // and every xi must lie within [x0, xn].
        public static Vector spline(Vector x, Vector y, Vector xi)
        {
            /*
            http://se.mathworks.com/help/matlab/ref/spline.html)
            % https://en.wikiversity.org/wiki/Cubic_Spline_Interpolation
            % Construct cubic spline approximator for xi in piecewise polynomial
            */           
            int n = x.Length;

            var h = Matlab.diff(x);
            var delta = Matlab.diff(y) / h;
            var A = Matrix.Zeros(n - 2, n - 2);
            var B = Vector.Zeros(n - 2);

            for (int i = 1; i < n - 3; i++)
            {
                A[i, i] = 2 * (h[i] + h[i + 1]);
                A[i, i - 1] = h[i + 1];
                A[i, i + 1] = h[i];
                B[i] = 3 * (h[i + 1] * delta[i] + h[i] * delta[i + 1]);
            }
            var h2 = h[0] * h[0] / h[1];
            A[0, 0] = 2 * h[0] + h[1] + h2;
            A[0, 1] = h[0] + h2;
            B[0] = h[1] * delta[0] + h[0] * delta[1] + 2 * delta[1] * (h2 + h[0]);
            h2 = h[n - 2] * h[n - 2] / h[n - 3];
            A[n - 3, n - 3] = 2 * h[n - 2] + h[n - 3] + h2;
            A[n - 3, n - 4] = h[n - 2] + h2;
            B[n - 3] = h[n - 2] * delta[n - 3] + h[n - 3] * delta[n - 2] + 2 * delta[n - 3] * (h[n - 2] + h2);

            // Solves the linear system for the slopes at the interior knots. The slopes at the two
            // ends are derived from them below.
            var sigma = A.Solve(B.ToColumnMatrix());
            var v1 = -sigma[0, 0] + 2 * delta[0];
            v1 += Math.Pow(h[0] / h[1], 2) * (sigma[0, 0] + sigma[1, 0] - 2 * delta[1]);
            var vn = -sigma[n - 3, 0] + 2 * delta[n - 2];
            vn += Math.Pow(h[n - 2] / h[n - 3], 2) * (sigma[n - 4, 0] + sigma[n - 3, 0] - 2 * delta[n - 3]);
            var sd = Vector.Zeros(sigma.RowCount + 2);
            sd[0] = v1;
            sd[n - 1] = vn;
            for (int i = 1; i < n - 1; ++i)
            {
                sd[i] = sigma[i - 1, 0];
            }

            // For each interval these are the value, the slope, and two higher-order coefficients
            // built from the slopes and the mean gradient delta.
            var coef0 = Vector.Create(y.Where((data, index) => index < n - 1).Select(data => data).ToArray());
            var coef1 = Vector.Create(sd.Where((data, index) => index < n - 1).Select(data => data).ToArray());
            var coef2 = (delta - coef1) / h;
            var coef3 = (Vector.Create(sd.Where((data, index) => index > 0).Select(data => data).ToArray()) + coef1 - 2 * delta) / (h * h);

            var yi = Vector.Zeros(xi.Length);
            int kk = 0;
            for (int i = 0; i < xi.Length; ++i)
            {
                // Finds the interval of xi and evaluates its cubic in nested form around x[kk] and
                // x[kk+1].
                kk = binarySearch(x, xi[i]);
                yi[i] = coef3[kk] * (xi[i] - x[kk + 1]) + coef2[kk];
                yi[i] = yi[i] * (xi[i] - x[kk]) + coef1[kk];
                yi[i] = yi[i] * (xi[i] - x[kk]) + coef0[kk];
            }

            return yi;
        }

        // Returns the index of the interval that holds xi, with x ascending. For x = [0, 1, 2, 3],
        // xi 2.5 gives 2 and xi 2 gives 1, since a value on a knot belongs to the interval on its
        // left. Values outside the range throw.
        public static int binarySearch(Vector x, double xi)
        {
            int length = x.Length;
            int left = 0;
            int right = length - 1;

            if (xi < x[0] | xi > x[length - 1])
            {
                throw new Exception("Freqlow: Spline error, xi is not in the range of x vector");
            }

            int middle = 0;
            // Keeps x[left] < xi ≤ x[right] until the two indices are adjacent.
            while (right - left > 1)
            {
                middle = (left + right) / 2;
                if (x[middle] < xi)
                {
                    left = middle;
                }
                else
                {
                    right = middle;
                }
            }
            return left;
        }
        #endregion

        // Result of getPhsrotsetup: nHold × nLoop equals the block size. inc is the signed table
        // step per hold, and ActualFreqShift is the shift in Hz that this step produces.
        public class phsrotsetupvariables
        {
            public short nLoop { get; set; }
            public short nHold { get; set; }
            public short inc { get; set; }
            public short ActualFreqShift { get; set; }
        }

        // Result of getDownsamplesetup: entry k is the start offset and sample count of the k-th
        // interleaved phase. Entries from dn to 14 stay zero.
        public class downsamplesetuparrays
        {
            public short[] offsets { get; set; }
            public short[] sizes { get; set; }
        }
    }
}
