/*
 * Reads named numeric calibration values through a MatlabScriptReader, checks each value's element
 * count and bounds, and collects them as named, typed AlgorithmBlackboardProperty entries in the
 * public Data list. LoadFile must run first, because it creates the reader that every other method
 * uses. GetImportData then works through a fixed sequence of source names. For most of them a
 * private ReadAndValidate overload checks presence, length and range, and UpdateProperty converts
 * the value and appends it. Filter coefficient pairs and impulse response sets are built into
 * FilterCoefficients and DirChainResponses objects and appended directly. The first failed check
 * throws PropertyValidationException, and Data keeps every entry appended before that point.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

#endregion

namespace CyveZo.Algorithm.Dooku2.Calibration
{
    /// <summary>
    /// Holds one reader and the list of properties built from it; all reading and validation state
    /// lives in these two fields.
    /// </summary>
    public class ImportData
    {
        /// <summary>
        /// Starts with an empty Data list, so GetImportData can append without a null check.
        /// </summary>
        public ImportData()
        {
            Data = new List<AlgorithmBlackboardProperty>();
        }

        /// <summary>
        /// Set only by LoadFile and read by every read helper, so calling GetImportData before
        /// LoadFile leaves it null.
        /// </summary>
        private MatlabScriptReader _matlabScript;
        /// <summary>
        /// Properties are appended in the order GetImportData reads them. Nothing clears the list,
        /// so a second GetImportData call adds a second set of entries after the first.
        /// </summary>
        public List<AlgorithmBlackboardProperty> Data;

        /// <summary>
        /// Loads the given file
        /// </summary>
        internal void LoadFile(string filename)
        {
            // Only missing-file and missing-directory errors are turned into
            // DirectionalityCalibrationException; any other exception from the reader constructor
            // passes through unchanged.
            try
            {
                _matlabScript = new MatlabScriptReader(filename);
            }
            catch (FileNotFoundException)
            {
                // The original FileNotFoundException is not attached to the new exception; only
                // the file name is reported.
                throw new DirectionalityCalibrationException(string.Format("The file <{0}> could not be found.",
                    filename));
            }
            catch (DirectoryNotFoundException)
            {
                // The message shows the full file name that was passed in, not just its directory
                // part.
                throw new DirectionalityCalibrationException(string.Format("The directory <{0}> does not exist",
                    filename));
            }
        }

        /// <summary>
        /// Returns the same instance so the caller can read Data straight away. Each step either
        /// appends an entry or throws, so entries appear in this method's order up to the first
        /// failure.
        /// </summary>
        internal ImportData GetImportData()
        {
            // Uses the single-size overload, so exactly 4 values are required, each within 0 to
            // 10416.5. UpdateProperty rounds them with Convert.ToInt32, which rounds halves to
            // even: 10416.5 becomes 10416.
            ReadAndValidate("Dir.BandSplitCutOffFrequenciesRange", "Directionality.BandSplitCutOffFrequency", 4, 0d, 10416.5, typeof(int[]));

            //p-filter
            var aCoefficients = ReadAndValidate("Dir.PZeroDegreesCancellationFilter.A", 2, -2d, 2d);
            // The B coefficients may have any even length from 2 to 20. The A coefficients, read
            // on the line above, must have exactly 2 elements. Both are bounded to -2..2, and a
            // missing name yields null rather than an exception.
            var pFilter = new FilterCoefficients(
                ReadAndValidate("Dir.PZeroDegreesCancellationFilter.B", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20 }, -2d, 2d),
                aCoefficients);

            // The P filter is optional. If either name is absent, nothing is added and no error is
            // raised, but a coefficient set that is present has still been fully checked.
            if (pFilter.A != null && pFilter.B != null)
            {
                // B is kept as read, and the two-element A is replaced by its slice.init(1, 1, 1)
                // selection before the filter is stored.
                pFilter = new FilterCoefficients(pFilter.B, pFilter.A[slice.init(1, 1, 1)]);
                Data.Add(new AlgorithmBlackboardProperty("DirectionalityPCoefficients", pFilter,
                    typeof(FilterCoefficients)));
            }

            // A single allowed size of 1 makes the reader take a scalar, wrapped as a one-element
            // vector. The value must lie within 1 to 20 and is stored as an int.
            ReadAndValidate("Dir.PfilterParallelDelay", "DirectionalityPDelay", 1, 1d, 20d, typeof(int));

            //B-filter
            aCoefficients = ReadAndValidate("Dir.BNoiseReferenceEqualizationFilter.A", 3, -2d, 2d);
            // Both B and A must have exactly 3 elements. Unlike the P and K filters, A is stored
            // without slicing.
            var bFilter = new FilterCoefficients(
                ReadAndValidate("Dir.BNoiseReferenceEqualizationFilter.B", 3, -2d, 2d),
                aCoefficients);
            // As with the P filter, the B filter is added only when both coefficient sets exist.
            if (bFilter.A != null && bFilter.B != null)
            {
                Data.Add(new AlgorithmBlackboardProperty("DirectionalityBCoefficients", bFilter,
                    typeof(FilterCoefficients)));
            }

            //K-filter
            aCoefficients = ReadAndValidate("Dir.K180DegreesCancellationFilter.A", 2, -2d, 2d);
            // The K filter follows the same rules as the P filter: B has an even length from 2 to
            // 20, A has exactly 2 elements, and both are bounded to -2..2.
            var kFilter = new FilterCoefficients(
                ReadAndValidate("Dir.K180DegreesCancellationFilter.B", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20 }, -2d, 2d),
                aCoefficients);
            if (kFilter.A != null && kFilter.B != null)
            {
                // Same reshaping as the P filter: A is reduced by the slice before storing.
                kFilter = new FilterCoefficients(kFilter.B, kFilter.A[slice.init(1, 1, 1)]);
                Data.Add(new AlgorithmBlackboardProperty("DirectionalityKCoefficients", kFilter,
                    typeof(FilterCoefficients)));
            }

            //Delay
            ReadAndValidate("Dir.KfilterParallelDelay", "DirectionalityKDelay", 1, 1d, 20d, typeof(int));

            // Typed as Vector, which matches no branch in UpdateProperty, so the validated vector
            // itself is stored. Allowed lengths are the even numbers from 2 to 32.
            ReadAndValidate("Dir.HFirFilterInit", "DirectionalityHCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -2d, 2d, typeof(Vector));
            ReadAndValidate("Dir.HfilterParallelDelay", "DirectionalityHDelay", 1, 1d, 32d, typeof(int));

            // Exactly 4 thresholds, each within 0 to 1, stored as a double array. The next line
            // applies the same rules to the maximal thresholds.
            ReadAndValidate("Dir.MinimalAdaptationThresholdForABWA", "DirectionalityMinimalAdaptationThresholdForAbwa", 4, 0d, 1d, typeof(double[]));
            ReadAndValidate("Dir.MaximalAdaptationThresholdForABWA", "DirectionalityMaximalAdaptationThresholdForAbwa", 4, 0d, 1d, typeof(double[]));
            // A scalar stored as double, with 0 and 1 both allowed because the range check is
            // inclusive.
            ReadAndValidate("Dir.UpperAdaptationThreshold", "DirectionalityUpperAdaptationThreshold", 1, 0d, 1d, typeof(double));

            //DirectionalityFixedPattern RearCardioidPattern
            var scale = _matlabScript.Read("Dir.RCoutputScaling");
            // The scale is read raw, before its own validation further down, and used as symmetric
            // bounds. With a scale of 64, every coefficient must lie within -64 to 64.
            ReadAndValidate("Dir.RCfrontFilterCoefs", "FixedDirectionalityRearCardioidFrontFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * scale, 1 * scale, typeof(Vector));
            ReadAndValidate("Dir.RCfrontFilterNumberOfTaps", "FixedDirectionalityRearCardioidFrontFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.RCrearFilterCoefs", "FixedDirectionalityRearCardioidRearFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * scale, 1 * scale, typeof(Vector));
            ReadAndValidate("Dir.RCrearFilterNumberOfTaps", "FixedDirectionalityRearCardioidRearFilterNumberOfTaps", 1, 1d, 32d, typeof(int));
            
            // Only here is the scaling itself checked, within 1 to 128. Coefficients bounded by it
            // above may already have passed before this check fails.
            ReadAndValidate("Dir.RCoutputScaling", "FixedDirectionalityRearCardioidOutputScaling", 1, 1d, 128d, typeof(int));

            //DirectionalityAutoSteering
            ReadAndValidate("Dir.RCspatialHearingBroadBandPowerThreshold", "AutoSteeringSpatialHearingBroadBandPowerThreshold", 1, 0d, 120d, typeof(int));

            //FrequencyDependentPattern LowFreqAllPassImp
            var shortSizes = new[] { 1, 2, 3, 4 };
            // Allowed lengths for the all-pass coefficient vectors. The last entry (4 or 5) is
            // greater than 1, so the reader always takes an array, even for a one-element value.
            var longSizes = new[] { 2, 3, 4, 5 };

            // Each of the four Low/Mild/Medium/High groups reads its scale raw to bound its Short
            // and Long vectors, then validates the scale as 1..8. With a scale of 4, the bounds
            // are -4 to 4.
            var dblVar = _matlabScript.Read("Dir.FdLowFreqBandSplitAllPassCoefficientsLowScale");
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsLowShort", "FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsLowShort", shortSizes, -1 * dblVar, 1 * dblVar, typeof(Vector));
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsLowLong", "FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsLowLong", longSizes, -1 * dblVar, 1 * dblVar, typeof(Vector));
            // Stored as a short. The 1..8 range keeps Convert.ToInt16 well inside its limits.
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsLowScale", "FixedDirectionalityLowFrequencyBandsplitCoefficientsLowScale", 1, 1d, 8d, typeof(short));

            dblVar = _matlabScript.Read("Dir.FdLowFreqBandSplitAllPassCoefficientsMildScale");
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsMildShort", "FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsMildShort", shortSizes, -1 * dblVar, 1 * dblVar, typeof(Vector));
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsMildLong", "FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsMildLong", longSizes, -1 * dblVar, 1 * dblVar, typeof(Vector));
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsMildScale", "FixedDirectionalityLowFrequencyBandsplitCoefficientsMildScale", 1, 1d, 8d, typeof(short));

            dblVar = _matlabScript.Read("Dir.FdLowFreqBandSplitAllPassCoefficientsMediumScale");
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsMediumShort", "FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsMediumShort", shortSizes, -1 * dblVar, 1 * dblVar, typeof(Vector));
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsMediumLong", "FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsMediumLong", longSizes, -1 * dblVar, 1 * dblVar, typeof(Vector));
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsMediumScale", "FixedDirectionalityLowFrequencyBandsplitCoefficientsMediumScale", 1, 1d, 8d, typeof(short));

            dblVar = _matlabScript.Read("Dir.FdLowFreqBandSplitAllPassCoefficientsHighScale");
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsHighShort", "FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsHighShort", shortSizes, -1 * dblVar, 1 * dblVar, typeof(Vector));
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsHighLong", "FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsHighLong", longSizes, -1 * dblVar, 1 * dblVar, typeof(Vector));
            ReadAndValidate("Dir.FdLowFreqBandSplitAllPassCoefficientsHighScale", "FixedDirectionalityLowFrequencyBandsplitCoefficientsHighScale", 1, 1d, 8d, typeof(short));

            //FrequencyDependentPattern FD Broad Par
            var fdOutputScaling = _matlabScript.Read("Dir.FDoutputScaling");
            // The FD front and rear coefficients are bounded by the FD output scaling, read raw
            // above and validated to 1..128 further down, in the same pattern as the rear-cardioid
            // group.
            ReadAndValidate("Dir.FDfrontFilterCoefs", "FixedDirectionalityFrontFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * fdOutputScaling, 1 * fdOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.FDfrontFilterNumberOfTaps", "FixedDirectionalityFrontFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.FDrearFilterCoefs", "FixedDirectionalityRearFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * fdOutputScaling, 1 * fdOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.FDrearFilterNumberOfTaps", "FixedDirectionalityRearFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            // The output scaling and parallel delay are scalars stored as ints, within 1..128 and
            // 1..32.
            ReadAndValidate("Dir.FDoutputScaling", "FixedDirectionalityOutputScaling", 1, 1d, 128d, typeof(int));
            ReadAndValidate("Dir.FDParDel", "FixedDirectionalityParallelDelay", 1, 1d, 32d, typeof(int));

            //FrequencyDependentPattern FD-Bil Par
            var fdBilHalfBwOutputScaling = _matlabScript.Read("Dir.FdBilHalfBwOutputScaling");
            // The bilateral half-bandwidth group repeats the FD pattern with its own output
            // scaling as the coefficient bound.
            ReadAndValidate("Dir.FdBilHalfBwFrontFilterCoefs", "FixedDirectionalityBilateralFrontFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * fdBilHalfBwOutputScaling, 1 * fdBilHalfBwOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.FdBilHalfBwFrontFilterNumberOfTaps", "FixedDirectionalityBilateralFrontFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.FdBilHalfBwRearFilterCoefs", "FixedDirectionalityBilateralRearFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * fdBilHalfBwOutputScaling, 1 * fdBilHalfBwOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.FdBilHalfBwRearFilterNumberOfTaps", "FixedDirectionalityBilateralRearFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.FdBilHalfBwOutputScaling", "FixedDirectionalityBilateralOutputScaling", 1, 1d, 128d, typeof(int));
            ReadAndValidate("Dir.FdBilHalfBwParDel", "FixedDirectionalityBilateralParallelDelay", 1, 1d, 32d, typeof(int));


            //PinnaRestoration
            var prOutputScaling = _matlabScript.Read("Dir.PRoutputScaling");
            // The pinna restoration coefficients are bounded by the PR output scaling, which is
            // validated afterwards.
            ReadAndValidate("Dir.PRfrontFilterCoefs", "FixedDirectionalityPinnaRestorationFrontFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * prOutputScaling, 1 * prOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.PRfrontFilterNumberOfTaps", "FixedDirectionalityPinnaRestorationFrontFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.PRrearFilterCoefs", "FixedDirectionalityPinnaRestorationRearFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * prOutputScaling, 1 * prOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.PRrearFilterNumberOfTaps", "FixedDirectionalityPinnaRestorationRearFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.PRoutputScaling", "FixedDirectionalityPinnaRestorationOutputScaling", 1, 1d, 128d, typeof(int));
            ReadAndValidate("Dir.PRParDel", "FixedDirectionalityPinnaRestorationParallelDelay", 1, 1d, 32d, typeof(int));

            //BesM
            var besMOutputScaling = _matlabScript.Read("Dir.BesMoutputScaling");
            // The BesM coefficients follow the same scaled-bounds pattern, using the BesM output
            // scaling.
            ReadAndValidate("Dir.BesMfrontFilterCoefs", "FixedDirectionalityBesMFrontFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * besMOutputScaling, 1 * besMOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.BesMfrontFilterNumberOfTaps", "FixedDirectionalityBesMFrontFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.BesMrearFilterCoefs", "FixedDirectionalityBesMRearFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * besMOutputScaling, 1 * besMOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.BesMrearFilterNumberOfTaps", "FixedDirectionalityBesMRearFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.BesMoutputScaling", "FixedDirectionalityBesMOutputScaling", 1, 1d, 128d, typeof(int));
            ReadAndValidate("Dir.BesMParDel", "FixedDirectionalityBesMParallelDelay", 1, 1d, 32d, typeof(int));

            //BesF
            var besFOutputScaling = _matlabScript.Read("Dir.BesFoutputScaling");
            // The BesF coefficients follow the same scaled-bounds pattern, using the BesF output
            // scaling.
            ReadAndValidate("Dir.BesFfrontFilterCoefs", "FixedDirectionalityBesFFrontFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * besFOutputScaling, 1 * besFOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.BesFfrontFilterNumberOfTaps", "FixedDirectionalityBesFFrontFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.BesFrearFilterCoefs", "FixedDirectionalityBesFRearFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * besFOutputScaling, 1 * besFOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.BesFrearFilterNumberOfTaps", "FixedDirectionalityBesFRearFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.BesFoutputScaling", "FixedDirectionalityBesFOutputScaling", 1, 1d, 128d, typeof(int));
            ReadAndValidate("Dir.BesFParDel", "FixedDirectionalityBesFParallelDelay", 1, 1d, 32d, typeof(int));

            //BesFbil
            var besFbilHalfBwOutputScaling = _matlabScript.Read("Dir.BesFbilHalfBwOutputScaling");
            // The bilateral BesF coefficients follow the same scaled-bounds pattern, using the
            // BesFbil half-bandwidth output scaling.
            ReadAndValidate("Dir.BesFbilHalfBwFrontFilterCoefs", "FixedDirectionalityBesFBilateralFrontFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * besFbilHalfBwOutputScaling, 1 * besFbilHalfBwOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.BesFbilHalfBwFrontFilterNumberOfTaps", "FixedDirectionalityBesFBilateralFrontFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.BesFbilHalfBwRearFilterCoefs", "FixedDirectionalityBesFBilateralRearFilterCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -1 * besFbilHalfBwOutputScaling, 1 * besFbilHalfBwOutputScaling, typeof(Vector));
            ReadAndValidate("Dir.BesFbilHalfBwRearFilterNumberOfTaps", "FixedDirectionalityBesFBilateralRearFilterNumberOfTaps", 1, 1d, 32d, typeof(int));

            ReadAndValidate("Dir.BesFbilHalfBwOutputScaling", "FixedDirectionalityBesFBilateralOutputScaling", 1, 1d, 128d, typeof(int));
            ReadAndValidate("Dir.BesFbilHalfBwParDel", "FixedDirectionalityBesFBilateralParallelDelay", 1, 1d, 32d, typeof(int));

            //BMNS
            ReadAndValidate("Dir.bmns.adaptiveDirPattern.micNoiseLevelBoostInDb", "DirectionalityBmnsMicrophoneNoiseLevelBoost", 1, -500d, 20d, typeof(double));
            // Like the adaptive-pattern value above it, these dB values may be negative, down to
            // -500, and are stored as doubles.
            ReadAndValidate("Dir.bmns.fixedDirPattern.micNoiseLevelBoostInDb", "FixedDirectionalityBmnsMicrophoneNoiseLevelBoost", 1, -500d, 20d, typeof(double));
            ReadAndValidate("Dir.bmns.pinnaRestorationPattern.micNoiseLevelBoostInDb", "FixedDirectionalityBmnsPinnaRestorationMicrophoneNoiseLevelBoost", 1, -500d, 20d, typeof(double));
            ReadAndValidate("Dir.bmns.avMicNoisePower", "DirectionalityMicrophoneNoisePower", 1, 0d, 100d, typeof(double));
            // This margin and the next are stored as ints, so fractional values are rounded
            // half-to-even by Convert.ToInt32.
            ReadAndValidate("Dir.bmns.stnGoToDirThldBmnpMarginIndB", "DirectionalityBmnsStnGoToDirThldBmnpMargin", 1, 0d, 100d, typeof(int));
            ReadAndValidate("Dir.bmns.nonstnGoToDirThldBmnpMarginIndB", "DesiredDirectionalityBmnsNonstnGoToDirThldBmnpMargin", 1, 0d, 100d, typeof(int));
            ReadAndValidate("Dir.bmns.steeringFactorAttCntInitInSec", "DirectionalityBmnsSteeringFactorAttCntInitTime", 1, 0d, 100d, typeof(double));
            ReadAndValidate("Dir.bmns.nonStnDoNotGoToDirCntInitInSec", "DirectionalityBmnsNonStnDoNotGoToDirCntInitTime", 1, 0d, 100d, typeof(double));
            ReadAndValidate("Dir.bmns.steeringFactorMinTcAttStnInSec", "DirectionalityBmnsSteeringFactorMinTcAttStnTime", 1, 0d, 100d, typeof(double));
            ReadAndValidate("Dir.bmns.steeringFactorMinTcAttNonStnInSec", "DirectionalityBmnsSteeringFactorMinTcAttNonStnTime", 1, 0d, 100d, typeof(double));
            ReadAndValidate("Dir.bmns.steeringFactorMinTcRelInSec", "DirectionalityBmnsSteeringFactorMinTcRelInTime", 1, 0d, 100d, typeof(double));

            //Compensation filter
            ReadAndValidate("Dir.fd.filters.sComp.groupDelay", "SCompGroupDelay", 1, 1d, 50d, typeof(int));
            // At least 2 taps are required here, unlike the other tap counts, which start at 1.
            ReadAndValidate("Dir.fd.filters.sComp.filterNumberOfTaps", "SCompNTaps", 1, 2d, 100d, typeof(int));

            // These coefficients are only checked for presence. No length or range check applies,
            // and the A part is null.
            var sCompFilter = new FilterCoefficients(MatlabValidatedReadArray("Dir.fd.filters.sComp.filterCoefs"), null);
            Data.Add(new AlgorithmBlackboardProperty("SCompFilterCoefficients", sCompFilter, typeof(FilterCoefficients)));

            //calibration BMNS impulses
            var bMSs = new DirChainResponses(new ChainResponses(
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblHigh.front"), //bbh
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblHigh.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblHigh.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblMed.front"), //bbm
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblMed.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblMed.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblMild.front"),  //bbl
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblMild.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblMild.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblLow.front"), //non
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblLow.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BESMonitor.bblLow.mie"))
            );
            // The four ChainResponses are passed in the fixed order bblHigh, bblMed, bblMild,
            // bblLow, each built from front, rear and mie arrays. Any missing name throws before
            // anything is added.
            Data.Add(new AlgorithmBlackboardProperty("FixedDirectionalityBesMonitorImpulses", bMSs, typeof(DirChainResponses)));

            //pinna restoration
            var pMSs = new DirChainResponses(new ChainResponses(
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblHigh.front"), //bbh
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblHigh.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblHigh.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblMed.front"), //bbm
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblMed.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblMed.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblMild.front"),  //bbl
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblMild.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblMild.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblLow.front"), //non
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblLow.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.pinnaRestorationTwoMics.bblLow.mie"))
            );
            // The pinna restoration impulse set uses the same name layout and order as the
            // BESMonitor set.
            Data.Add(new AlgorithmBlackboardProperty("FixedDirectionalityPinnaRestorationTwoMicsImpulses", pMSs, typeof(DirChainResponses)));

            //mix0
            var mix0 = new DirChainResponses(new ChainResponses(
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblHigh.front"), //bbh
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblHigh.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblHigh.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblMed.front"), //bbm
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblMed.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblMed.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblMild.front"),  //bbl
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblMild.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblMild.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblLow.front"), //non
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblLow.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix0.bblLow.mie"))
            );
            // The BilMix0 impulse set is built the same way, with names under BilMix0.
            Data.Add(new AlgorithmBlackboardProperty("FixedDirectionalityBilMix0Impulses", mix0, typeof(DirChainResponses)));

            //mix1
            var mix1 = new DirChainResponses(new ChainResponses(
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblHigh.front"), //bbh
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblHigh.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblHigh.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblMed.front"), //bbm
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblMed.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblMed.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblMild.front"),  //bbl
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblMild.rear"),
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblMild.mie")),

            new ChainResponses(MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblLow.front"), //non
                MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblLow.rear"),
                        MatlabValidatedReadArray("Dir.fd.dirChain.impulses.BilMix1.bblLow.mie"))
                        );
            // The BilMix1 impulse set is built the same way, with names under BilMix1.
            Data.Add(new AlgorithmBlackboardProperty("FixedDirectionalityBilMix1Impulses", mix1, typeof(DirChainResponses)));

            // Optional values: if the name is missing, nothing is added, but a present value must
            // still have exactly 64 elements within the bounds, or it throws. The source name
            // carries no "Dir." prefix.
            ReadAndValidateNoException("FmmFilterDesignFilterWeights", "FmmFilterDesignFilterWeights", 64, 0d, 1d, typeof(Vector));
            ReadAndValidateNoException("FmmFilterDesignTolerances", "FmmFilterDesignTolerances", 64, 0d, 20d, typeof(Vector));

            // Data now holds every property, in reading order.
            return this;
        }

        /// <summary>
        /// Wraps a single exact length in a one-element size list.
        /// </summary>
        private void ReadAndValidate(string name, string propertyName, int arraySize, double min, double max, Type convert)
        {
            ReadAndValidate(name, propertyName, new[] { arraySize }, min, max, convert);
        }

        private void ReadAndValidateNoException(string name, string propertyName, int arraySize, double min, double max, Type convert)
        {
            ReadAndValidateNoException(name, propertyName, new[] { arraySize }, min, max, convert);
        }

        /// <summary>
        /// Enumerable.Range takes a start and a count, so arguments 2 and 5 give the allowed sizes
        /// 2, 3, 4, 5 and 6.
        /// </summary>
        private void ReadAndValidate(string name, string propertyName, int arraySizeMin, int arraySizeMax, double min, double max, Type convert)
        {
            ReadAndValidate(name, propertyName, Enumerable.Range(arraySizeMin, arraySizeMax).ToArray(), min, max, convert);
        }

        /// <summary>
        /// A required value: unlike the NoException variant, absence throws here.
        /// </summary>
        private void ReadAndValidate(string name, string propertyName, int[] arraySize, double min, double max, Type convert)
        {
            var value = ReadAndValidate(name, arraySize, min, max);
            if (value == null)
            {
                throw new PropertyValidationException(
                  "The property " + name + " missing in the import data. Check presence and/or corresponding name in datafile/PC code.  Mistakes are often made with lowercase/uppercase.");
            }

            // Whether the value counts as an array depends only on the last allowed size, not on
            // the length actually read.
            UpdateProperty(value, propertyName, arraySize.Last() > 1, convert);
        }

        /// <summary>
        /// Only absence is tolerated. Wrong length or out-of-range values still throw from the
        /// validating read.
        /// </summary>
        private void ReadAndValidateNoException(string name, string propertyName, int[] arraySize, double min, double max, Type convert)
        {
            var value = ReadAndValidate(name, arraySize, min, max);

            if (value != null)
            {
                UpdateProperty(value, propertyName, arraySize.Last() > 1, convert);
            }
        }

        /// <summary>
        /// Bounds the array by plus and minus the named scale. The validated vector is not kept, so
        /// this overload adds nothing to Data.
        /// </summary>
        private void ReadAndValidate(string arrayName, int[] arraySize, string scaleName)
        {
            var scale = _matlabScript.Read(scaleName);

            var min = -1 * scale;
            var max = 1 * scale;
            ReadAndValidate(arrayName, arraySize, min, max);
        }

        /// <summary>
        /// Wraps a single exact length and returns the validated vector.
        /// </summary>
        private Vector ReadAndValidate(string name, int arraySize, double min, double max)
        {
            return ReadAndValidate(name, new[] { arraySize }, min, max);
        }
        
        /// <summary>
        /// Returns null for a missing name. Otherwise it returns the validated vector or throws
        /// PropertyValidationException on a wrong length or an out-of-range value.
        /// </summary>
        private Vector ReadAndValidate(string name, int[] arraySize, double min, double max)
        {
            // Absence is reported as null so each caller can choose between throwing and skipping.
            if (!_matlabScript.Exists(name))
            {
                return null;
            }

            // If the last allowed size is 1, the value is read as a scalar and wrapped in a
            // one-element vector; otherwise it is read as an array.
            var target = arraySize.Last() > 1 ? _matlabScript.ReadArray(name) : new Vector(1, _matlabScript.Read(name));

            // With a single allowed size, the check is an exact match and gets a simpler message.
            // For example, 3 elements against {2} reports "shall have 2 elements".
            if (arraySize.Count() == 1 && target.Length != arraySize.First())
            {
                throw new PropertyValidationException(string.Format("{0} shall have {1} elements", name, arraySize.First()));
            }

            // With several allowed sizes, the length must be one of them. The list is serialized
            // into the message, so a length of 5 against {2, 4, ..., 20} reports the full list.
            if (!arraySize.Contains(target.Length))
            {
                ValueSerializer serializer = new ValueSerializer.ArraySerializer<int>();
                var size = serializer.Serialize(arraySize);
                throw new PropertyValidationException(name + " shall have elements in range " + size);
            }

            // Both bounds are inclusive. The smallest and largest elements are compared, so one
            // out-of-range element rejects the whole vector.
            if (!(Matlab.min(target) >= min && Matlab.max(target) <= max))
            {
                throw new PropertyValidationException(string.Format("{0} shall be between {1} and {2}", name, min, max));
            }
            else return target;
        }

        /// <summary>
        /// Picks a conversion from the array flag and the target type. Any other combination,
        /// including Vector, stores the vector unchanged.
        /// </summary>
        private void UpdateProperty(Vector value, string propertyName, bool isArray, Type convert)
        {
            // Each element is rounded by Convert.ToInt32, with halves going to the even neighbour:
            // 2.5 becomes 2 and 3.5 becomes 4.
            if (isArray && typeof(int[]) == convert)
            {
                Data.Add(new AlgorithmBlackboardProperty(propertyName, value.Select(Convert.ToInt32).ToArray(),
                    convert));
                return;
            }
            if (isArray && typeof(double[]) == convert)
            {
                Data.Add(new AlgorithmBlackboardProperty(propertyName, value.ToArray(), convert));
                return;
            }
            // The scalar branches use only the first element, which is the single value read for a
            // size of 1.
            if (!isArray && typeof(short) == convert)
            {
                Data.Add(new AlgorithmBlackboardProperty(propertyName, Convert.ToInt16(value[0]), convert));
                return;
            }
            if (!isArray && typeof(int) == convert)
            {
                Data.Add(new AlgorithmBlackboardProperty(propertyName, Convert.ToInt32(value[0]), convert));
                return;
            }
            if (!isArray && typeof(float) == convert)
            {
                Data.Add(new AlgorithmBlackboardProperty(propertyName, Convert.ToSingle(value[0]), convert));
                return;
            }
            if (!isArray && typeof(double) == convert)
            {
                Data.Add(new AlgorithmBlackboardProperty(propertyName, value[0], convert));
                return;
            }
            // Reached for Vector targets and for any type that does not match the array flag, such
            // as typeof(int) with a size list ending above 1.
            Data.Add(new AlgorithmBlackboardProperty(propertyName, value, convert));
        }

        /// <summary>
        /// Used for impulse and coefficient arrays of any length. A missing name always throws,
        /// with no optional path.
        /// </summary>
        private Vector MatlabValidatedReadArray(string name)
        {
            if (!_matlabScript.Exists(name))
            {
                throw new PropertyValidationException(
                    string.Format(
                        "The matlab parameter {0} doesn't exist. Check presence and/or corresponding name in datafile. ",
                        name));
            }
            // No length or range check is applied; the array is returned exactly as the reader
            // gives it.
            return _matlabScript.ReadArray(name);
        }
    }
}
