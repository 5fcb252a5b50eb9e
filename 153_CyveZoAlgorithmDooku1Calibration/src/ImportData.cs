/*
 * Reads directionality calibration parameters from a Matlab script file, checks the element count
 * and value range of each one, and collects the accepted values as named
 * AlgorithmBlackboardProperty entries in the public Data list. LoadFile must run first, because it
 * creates the MatlabScriptReader that every later read goes through. GetImportData then walks a
 * fixed sequence of script names. Each name passes through a chain of ReadAndValidate overloads
 * that read and check a Vector, and UpdateProperty then converts it to the requested type and
 * appends it to Data. The first failing check throws, so Data keeps only the entries appended
 * before that point.
 */
using System;
using System.IO;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1.Calibration
{
    public class ImportData
    {
        /// <summary>
        /// Set by LoadFile and null until then, so calling GetImportData before LoadFile fails on
        /// the first Exists call.
        /// </summary>
        MatlabScriptReader _matlabScript;
        /// <summary>
        /// Only appended to and never cleared here, so each GetImportData call adds its entries
        /// after whatever is already present. Each entry is keyed by the blackboard property name,
        /// which is the second argument of each call, and carries the type passed to
        /// UpdateProperty.
        /// </summary>
        public System.Collections.Generic.List<AlgorithmBlackboardProperty> Data;

        public ImportData()
        {
            Data = new
            System.Collections.Generic.List<AlgorithmBlackboardProperty>();
        }

        /// <summary>
        /// Only the two not-found cases become DirectionalityCalibrationException; any other
        /// exception from opening or parsing the file propagates unchanged. If the constructor
        /// throws, the assignment never happens and _matlabScript keeps its previous value.
        /// </summary>
        internal void LoadFile(string filename)
        {
            try
            {
                _matlabScript = new MatlabScriptReader(filename);
            }
            catch (FileNotFoundException)
            {
                throw new DirectionalityCalibrationException(String.Format("The file <{0}> could not be found.", filename));
            }
            catch (DirectoryNotFoundException)
            {
                // The message quotes the full file name rather than just its directory, since
                // filename is the only path available here.
                throw new DirectionalityCalibrationException(String.Format("The directory <{0}> does not exist", filename));
            }
        }

        /// <summary>
        /// Reads every parameter in a fixed order and returns this same instance, whose Data now
        /// holds the entries. A missing scalar or array parameter throws
        /// PropertyValidationException. The P, B and K coefficient pairs are read through the
        /// Vector-returning overload instead, so such a pair is left out when either half is
        /// missing.
        /// </summary>
        internal ImportData GetImportData()
        {
            // A single value in 0..100, stored as float. Because the allowed size list is {1}, it
            // is read with Read rather than ReadArray.
            ReadAndValidate("Dir.FtrDelayKemar", "RearChannelDelay", 1, 0, 100, typeof(float));

            // Exactly four values in 0..10416.5, each rounded by Convert.ToInt32 into an int[];
            // for example, 2500.5 becomes 2500 and 2501.5 becomes 2502.
            ReadAndValidate("Dir.BandSplitCutOffFrequenciesRange", "DirectionalityBandSplitCutOffFrequency", 4, 0, 10416.5, typeof(int[]));

            FilterCoefficients tempFilterCoefficients = new FilterCoefficients();
            // The Vector-returning overload returns null for a missing name instead of throwing,
            // so a missing A skips the block below. An A present with other than two elements
            // still throws.
            tempFilterCoefficients.A = ReadAndValidate("Dir.PZeroDegreesCancellationFilter.A", 2, -2, 2); //der er en 1 foran!
            // B may have any even length from 2 to 20; a length of 7 throws, and the message lists
            // every allowed size.
            tempFilterCoefficients.B = ReadAndValidate("Dir.PZeroDegreesCancellationFilter.B", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20 }, -2, 2);
            var pCoefficients         = tempFilterCoefficients;
            if (pCoefficients.A != null && pCoefficients.B != null)
            {
                // The stored A is not the two-element vector read from the file but the part
                // selected by slice.init(1, 1, 1). This runs only after both halves have passed
                // their checks.
                pCoefficients.A = pCoefficients.A[slice.init(1, 1, 1)];
                Data.Add(new AlgorithmBlackboardProperty("DirectionalityPCoefficients", pCoefficients, typeof(FilterCoefficients)));
            }

            ReadAndValidate("Dir.PfilterParallelDelay", "DirectionalityPDelay", 1, 1, 20, typeof(int));

            tempFilterCoefficients = new FilterCoefficients();
            // Unlike the P and K pairs, both halves of this filter must have exactly three
            // elements, and A is stored without slicing.
            tempFilterCoefficients.A = ReadAndValidate("Dir.BNoiseReferenceEqualizationFilter.A", 3, -2, 2);
            tempFilterCoefficients.B = ReadAndValidate("Dir.BNoiseReferenceEqualizationFilter.B", 3, -2, 2);
            var bCoefficients        = tempFilterCoefficients;
            if (bCoefficients.A != null && bCoefficients.B != null)
            {
                Data.Add(new AlgorithmBlackboardProperty("DirectionalityBCoefficients", bCoefficients, typeof(FilterCoefficients)));
            }

            tempFilterCoefficients = new FilterCoefficients();
            tempFilterCoefficients.A = ReadAndValidate("Dir.K180DegreesCancellationFilter.A", 2, -2, 2); //der er en 1 foran!
            tempFilterCoefficients.B = ReadAndValidate("Dir.K180DegreesCancellationFilter.B", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20 }, -2, 2);
            var kCoefficients        = tempFilterCoefficients;
            if (kCoefficients.A != null && kCoefficients.B != null)
            {
                kCoefficients.A = kCoefficients.A[slice.init(1, 1, 1)];
                Data.Add(new AlgorithmBlackboardProperty("DirectionalityKCoefficients", kCoefficients, typeof(FilterCoefficients)));
            }

            ReadAndValidate("Dir.KfilterParallelDelay", "DirectionalityKDelay", 1, 1, 20, typeof(int));

            // Stored as the Vector itself, because typeof(Vector) matches none of the conversion
            // branches in UpdateProperty. Any even length from 2 to 32 is accepted.
            ReadAndValidate("Dir.HFirFilterInit",       "DirectionalityHCoefficients", new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, -2, 2, typeof(Vector));

            ReadAndValidate("Dir.HfilterParallelDelay", "DirectionalityHDelay", 1, 1, 32, typeof(int));

            // Exactly four values, each in 0..1, kept as double[]. The minimal and maximal lists
            // are checked independently, so nothing here relates one list's values to the other's.
            ReadAndValidate("Dir.MinimalAdaptationThresholdForABWA", "DirectionalityMinimalAdaptationThresholdForAbwa", 4, 0, 1, typeof(double[]));

            ReadAndValidate("Dir.MaximalAdaptationThresholdForABWA", "DirectionalityMaximalAdaptationThresholdForAbwa", 4, 0, 1, typeof(double[]));

            ReadAndValidate("Dir.UpperAdaptationThreshold", "DirectionalityUpperAdaptationThreshold", 1, 0, 1, typeof(double));

            ReadAndValidate("Dir.iadMaxBassBoostInDbHigh", "DirectionalityMicrophoneNoiseLevelBoost", 1, 0, 100, typeof(double));


            // NEW parameters - pinnaResoration, fixedDirectionality, monitor, focus
            int numberOfCoefficients = 64; // the IE-Tools are generic in some similar structures, so FIR-length of 64 is deducted here. It is actually Matlab that can be generic sometimes. This is not.

            // pinna restoration - Just one structure
            ReadAndValidate("Dir.fd.pinnaRestoration.bblFixed.filters.front.filterNumberOfTaps", "DirectionalityPRfrontFilterNumberOfTaps", 1, 6, 40, typeof(int));
            // Every coefficient vector must have exactly numberOfCoefficients (64) elements in
            // -1..1, whatever tap count is read on the line above. The tap count only has to lie
            // in 6..40 and is never compared with the vector length.
            ReadAndValidate("Dir.fd.pinnaRestoration.bblFixed.filters.front.filterCoefs", "DirectionalityPRfrontFilterCoefficients", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.pinnaRestoration.bblFixed.filters.rear.filterNumberOfTaps", "DirectionalityPRrearFilterNumberOfTaps", 1, 6, 40, typeof(int));
            ReadAndValidate("Dir.fd.pinnaRestoration.bblFixed.filters.rear.filterCoefs", "DirectionalityPRrearFilterCoefficients", numberOfCoefficients, -1, 1, typeof(Vector));
            // These parallel delays may be 0, unlike the P and K delays above, which start at 1.
            ReadAndValidate("Dir.fd.pinnaRestoration.bblFixed.fdParDel", "DirectionalityPRparallelDelay", 1, 0, 20, typeof(int));
            ReadAndValidate("Dir.fd.pinnaRestoration.bblFixed.fdOutputScaling", "DirectionalityPRoutputScaling", 1, 1, 32, typeof(int));

            // FD (untouched)
            ReadAndValidate("Dir.fd.fixedDirectionality.filters.front.filterNumberOfTaps", "DirectionalityFDfrontFilterNumberOfTaps", 1, 6, 40, typeof(int));
            // The front tap count read above is a single value shared by all four level variants
            // (High, Medium, Mild, Low). Each variant has its own 64-element coefficient vector.
            ReadAndValidate("Dir.fd.fixedDirectionality.bblHigh.filters.front.filterCoefs", "DirectionalityFDfrontFilterCoefficientsHighBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.fixedDirectionality.bblMedium.filters.front.filterCoefs", "DirectionalityFDfrontFilterCoefficientsMediumBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.fixedDirectionality.bblMild.filters.front.filterCoefs", "DirectionalityFDfrontFilterCoefficientsMildBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.fixedDirectionality.bblLow.filters.front.filterCoefs", "DirectionalityFDfrontFilterCoefficientsLowBB", numberOfCoefficients, -1, 1, typeof(Vector));

            ReadAndValidate("Dir.fd.fixedDirectionality.filters.rear.filterNumberOfTaps", "DirectionalityFDrearFilterNumberOfTaps", 1, 6, 40, typeof(int));
            ReadAndValidate("Dir.fd.fixedDirectionality.bblHigh.filters.rear.filterCoefs", "DirectionalityFDrearFilterCoefficientsHighBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.fixedDirectionality.bblMedium.filters.rear.filterCoefs", "DirectionalityFDrearFilterCoefficientsMediumBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.fixedDirectionality.bblMild.filters.rear.filterCoefs", "DirectionalityFDrearFilterCoefficientsMildBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.fixedDirectionality.bblLow.filters.rear.filterCoefs", "DirectionalityFDrearFilterCoefficientsLowBB", numberOfCoefficients, -1, 1, typeof(Vector));

            ReadAndValidate("Dir.fd.fixedDirectionality.fdParDel", "DirectionalityFDparallelDelay", 1, 0, 20, typeof(int));
            // Output scaling is read separately for each level, each an integer in 1..32, while
            // the parallel delay above is a single value shared by all levels.
            ReadAndValidate("Dir.fd.fixedDirectionality.bblHigh.fdOutputScaling", "DirectionalityFDoutputScalingHighBB", 1, 1, 32, typeof(int));
            ReadAndValidate("Dir.fd.fixedDirectionality.bblMedium.fdOutputScaling", "DirectionalityFDoutputScalingMediumBB", 1, 1, 32, typeof(int));
            ReadAndValidate("Dir.fd.fixedDirectionality.bblMild.fdOutputScaling", "DirectionalityFDoutputScalingMildBB", 1, 1, 32, typeof(int));
            ReadAndValidate("Dir.fd.fixedDirectionality.bblLow.fdOutputScaling", "DirectionalityFDoutputScalingLowBB", 1, 1, 32, typeof(int));

            // monitor
            ReadAndValidate("Dir.fd.monitorPattern.filters.front.filterNumberOfTaps", "DirectionalityAsymMonitorFrontFilterNumberOfTaps", 1, 6, 40, typeof(int));
            // The monitor pattern repeats the fixed-directionality layout under
            // Dir.fd.monitorPattern: shared tap counts per side, four per-level coefficient
            // vectors per side, one parallel delay and four output scalings.
            ReadAndValidate("Dir.fd.monitorPattern.bblHigh.filters.front.filterCoefs", "DirectionalityAsymMonitorFrontFilterCoefficientsHighBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.monitorPattern.bblMedium.filters.front.filterCoefs", "DirectionalityAsymMonitorFrontFilterCoefficientsMediumBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.monitorPattern.bblMild.filters.front.filterCoefs", "DirectionalityAsymMonitorFrontFilterCoefficientsMildBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.monitorPattern.bblLow.filters.front.filterCoefs", "DirectionalityAsymMonitorFrontFilterCoefficientsLowBB", numberOfCoefficients, -1, 1, typeof(Vector));

            ReadAndValidate("Dir.fd.monitorPattern.filters.rear.filterNumberOfTaps", "DirectionalityAsymMonitorRearFilterNumberOfTaps", 1, 6, 40, typeof(int));
            ReadAndValidate("Dir.fd.monitorPattern.bblHigh.filters.rear.filterCoefs", "DirectionalityAsymMonitorRearFilterCoefficientsHighBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.monitorPattern.bblMedium.filters.rear.filterCoefs", "DirectionalityAsymMonitorRearFilterCoefficientsMediumBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.monitorPattern.bblMild.filters.rear.filterCoefs", "DirectionalityAsymMonitorRearFilterCoefficientsMildBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.monitorPattern.bblLow.filters.rear.filterCoefs", "DirectionalityAsymMonitorRearFilterCoefficientsLowBB", numberOfCoefficients, -1, 1, typeof(Vector));

            ReadAndValidate("Dir.fd.monitorPattern.fdParDel", "DirectionalityAsymMonitorParallelDelay", 1, 0, 20, typeof(int));
            ReadAndValidate("Dir.fd.monitorPattern.bblHigh.fdOutputScaling", "DirectionalityAsymMonitorOutputScalingHighBB", 1, 1, 32, typeof(int));
            ReadAndValidate("Dir.fd.monitorPattern.bblMedium.fdOutputScaling", "DirectionalityAsymMonitorOutputScalingMediumBB", 1, 1, 32, typeof(int));
            ReadAndValidate("Dir.fd.monitorPattern.bblMild.fdOutputScaling", "DirectionalityAsymMonitorOutputScalingMildBB", 1, 1, 32, typeof(int));
            ReadAndValidate("Dir.fd.monitorPattern.bblLow.fdOutputScaling", "DirectionalityAsymMonitorOutputScalingLowBB", 1, 1, 32, typeof(int));

            // focus
            ReadAndValidate("Dir.fd.focusPattern.filters.front.filterNumberOfTaps", "DirectionalityAsymFocusFrontFilterNumberOfTaps", 1, 6, 40, typeof(int));
            // The focus pattern follows the same layout again, under Dir.fd.focusPattern and with
            // its own property names.
            ReadAndValidate("Dir.fd.focusPattern.bblHigh.filters.front.filterCoefs", "DirectionalityAsymFocusFrontFilterCoefficientsHighBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.focusPattern.bblMedium.filters.front.filterCoefs", "DirectionalityAsymFocusFrontFilterCoefficientsMediumBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.focusPattern.bblMild.filters.front.filterCoefs", "DirectionalityAsymFocusFrontFilterCoefficientsMildBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.focusPattern.bblLow.filters.front.filterCoefs", "DirectionalityAsymFocusFrontFilterCoefficientsLowBB", numberOfCoefficients, -1, 1, typeof(Vector));

            ReadAndValidate("Dir.fd.focusPattern.filters.rear.filterNumberOfTaps", "DirectionalityAsymFocusRearFilterNumberOfTaps", 1, 6, 40, typeof(int));
            ReadAndValidate("Dir.fd.focusPattern.bblHigh.filters.rear.filterCoefs", "DirectionalityAsymFocusRearFilterCoefficientsHighBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.focusPattern.bblMedium.filters.rear.filterCoefs", "DirectionalityAsymFocusRearFilterCoefficientsMediumBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.focusPattern.bblMild.filters.rear.filterCoefs", "DirectionalityAsymFocusRearFilterCoefficientsMildBB", numberOfCoefficients, -1, 1, typeof(Vector));
            ReadAndValidate("Dir.fd.focusPattern.bblLow.filters.rear.filterCoefs", "DirectionalityAsymFocusRearFilterCoefficientsLowBB", numberOfCoefficients, -1, 1, typeof(Vector));

            ReadAndValidate("Dir.fd.focusPattern.fdParDel", "DirectionalityAsymFocusParallelDelay", 1, 0, 20, typeof(int));
            ReadAndValidate("Dir.fd.focusPattern.bblHigh.fdOutputScaling", "DirectionalityAsymFocusOutputScalingHighBB", 1, 1, 32, typeof(int));
            ReadAndValidate("Dir.fd.focusPattern.bblMedium.fdOutputScaling", "DirectionalityAsymFocusOutputScalingMediumBB", 1, 1, 32, typeof(int));
            ReadAndValidate("Dir.fd.focusPattern.bblMild.fdOutputScaling", "DirectionalityAsymFocusOutputScalingMildBB", 1, 1, 32, typeof(int));
            ReadAndValidate("Dir.fd.focusPattern.bblLow.fdOutputScaling", "DirectionalityAsymFocusOutputScalingLowBB", 1, 1, 32, typeof(int));

            // DirStnGoToDirThreshold in BMNS
            ReadAndValidate("Dir.bmns.stnGoToDirThldBmnpMarginIndB", "DirectionalityStnGoToDirThreshold", 1, -20, 100, typeof(double));

            // DirNonStnGoToDirThreshold in BMNS
            ReadAndValidate("Dir.bmns.nonstnGoToDirThldBmnpMarginIndB", "DesiredDirectionalityNonStnGoToDirThreshold", 1, -20, 100, typeof(double));

            // DirSteeringFactorAttCntInit in BMNS
            ReadAndValidate("Dir.bmns.steeringFactorAttCntInitInSec", "DirectionalitySteeringFactorAttCntInit", 1, 0, 10, typeof(double));

            // DirNonStnDoNotGoToDirCntInit in BMNS
            ReadAndValidate("Dir.bmns.nonStnDoNotGoToDirCntInitInSec", "DirectionalityNonStnDoNotGoToDirCntInit", 1, 0, 10, typeof(double));

            // DirSteeringFactorMinTcAttStnIncr in BMNS
            ReadAndValidate("Dir.bmns.steeringFactorMinTcAttStnInSec", "DirectionalitySteeringFactorMinTcAttStnIncr", 1, 0, 10, typeof(double));

            // DirSteeringFactorMinTcAttNonStnIncr in BMNS
            ReadAndValidate("Dir.bmns.steeringFactorMinTcAttNonStnInSec", "DirectionalitySteeringFactorMinTcAttNonStnIncr", 1, 0, 30, typeof(double));

            // DirSteeringFactorMinTcRelIncr in BMNS
            ReadAndValidate("Dir.bmns.steeringFactorMinTcRelInSec", "DirectionalitySteeringFactorMinTcRelIncr", 1, 0, 30, typeof(double));

            // DirMicrophoneNoiseLevelBoost in BMNS
            ReadAndValidate("Dir.bmns.pinnaRestoration.bblFixed.micNoiseLevelBoostInDb", "DirectionalityPRMicrophoneNoiseLevelBoost", 1, -96, 130, typeof(double));
            // Noise level boosts accept -96..130 and are stored as double. Pinna restoration has
            // one fixed value, and each of the three patterns has one value per level.
            ReadAndValidate("Dir.bmns.fixedDirectionality.bblHigh.micNoiseLevelBoostInDb", "DirectionalityFDMicrophoneNoiseLevelBoostHighBB", 1, -96, 130, typeof(double));
            ReadAndValidate("Dir.bmns.fixedDirectionality.bblMedium.micNoiseLevelBoostInDb", "DirectionalityFDMicrophoneNoiseLevelBoostMediumBB", 1, -96, 130, typeof(double));
            ReadAndValidate("Dir.bmns.fixedDirectionality.bblMild.micNoiseLevelBoostInDb", "DirectionalityFDMicrophoneNoiseLevelBoostMildBB", 1, -96, 130, typeof(double));
            ReadAndValidate("Dir.bmns.fixedDirectionality.bblLow.micNoiseLevelBoostInDb", "DirectionalityFDMicrophoneNoiseLevelBoostLowBB", 1, -96, 130, typeof(double));
            ReadAndValidate("Dir.bmns.monitorPattern.bblHigh.micNoiseLevelBoostInDb", "DirectionalityAsymMonitorMicrophoneNoiseLevelBoostHighBB", 1, -96, 130, typeof(double));
            ReadAndValidate("Dir.bmns.monitorPattern.bblMedium.micNoiseLevelBoostInDb", "DirectionalityAsymMonitorMicrophoneNoiseLevelBoostMediumBB", 1, -96, 130, typeof(double));
            ReadAndValidate("Dir.bmns.monitorPattern.bblMild.micNoiseLevelBoostInDb", "DirectionalityAsymMonitorMicrophoneNoiseLevelBoostMildBB", 1, -96, 130, typeof(double));
            ReadAndValidate("Dir.bmns.monitorPattern.bblLow.micNoiseLevelBoostInDb", "DirectionalityAsymMonitorMicrophoneNoiseLevelBoostLowBB", 1, -96, 130, typeof(double));
            ReadAndValidate("Dir.bmns.focusPattern.bblHigh.micNoiseLevelBoostInDb", "DirectionalityAsymFocusMicrophoneNoiseLevelBoostHighBB", 1, -96, 130, typeof(double));
            ReadAndValidate("Dir.bmns.focusPattern.bblMedium.micNoiseLevelBoostInDb", "DirectionalityAsymFocusMicrophoneNoiseLevelBoostMediumBB", 1, -96, 130, typeof(double));
            ReadAndValidate("Dir.bmns.focusPattern.bblMild.micNoiseLevelBoostInDb", "DirectionalityAsymFocusMicrophoneNoiseLevelBoostMildBB", 1, -96, 130, typeof(double));
            ReadAndValidate("Dir.bmns.focusPattern.bblLow.micNoiseLevelBoostInDb", "DirectionalityAsymFocusMicrophoneNoiseLevelBoostLowBB", 1, -96, 130, typeof(double));

            // Returning this lets a caller use the result of GetImportData directly as the loaded
            // object, with its filled Data.
            return this;
        }

        /// <summary>
        /// Single-size convenience overload that wraps the one allowed element count in a one-entry
        /// list.
        /// </summary>
        void ReadAndValidate(string name, string propertyName, int arraySize, double min, double max, Type convert)
        {
            ReadAndValidate(name, propertyName, new[] { arraySize }, min, max, convert);
        }

        void ReadAndValidate(string name, string propertyName, int arraySizeMin, int arraySizeMax, double min, double max, Type convert)
        {
            ReadAndValidate(name, propertyName, Enumerable.Range(arraySizeMin, arraySizeMax).ToArray(), min, max, convert);
        }

        /// <summary>
        /// Reads and checks the named entry and throws if the name is absent. It chooses array or
        /// scalar handling from the last entry of arraySize, not from the length actually read.
        /// </summary>
        void ReadAndValidate(string name, string propertyName, int[] arraySize, double min, double max, Type convert)
        {
            Vector parameters = ReadAndValidate(name, arraySize, min, max);

            // Only an absent name arrives here as null, because size and range failures have
            // already thrown inside the Vector overload.
            if (parameters == null)
            {
                throw new PropertyValidationException("The property " + name + " missing in the" + " import data. Check presence and/or corresponding name in datafile/PC code.  Mistakes are often made with lowercase/uppercase.");
            }

            // isArray is true when the last allowed size is above 1, as in {4} or {2, 4, ..., 32};
            // with {1} the value is handled as a scalar.
            UpdateProperty(parameters, propertyName, arraySize.Last() > 1, convert);
        }

        Vector ReadAndValidate(string name, int arraySize, double min, double max)
        {
            return ReadAndValidate(name, new[] { arraySize }, min, max);
        }

        /// <summary>
        /// Returns null only when the name is absent from the script; otherwise it returns the
        /// checked vector or throws PropertyValidationException.
        /// </summary>
        Vector ReadAndValidate(string name, int[] arraySize, double min, double max)
        {
            if (!_matlabScript.Exists(name))
            {
                return null;
            }
            // When the last allowed size is above 1, the entry is read with ReadArray. Otherwise a
            // single value is read with Read and wrapped in a Vector.
            Vector parameters = arraySize.Last() > 1 ? _matlabScript.ReadArray(name) : new Vector(1, _matlabScript.Read(name));
            // With one allowed size, this check gives the exact "shall have N elements" message.
            // With several sizes, the check below reports the whole list instead.
            if (arraySize.Count() == 1 && parameters.Length != arraySize.First())
            {
                throw new PropertyValidationException(String.Format("{0} shall have {1} elements", name, arraySize.First()));
            }
            // For a list such as {2, 4, ..., 20}, a length of 3 or 22 fails here, and the message
            // shows the list serialized by ArraySerializer.
            if (!arraySize.Contains(parameters.Length))
            {
                string arrayRange = new ValueSerializer.ArraySerializer<int>().Serialize(arraySize);
                throw new PropertyValidationException(name + " shall have elements in range " + arrayRange );
            }
            // The bounds are inclusive and apply to every element through the vector's minimum and
            // maximum. For example, with -2..2 a B of {0.5, 2.0} passes, while {0.5, 2.01} throws.
            if (!(Matlab.min(parameters) >= min && Matlab.max(parameters) <= max))
            {
                throw new PropertyValidationException(String.Format("{0} shall be between {1} and {2}", name, min, max));
            }
            return parameters;
        }

        /// <summary>
        /// Chooses the stored value from isArray and convert. Combinations without a branch of
        /// their own, such as typeof(Vector), fall through to storing the Vector unchanged under
        /// the given type.
        /// </summary>
        void UpdateProperty(Vector value, string propertyName, bool isArray, Type convert)
        {
            if (isArray && typeof(int[]) == convert)
            {
                // Convert.ToInt32 rounds each element to the nearest integer, with ties going to
                // the even one, instead of truncating; for example, 10416.5 becomes 10416.
                Data.Add(new AlgorithmBlackboardProperty(propertyName, value.Select(Convert.ToInt32).ToArray(), convert));
            }
            else if (isArray && typeof(double[]) == convert)
            {
                Data.Add(new AlgorithmBlackboardProperty(propertyName, value.ToArray(), convert));
            }
            else if (!isArray && typeof(int) == convert)
            {
                // Scalar integers use the same rounding, so a delay of 3.5 in the file is stored
                // as 4, and 2.5 as 2.
                Data.Add(new AlgorithmBlackboardProperty(propertyName, Convert.ToInt32(value[0]), convert));
            }
            else if (!isArray && typeof(float) == convert)
            {
                Data.Add(new AlgorithmBlackboardProperty(propertyName, Convert.ToSingle(value[0]), convert));
            }
            else if (!isArray && typeof(double) == convert)
            {
                Data.Add(new AlgorithmBlackboardProperty(propertyName, value[0], convert));
            }
            else
            {
                Data.Add(new AlgorithmBlackboardProperty(propertyName, value, convert));
            }
        }
    }
}
