namespace CyveZo.Algorithm.Dooku1
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using CyveZo.Algorithm.Core;
    using CyveZo.Algorithm.Dooku1.Afgc.Initialization;
    using CyveZo.Algorithm.Dooku1.Platform.Common.DenseLayer;
    using CyveZo.Algorithm.Dooku1.Warp;
    using CyveZo.Numeric.FrequencyTransformation.Warp;
    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.Numeric;
    using CyveZo.Ratatosk.Product;
    using CyveZo.Ratatosk.Product.DsfInterface.Commands.SpecialCommands;
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.Transformations;

    /// <summary>
    /// Component performing the frequency lowering adjustments of Faroe
    /// </summary>
    [ModelDataProperties("FreqLow.Kneepoint", "FrequencyLoweringTempoSearchWindowLength", "FrequencyLoweringMode", "FreqLow.Level", "FrequencyLoweringCompression", "DeviceCalibrationSetup", "FrequencyLoweringPhsrotTargetFreqShift", "FrequencyLoweringMode")]
    [Property("FrequencyLoweringResampleTransferFunction", typeof(double[]), Description = "Transfer function of current resample module [gain]")]
    [Property(
        name: "FrequencyLoweringActualBandsplitTable",
        domain: typeof(Pair<string, short>[]),
        CustomSerializerType = typeof(PairSerializer<string, short>),
        DefaultValue = "{(1000;1021),(1250;1275),(1500;1527),(1750;1779),(2000;2031),(2250;2282),(2500;2529),(2750;2778),(3000;3025),(3250;3269),(3500;3511),(3750;3752),(4000;3991),(4250;4230),(4500;4464),(4750;4698),(5000;4932),(5250;5161),(5500;5390),(5750;5616),(6000;5843),(6250;6064),(6500;6285),(6750;6506),(7000;6725),(7250;6941),(7500;7155),(7750;7369),(8000;7582),(8250;7793),(8500;8002),(8750;8210),(9000;8419),(9250;8625),(9500;8831),(9750;9037),(10000;9240)}",
        Description = "Pre-calculated actual fixed point bandsplit frequency table")]
    [Property("FrequencyLoweringPhsrotActualFreqShift", typeof(System.Int16), MinValue = (short)10, MaxValue = (short)10000, DefaultValue = (short)1000, Description = "Actual applied frequency shift [Hz]")]
    [Property("DesiredFrequencyLoweringCompressionMode", typeof(string), DefaultValue = "0.7500", Description = "Desired compression mode value")]
    [Property("ActualFrequencyLoweringCompressionMode", typeof(string), Description = "Actual compression mode value")]
    [Property("FrequencyLoweringBandwidthAccepted", typeof(bool), DefaultValue = true, Description = "It is only allowed to enable frequency lowering in high bandwidth")]
    [Property("FrequencyLoweringCorrectedHandles", typeof(int), DefaultValue = 4, Description = "Maximum number of frequency handles corrected by Frequency lowering")]
    [Property("FrequencyLoweringCorrectedBands", typeof(int), DefaultValue = 8, Description = "Maximum number of frequency bands corrected by Frequency lowering")]
    [Property("FrequencyLoweringCorrectedBandsSyscal", typeof(int), DefaultValue = 9, Description = "Maximum number of frequency bands in system calibration corrected by Frequency lowering")]
    [Property("FrequencyLoweringSystemCalibration", typeof(Vector), Description = "Frequency lowering corrected system calibration")]
    [Property("FrequencyLoweringMaximumSoftGain", typeof(double[]), Description = "Frequency lowering corrected maximum soft gain")]
    [Property("FrequencyLoweringMaximumLoudGain", typeof(double[]), Description = "Frequency lowering corrected maximum loud gain")]
    [Property("FrequencyLoweringMaximumAGCOKneePoints", typeof(double[]), Description = "Frequency lowering corrected maximum AGCO kneepoints")]
    [Property("FrequencyLoweringAdaptiveAGCOReductionLimitRuntime", typeof(MathNet.Numerics.LinearAlgebra.Vector), Description = "Frequency lowering corrected Adaptive AGCO reduction in dB")]
    [Property("FrequencyLoweringInitialCompressorGain", typeof(Matrix), CustomSerializerType = typeof(MatrixSerializer), Description = "Frequency lowering corrected initial compressor gain [dB]")]
    [Property("FrequencyLoweringInitialCompressionKneePoints", typeof(MathNet.Numerics.LinearAlgebra.Vector), CustomSerializerType = typeof(VectorSerializer), Description = "Frequency lowering corrected initial knee points [dBSPL]")]
    [Property("FrequencyLoweringTargetCompressorGain", typeof(Matrix), CustomSerializerType = typeof(MatrixSerializer), Description = "Frequency lowering corrected target compressor gain [dB]")]
    [Property("FrequencyLoweringTargetCompressionKneePoints", typeof(MathNet.Numerics.LinearAlgebra.Vector), CustomSerializerType = typeof(VectorSerializer), Description = "Frequency lowering corrected target knee points [dBSPL]")]
    [Property("FrequencyLoweringOutputCompressionKneePoints", typeof(MathNet.Numerics.LinearAlgebra.Vector), CustomSerializerType = typeof(VectorSerializer), Description = "Frequency lowering corrected output knee points [dBSPL]")]
    [Property("FrequencyLoweringHilbertTransformMinFreq", typeof(System.Int16), MinValue = (short)100, MaxValue = (short)1000, DefaultValue = (short)900, FromConfiguration = true, Description = "Minimum allowed frequency for Hilbert transformer [Hz]")]
    [Property("FrequencyLoweringResampleCoeffFirSym5", typeof(MathNet.Numerics.LinearAlgebra.Vector), CustomSerializerType = typeof(VectorSerializer), DefaultValue = "{653545,5006616,2728447}", FromConfiguration = true, Description = "Resample filter coefficients for the second upsample filter")]
    [Property("FrequencyLoweringResampleCoeffFir11", typeof(MathNet.Numerics.LinearAlgebra.Vector), CustomSerializerType = typeof(VectorSerializer), DefaultValue = "{669955,2469786,5371046,7607121,7457884,4636863,1056224,-1076165,-1274122,-466642,28425,138448}", FromConfiguration = true, Description = "Resample zero filter coefficients for first upsample filter")]
    [Property("FrequencyLoweringResampleCoeffTwoPoles", typeof(MathNet.Numerics.LinearAlgebra.Vector), CustomSerializerType = typeof(VectorSerializer), DefaultValue = "{-2696107,7448559}", FromConfiguration = true, Description = "Resample pole filter coefficients for first upsample filter")]
    [Property("FrequencyLoweringCompressionUpSampleTable", typeof(Pair<string, short>[]), CustomSerializerType = typeof(PairSerializer<string, short>), FromConfiguration = true, DefaultValue = "{(0.7500;4),(0.5000;2)}", Description = "Table with up-sample values for compression factors")]
    [Property("FrequencyLoweringCompressionDnSampleTable", typeof(Pair<string, short>[]), CustomSerializerType = typeof(PairSerializer<string, short>), FromConfiguration = true, DefaultValue = "{(0.7500;3),(0.5000;1)}", Description = "Table with down-sample values for compression factors")]
    [Property("FrequencyLoweringLevels", typeof(FreqLowLevel[]), CustomSerializerType = typeof(FreqLowLevelSerializer), FromConfiguration = true, DefaultValue = "{1:5000;1.33, 2:4000;1.33, 3:4000;2, 4:3500;2, 5:3000;2, 6:2500;2, 7:2250;2, 8:2000;2}", Description = "Table to define possible FrequencyLowering Levels with format: Frequency Lowering Level:Frequency Compression Kneepoint;Frequency Compression Ratio")]
    [Property("FrequencyLoweringPossibleKneepoints", typeof(string[]), FromConfiguration = true, DefaultValue = "{2000, 2250, 2500, 2750, 3000, 3250, 3500, 3750, 4000, 4250, 4500, 4750, 5000, 5250, 5500, 5750, 6000, 6250, 6500, 6750, 7000, 7250, 7500, 7750, 8000}", Description = "String to define allowed Frequency Compression Kneepoints")]
    [Property("FrequencyLoweringPossibleCompressionRatios", typeof(string[]), FromConfiguration = true, DefaultValue = "{1.33, 2}", Description = "String to define allowed Frequency Compression Ratios")]
    [Property("FreqLow.CompressionRatio", typeof(string), DefaultValue = "1.33", IsVisibleOn = "SoundProcessing", Description = "Frequency Compression Ratio")]
    [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Scope = "module", Target = "CyveZo.Algorithm.Dooku1.FrequencyLowering", Justification = "Stryke naming conventions.")]
    [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Scope = "module", Justification = "Avoid run-time serializer issues")]
    public class FrequencyLowering : BlackboardComponent
    {
        /// <summary>
        /// The Frequency Lowering Level mode values
        /// </summary>
        private static readonly string[] FrequencyLoweringLevelMode = { "Off", "1", "2", "3", "4", "5", "6", "7", "8" };

        #region Data Type definitions

        /// <summary>
        /// PHSROT setup variables
        /// </summary>
        public class PhsrotSetupVariables
        {
            /// <summary>
            /// Gets or sets number of internal loops
            /// </summary>
            public short NLoop
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets number of samples rotated on same buffer
            /// </summary>
            public short NHold
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets phase increment per sample
            /// </summary>
            public short Inc
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets achieved frequency shift in Hz
            /// </summary>
            public short ActualFreqShift
            {
                get;
                set;
            }
        }
        #endregion

        #region Validators

        /// <summary>
        /// Check allowed Frequency Lowering Levels and Kneepoints and Ratios for valid configuration
        /// </summary>
        /// <param name="frequencyLoweringLevels">The Frequency Lowering Levels property</param>
        /// <param name="frequencyLoweringPossibleKneepoints">The Frequency Lowering Possible Kneepoints property</param>
        /// <param name="frequencyLoweringPossibleCompressionRatios">The Frequency Lowering Possible Compression Ratios property</param>
        [PropertyValidator("FrequencyLoweringLevels", "FrequencyLoweringPossibleKneepoints", "FrequencyLoweringPossibleCompressionRatios")]
        public static void ValidateFrequencyLoweringLevels(FreqLowLevel[] frequencyLoweringLevels, string[] frequencyLoweringPossibleKneepoints, string[] frequencyLoweringPossibleCompressionRatios)
        {
            //// check array length is 8
            var levels = frequencyLoweringLevels.Select(symbol => symbol.Level).ToArray();
            // Level strings must be "1" to "8" in order. That matches the non-Off entries of
            // FrequencyLoweringLevelMode, which the level domain offers.
            if (levels.Length != 8)
            {
                throw new PropertyValidationException("FrequencyLowering: There should be 8 Frequency Lowering Levels in FrequencyLoweringLevels");
            }

            //// check that levels are integers in increasing order
            if (levels.Where((t, i) => !(Convert.ToInt32(levels.ElementAt(i)) == (i + 1))).Any())
            {
                throw new PropertyValidationException("FrequencyLowering: The Frequency Lowering Levels in FrequencyLoweringLevels should be increasing integers");
            }

            foreach (var level in frequencyLoweringLevels)
            {
                //// check that all kneepoints are defined in the ValueDomain
                if (!frequencyLoweringPossibleKneepoints.Contains(level.Kneepoint.ToString(CultureInfo.InvariantCulture)))
                {
                    throw new PropertyValidationException("FrequencyLowering: FrequencyLoweringLevels is using an illegal value for the Frequency Compression Kneepoint");
                }
                //// check that all ratios are defined in the ValueDomain
                if (!frequencyLoweringPossibleCompressionRatios.Contains(level.CompressionRatio))
                {
                    throw new PropertyValidationException("FrequencyLowering: FrequencyLoweringLevels is using an illegal value for the Frequency Compression Ratio");
                }
            }
        }

        /// <summary>
        /// Check allowed values for resample coefficients
        /// </summary>
        /// <param name="frequencyLoweringResampleCoeffFir11">The Frequency Lowering Resample Coefficents Fir11 property</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringResampleCoeffFir11", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringResampleCoeffFir11")]
        public static void ValidateResampleCoeffFir11(Vector frequencyLoweringResampleCoeffFir11)
        {
            //// resample coefficients FIR11 must be in 24bit range (representable by 32-bit)
            if (frequencyLoweringResampleCoeffFir11.Any(s => s > 8388607 || s < -8388608))
            {
                throw new PropertyValidationException("FrequencyLowering: FrequencyLoweringResampleCoeffFir11 is not in range of 24 bit");
            }

            //// Length must be 12 for FIR 11 (last zero is ignored)
            if (frequencyLoweringResampleCoeffFir11.Length != 12)
            {
                throw new PropertyValidationException("FrequencyLowering: FrequencyLoweringResampleCoeffFir11 does not have length 12");
            }
        }

        /// <summary>
        /// Check allowed values for resample coefficients
        /// </summary>
        /// <param name="frequencyLoweringResampleCoeffTwoPoles">The Frequency Lowering Resample Coefficents Two Poles property</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringResampleCoeffTwoPoles", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringResampleCoeffTwoPoles")]
        public static void ValidateResampleCoeffTwoPoles(Vector frequencyLoweringResampleCoeffTwoPoles)
        {
            //// resample coefficients two poles must be in 24bit range (representable by 32-bit)
            if (frequencyLoweringResampleCoeffTwoPoles.Any(s => s > 8388607 || s < -8388608))
            {
                throw new PropertyValidationException("FrequencyLowering: ValidateResampleCoeffTwoPoles is not in range of 24 bit");
            }

            //// Length must 2
            if (frequencyLoweringResampleCoeffTwoPoles.Length != 2)
            {
                throw new PropertyValidationException("FrequencyLowering: frequencyLoweringResampleCoeffTwoPoles does not have length 2");
            }
        }

        /// <summary>
        /// Check allowed values for resample coefficients
        /// </summary>
        /// <param name="frequencyLoweringResampleCoeffFirSym5">The Frequency Lowering Resample Coefficents Symmetric FIR5 property</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringResampleCoeffFirSym5", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringResampleCoeffFirSym5")]
        public static void ValidateResampleCoeffFirSym5(Vector frequencyLoweringResampleCoeffFirSym5)
        {
            //// test resample coefficients FIRsym5 is in 24bit range (representable by 32-bit)
            if (frequencyLoweringResampleCoeffFirSym5.Any(s => s > 8388607 || s < -8388608))
            {
                throw new PropertyValidationException("FrequencyLowering: frequencyLoweringResampleCoeffFirSym5 is not in range of 24 bit");
            }

            //// Length must be 3 for FIR SYM 5
            if (frequencyLoweringResampleCoeffFirSym5.Length != 3)
            {
                throw new PropertyValidationException("FrequencyLowering: FrequencyLoweringResampleCoeffFirSym5 does not have length 3");
            }
        }

        /// <summary>
        /// Check allowed values for selection table between compress factor and up-sample values
        /// </summary>
        /// <param name="frequencyLoweringCompressionUpSampleTable">The Frequency Lowering Compression Up Sample Table property</param>
        /// <param name="frequencyLoweringCompressionDnSampleTable">The Frequency Lowering Compression Down Sample Table property</param>
        /// <param name="frequencyLoweringPossibleCompressionRatios">The Frequency Lowering Possible Ratios property</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringCompressionUpSampleTable", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringCompressionUpSampleTable", "FrequencyLoweringCompressionDnSampleTable", "FrequencyLoweringPossibleCompressionRatios")]
        public static void ValidateCompressionUpSampleTable(Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, string[] frequencyLoweringPossibleCompressionRatios)
        {
            //// find all allowed compression factors
            var compressionFactors = frequencyLoweringPossibleCompressionRatios.Select(s => Convert.ToDouble(s, CultureInfo.InvariantCulture)).ToArray().Select(d => Math.Round(100 / d) / 100).ToArray().Select(d => d.ToString("F4", CultureInfo.InvariantCulture)).ToArray();
            foreach (var up in frequencyLoweringCompressionUpSampleTable)
            {
                //// test that FrequencyLoweringCompressionUpSampleTable is using Compression Factors allowed
                if (!compressionFactors.Any(item => string.CompareOrdinal(item, up.First) == 0))
                {
                    throw new PropertyValidationException("FrequencyLowering: Illegal Compression Factor specified in CompressionUpSampleTable");
                }

                //// Up-sampling factor must be either 2 or 4
                if (!up.Second.Equals(2) && !up.Second.Equals(4))
                {
                    throw new PropertyValidationException("FrequencyLowering: Illegal up sample value specified in FrequencyLoweringCompressionUpSampleTable");
                }
                else
                {
                    //// find down sample values combined up sample value of current entry in the table
                    var downSampleTableMatchingRatio = frequencyLoweringCompressionDnSampleTable.Where(symbol => symbol.First == up.First).Select(symbol => symbol.Second).ToArray();

                    //// if any matching up-sample factors are found in the table, test that up-sample and down-sample combined as a ratio equal the Compression Ratio
                    //// the case that no matching up-sample factors are found in the table, will be tested at environment level
                    if (downSampleTableMatchingRatio.Length != 0 && !FractionDataComparasionHelper.AlmostEqual(Convert.ToDouble(up.First, CultureInfo.InvariantCulture), downSampleTableMatchingRatio.First() / (double)up.Second))
                    {
                        throw new PropertyValidationException("FrequencyLowering: Up sample value specified in FrequencyLoweringCompressionUpSampleTable together with matching down sample value specified in FrequencyLoweringCompressionDnSampleTable does not result in Compression Factor specified");
                    }
                }
            }
        }

        /// <summary>
        /// Check allowed values for selection table between compress factor and down-sample values
        /// </summary>
        /// <param name="frequencyLoweringCompressionDnSampleTable">The Frequency Lowering Compression Down Sample Table property</param>
        /// <param name="frequencyLoweringCompressionUpSampleTable">The Frequency Lowering Compression Up Sample Table property</param>
        /// <param name="frequencyLoweringPossibleCompressionRatios">The Frequency Lowering Possible Ratios property</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringCompressionDnSampleTable", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringCompressionDnSampleTable", "FrequencyLoweringCompressionUpSampleTable", "FrequencyLoweringPossibleCompressionRatios")]
        public static void ValidateCompressionDnSampleTable(Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, string[] frequencyLoweringPossibleCompressionRatios)
        {
            //// find all allowed compression factors
            var compressionFactors = frequencyLoweringPossibleCompressionRatios.Select(s => Convert.ToDouble(s, CultureInfo.InvariantCulture)).ToArray().Select(d => Math.Round(100 / d) / 100).ToArray().Select(d => d.ToString("F4", CultureInfo.InvariantCulture)).ToArray();
            foreach (var dn in frequencyLoweringCompressionDnSampleTable)
            {
                //// test that FrequencyLoweringCompressionDnSampleTable is using Compression Factors allowed
                if (!compressionFactors.Any(item => string.CompareOrdinal(item, dn.First) == 0))
                {
                    throw new PropertyValidationException("FrequencyLowering: Illegal Compression Factor specified in FrequencyLoweringCompressionDnSampleTable");
                }

                //// Down-sampling factor must be either 1 or 3
                if (!dn.Second.Equals(1) && !dn.Second.Equals(3))
                {
                    throw new PropertyValidationException("FrequencyLowering: Illegal down sample value specified in FrequencyLoweringCompressionDnSampleTable");
                }
                else
                {
                    //// find up sample values combined with down sample value of current entry in the table
                    var upSampleTableMatchingRatio = frequencyLoweringCompressionUpSampleTable.Where(symbol => symbol.First == dn.First).Select(symbol => symbol.Second).ToArray();

                    //// if any matching up-sample factors are found in the table, test that up-sample and down-sample combined as a ratio equal the Compression Ratio
                    //// the case that no matching up-sample factors are found in the table, will be tested at environment level
                    if (upSampleTableMatchingRatio.Length != 0 && !FractionDataComparasionHelper.AlmostEqual(Convert.ToDouble(dn.First, CultureInfo.InvariantCulture), dn.Second / (double)upSampleTableMatchingRatio.First()))
                    {
                        throw new PropertyValidationException("FrequencyLowering: Down sample value specified in FrequencyLoweringCompressionDnSampleTable together with matching up sample value specified in FrequencyLoweringCompressionUpSampleTable does not result in Compression Factor specified");
                    }
                }
            }
        }

        /// <summary>
        /// Test that the requested frequency sample is accurately achievable by PHSROT algorithm
        /// </summary>
        /// <param name="frequencyLoweringPhsrotActualFreqShift">The Frequency Lowering Phsrot Actual Frequency Shift property</param>
        /// <param name="sampleRate">The Sample Rate property</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringPhsrotActualFreqShift", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringPhsrotActualFreqShift", "SampleRate")]
        public static void ValidatePhsrotActualFreqShift(short frequencyLoweringPhsrotActualFreqShift, int sampleRate)
        {
            // Shifts above one sixth of the sample rate are rejected. Example: 20833 Hz allows at
            // most about 3472 Hz.
            double maxFrequencyShift = (1 / 6.0) * sampleRate;

            if (frequencyLoweringPhsrotActualFreqShift > maxFrequencyShift)
            {
                throw new PropertyValidationException("FrequencyLowering: Requested frequency shift not allowed for current phase rotation implementation");
            }
        }

        /// <summary>
        /// Test finder length fits in the blackboard
        /// </summary>
        /// <param name="frequencyLoweringSystemCalibration">The Frequency Lowering System Calibration</param>
        /// <param name="frequencyLoweringCorrectedBandsSyscal">The Frequency Lowering Corrected Bands Syscal property</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringSystemCalibration", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringSystemCalibration", "FrequencyLoweringCorrectedBandsSyscal")]
        public static void ValidateSystemCalibration(Vector frequencyLoweringSystemCalibration, int frequencyLoweringCorrectedBandsSyscal)
        {
            int n = frequencyLoweringSystemCalibration.Length;
            // Only the last frequencyLoweringCorrectedBandsSyscal entries may be nonzero. Example:
            // 17 bands with 9 corrected leaves indices 0 to 7 required to be about zero.
            int startOffset = n - frequencyLoweringCorrectedBandsSyscal;
            for (int i = 0; i < n; ++i)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringSystemCalibration[i], 0) && i < startOffset)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedBandsSyscal are corrected in FrequencyLoweringSystemCalibration compared to SystemCalibration");
                }
            }
        }

        /// <summary>
        /// Test finder length fits in the blackboard
        /// </summary>
        /// <param name="frequencyLoweringMaximumSoftGain">The Frequency Lowering Maximum Soft Gain</param>
        /// <param name="calibrations">The Calibrations</param>
        /// <param name="frequencyLoweringCorrectedHandles">The Frequency Lowering Corrected Handles</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringMaximumSoftGain", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringMaximumSoftGain", "Calibrations", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateMaximumSoftGain(double[] frequencyLoweringMaximumSoftGain, Calibration calibrations, int frequencyLoweringCorrectedHandles)
        {
            // Without a valid calibration there is no reference to compare against, so the check
            // is skipped.
            if (!CalibrationExt.IsValid(calibrations))
            {
                return;
            }

            var originalFLMaximumSoftGain = CalibrationExt.MaximumSoftGain(calibrations, frequencyLoweringMaximumSoftGain.Length);

            int n = frequencyLoweringMaximumSoftGain.Length;
            // Only the top frequencyLoweringCorrectedHandles handles may differ from the
            // calibration values. Example: 12 handles with 4 corrected means indices 0 to 7 must
            // match.
            int startOffset = n - frequencyLoweringCorrectedHandles;

            for (int i = 0; i < n; ++i)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringMaximumSoftGain[i], originalFLMaximumSoftGain[i]) && i < startOffset)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringMaximumSoftGain compared to MaximumSoftGain");
                }
            }
        }

        /// <summary>
        /// Test finder length fits in the blackboard
        /// </summary>
        /// <param name="frequencyLoweringMaximumLoudGain">The Frequency Lowering Maximum Loud Gain</param>
        /// <param name="calibrations">The Calibrations</param>
        /// <param name="frequencyLoweringCorrectedHandles">The Frequency Lowering Corrected Handles</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringMaximumLoudGain", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringMaximumLoudGain", "Calibrations", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateMaximumLoudGain(double[] frequencyLoweringMaximumLoudGain, Calibration calibrations, int frequencyLoweringCorrectedHandles)
        {
            if (!CalibrationExt.IsValid(calibrations))
            {
                return;
            }

            var originalFLMaximumLoudGain = CalibrationExt.MaximumLoudGain(calibrations, frequencyLoweringMaximumLoudGain.Length);

            int n = frequencyLoweringMaximumLoudGain.Length;
            int startOffset = n - frequencyLoweringCorrectedHandles;

            for (int i = 0; i < n; ++i)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringMaximumLoudGain[i], originalFLMaximumLoudGain[i]) && i < startOffset)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringMaximumLoudGain compared to MaximumLoudGain");
                }
            }
        }

        /// <summary>
        /// Test finder length fits in the blackboard
        /// </summary>
        /// <param name="frequencyLoweringMaximumAGCOKneePoints">The Frequency Lowering Maximum AGCO KneePoints</param>
        /// <param name="calibrations">The Calibrations</param>
        /// <param name="frequencyLoweringCorrectedHandles">The Frequency Lowering Corrected Handles</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringMaximumAGCOKneePoints", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringMaximumAGCOKneePoints", "Calibrations", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateMaximumAgcoKneePoints(double[] frequencyLoweringMaximumAGCOKneePoints, Calibration calibrations, int frequencyLoweringCorrectedHandles)
        {
            if (!CalibrationExt.IsValid(calibrations))
            {
                return;
            }

            var originalFLMaximumAGCOKneePoints = CalibrationExt.MaximumAGCOKneePoints(calibrations, frequencyLoweringMaximumAGCOKneePoints.Length);

            int n = frequencyLoweringMaximumAGCOKneePoints.Length;
            int startOffset = n - frequencyLoweringCorrectedHandles;

            for (int i = 0; i < n; ++i)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringMaximumAGCOKneePoints[i], originalFLMaximumAGCOKneePoints[i]) && i < startOffset)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringMaximumAGCOKneePoints compared to MaximumAGCOKneePoints");
                }
            }
        }

        /// <summary>
        /// Test finder length fits in the blackboard
        /// </summary>
        /// <param name="frequencyLoweringInitialCompressorGain">The Frequency Lowering Initial Compressor Gain</param>
        /// <param name="agciInitialCompressorGain">The AGCI Initial Compressor Gain</param>
        /// <param name="frequencyLoweringCorrectedHandles">The Frequency Lowering Corrected Handles</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringInitialCompressorGain", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringInitialCompressorGain", "AgciInitialCompressorGain", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateInitialCompressorGain(Matrix frequencyLoweringInitialCompressorGain, Matrix agciInitialCompressorGain, int frequencyLoweringCorrectedHandles)
        {
            int m = frequencyLoweringInitialCompressorGain.RowCount;
            int n = frequencyLoweringInitialCompressorGain.ColumnCount;
            // Columns are the frequency handles; every row must match the AGCI gain below the
            // corrected columns.
            int startOffset = n - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < m; ++i)
            {
                for (int j = 0; j < n; ++j)
                {
                    if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringInitialCompressorGain[i, j], agciInitialCompressorGain[i, j]) && j < startOffset)
                    {
                        throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringInitialCompressorGain compared to AgciInitialCompressorGain");
                    }
                }
            }
        }

        /// <summary>
        /// Test finder length fits in the blackboard
        /// </summary>
        /// <param name="frequencyLoweringInitialCompressionKneePoints">The Frequency Lowering Initial Compression KneePoints</param>
        /// <param name="initialCompressionKneePoints">The Initial Compression KneePoints</param>
        /// <param name="frequencyLoweringCorrectedHandles">The Frequency Lowering Corrected Handles</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringInitialCompressionKneePoints", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringInitialCompressionKneePoints", "InitialCompressionKneePoints", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateInitialCompressionKneePoints(Vector frequencyLoweringInitialCompressionKneePoints, double[] initialCompressionKneePoints, int frequencyLoweringCorrectedHandles)
        {
            int n = frequencyLoweringInitialCompressionKneePoints.Length;
            int startOffset = n - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < n; ++i)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringInitialCompressionKneePoints[i], initialCompressionKneePoints[i]) && i < startOffset)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringInitialCompressionKneePoints compared to InitialCompressionKneePoints");
                }
            }
        }
        /// <summary>
        /// Test finder length fits in the blackboard
        /// </summary>
        /// <param name="frequencyLoweringTargetCompressorGain">The Frequency Lowering Target Compressor Gain</param>
        /// <param name="agciTargetCompressorGain">The AGCI Target Compressor Gain</param>
        /// <param name="frequencyLoweringCorrectedHandles">The Frequency Lowering Corrected Handles</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringTargetCompressorGain", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringTargetCompressorGain", "AgciTargetCompressorGain", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateTargetCompressorGain(Matrix frequencyLoweringTargetCompressorGain, Matrix agciTargetCompressorGain, int frequencyLoweringCorrectedHandles)
        {
            int m = frequencyLoweringTargetCompressorGain.RowCount;
            int n = frequencyLoweringTargetCompressorGain.ColumnCount;
            int startOffset = n - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < m; ++i)
            {
                for (int j = 0; j < n; ++j)
                {
                    if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringTargetCompressorGain[i, j], agciTargetCompressorGain[i, j]) && j < startOffset)
                    {
                        throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringTargetCompressorGain compared to AgciTargetCompressorGain");
                    }
                }
            }
        }

        /// <summary>
        /// Test finder length fits in the blackboard
        /// </summary>
        /// <param name="frequencyLoweringTargetCompressionKneePoints">The Frequency Lowering Target Compression KneePoints</param>
        /// <param name="targetCompressionKneePoints">The Target Compression KneePoints</param>
        /// <param name="frequencyLoweringCorrectedHandles">The Frequency Lowering Corrected Handles</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringTargetCompressionKneePoints", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringTargetCompressionKneePoints", "TargetCompressionKneePoints", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateTargetCompressionKneePoints(Vector frequencyLoweringTargetCompressionKneePoints, double[] targetCompressionKneePoints, int frequencyLoweringCorrectedHandles)
        {
            int n = frequencyLoweringTargetCompressionKneePoints.Length;
            int startOffset = n - frequencyLoweringCorrectedHandles;
            for (int i = 0; i < n; ++i)
            {
                if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringTargetCompressionKneePoints[i], targetCompressionKneePoints[i]) && i < startOffset)
                {
                    throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringTargetCompressionKneePoints compared to TargetCompressionKneePoints");
                }
            }
        }

        /// <summary>
        /// Test finder length fits in the blackboard
        /// </summary>
        /// <param name="frequencyLoweringOutputCompressionKneePoints">The Frequency Lowering Output Compression KneePoints</param>
        /// <param name="outputCompressionKneePoints">The Output Compression KneePoints</param>
        /// <param name="frequencyLoweringCorrectedHandles">The Frequency Lowering Corrected Handles</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringOutputCompressionKneePoints", Justification = "Validated by the generated source somewhere else.")]
        [PropertyValidator("FrequencyLoweringOutputCompressionKneePoints", "OutputCompressionKneePoints", "FrequencyLoweringCorrectedHandles")]
        public static void ValidateOutputCompressionKneePoints(Vector frequencyLoweringOutputCompressionKneePoints, Vector outputCompressionKneePoints, int frequencyLoweringCorrectedHandles)
        {
            // Output kneepoints may be absent, and in that case nothing is compared.
            if (outputCompressionKneePoints != null)
            {
                int n = frequencyLoweringOutputCompressionKneePoints.Length;
                int startOffset = n - frequencyLoweringCorrectedHandles;
                for (int i = 0; i < n; ++i)
                {
                    if (!FractionDataComparasionHelper.AlmostEqual(frequencyLoweringOutputCompressionKneePoints[i], outputCompressionKneePoints[i]) && i < startOffset)
                    {
                        throw new PropertyValidationException("FrequencyLowering: More than FrequencyLoweringCorrectedHandles are corrected in FrequencyLoweringOutputCompressionKneePoints compared to OutputCompressionKneePoints");
                    }
                }
            }
        }
        #endregion

        #region Encoders

        /// <summary>
        /// Encoder to update the system calibration DSP
        /// </summary>
        /// <param name="frequencyLoweringSystemCalibration">The Frequency Lowering System Calibration</param>
        /// <param name="frequencyLoweringSyscalCommandId">The Frequency Lowering System Calibration Command Id</param>
        /// <param name="frequencyLoweringCorrectedBandsSyscal">The Frequency Lowering Corrected Bands Syscal</param>
        /// <param name="frequencyLoweringMode">Frequency Lowering Mode</param>
        /// <param name="customListId">The Custom List Id</param>
        /// <returns>Returns the DSP command</returns>
        [PropertyEncoder("FrequencyLoweringSystemCalibration", "FrequencyLoweringSyscalCommandId", "FrequencyLoweringCorrectedBandsSyscal", "FrequencyLoweringMode", "CustomListId")]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Required by DSF design.")]
        public static DspCommand FrequencyLoweringSystemCalibrationEncoder(Vector frequencyLoweringSystemCalibration, short frequencyLoweringSyscalCommandId, int frequencyLoweringCorrectedBandsSyscal, string frequencyLoweringMode, string[] customListId)
        {
            // The first word is the position of the list name in customListId. A missing name
            // gives IndexOf -1, which is sent as -1.
            var parameters = new List<short>
            {
                (short)customListId.ToList().IndexOf("frequencylowering_syscal_list")//// For FIR at position LOWERING
            };

            if (frequencyLoweringMode == FrequencyLoweringMode.Automatic.ToString())
            {
                short frequencyLoweringCorrectedBandsSyscalShort = (short)frequencyLoweringCorrectedBandsSyscal;
                // Only the top frequencyLoweringCorrectedBandsSyscal bands are sent, which matches
                // what ValidateSystemCalibration allows to be nonzero.
                var subVec = new slice(frequencyLoweringSystemCalibration.Length - frequencyLoweringCorrectedBandsSyscalShort, frequencyLoweringCorrectedBandsSyscalShort, 1);
                var halvedInDsp = frequencyLoweringSystemCalibration[subVec].ToDSPdB();
                parameters.AddRange(halvedInDsp);
            }
            else
            {
                // When not in Automatic, two zero words follow the list index instead of band
                // values.
                parameters.Add(0);
                parameters.Add(0);
            }

            return new DspCommand(frequencyLoweringSyscalCommandId, true, parameters.ToArray());
        }

        /// <summary>
        /// Encoder to update the AGCO gain limitation DSP command
        /// </summary>
        /// <param name="frequencyLoweringMaximumSoftGain">The Frequency Lowering Maximum Soft Gain</param>
        /// <param name="frequencyLoweringMaximumLoudGain">The Frequency Lowering Maximum Loud Gain</param>
        /// <param name="frequencyLoweringMaximumAGCOKneePoints">The Frequency Lowering Maximum AGCO Kneepoints</param>
        /// <param name="gainCurveConfigurationEnum">The gain curve configuration type</param>
        /// <param name="gainHandleFrequencies">The Gain Handle Frequencies</param>
        /// <param name="bandCenterFrequencies">The Band Center Frequencies</param>
        /// <param name="frequencyLoweringMaxGainLimitationCommandId">The Frequency Lowering Max Gain Limitation Command Id</param>
        /// <param name="frequencyLoweringCorrectedBands">The Frequency Lowering Corrected Bands</param>
        /// <param name="frequencyLoweringMode">Frequency Lowering Mode</param>
        /// <param name="customListId">The Custom List Id</param>
        /// <returns>Returns the DSP command</returns>
        [PropertyEncoder("FrequencyLoweringMaximumSoftGain", "FrequencyLoweringMaximumLoudGain", "FrequencyLoweringMaximumAGCOKneePoints", "GainCurveConfigurationEnum", "GainHandleFrequencies", "BandCenterFrequencies", "FrequencyLoweringMaxGainLimitationCommandId", "FrequencyLoweringCorrectedBands", "FrequencyLoweringMode", "CustomListId")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required by DSF design.")]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Required by DSF design.")]
        public static DspCommand FrequencyLoweringMaximumGainLimitationEncoder(double[] frequencyLoweringMaximumSoftGain, double[] frequencyLoweringMaximumLoudGain, double[] frequencyLoweringMaximumAGCOKneePoints, GainCurveConfigurationType gainCurveConfigurationEnum, int[] gainHandleFrequencies, int[] bandCenterFrequencies, short frequencyLoweringMaxGainLimitationCommandId, int frequencyLoweringCorrectedBands, string frequencyLoweringMode, string[] customListId)
        {
            var parameters = new List<short>
            {
                (short)customListId.ToList().IndexOf("frequencylowering_maxgainlimitation_list")//// For FIR at position LOWERING
            };

            if (frequencyLoweringMode == FrequencyLoweringMode.Automatic.ToString())
            {
                //// Calculate full on values
                int startOffset = bandCenterFrequencies.Length - frequencyLoweringCorrectedBands;
                var guardComp = WarpUtility.CalculateFullOnGainGuardCompression(gainCurveConfigurationEnum, gainHandleFrequencies, bandCenterFrequencies, frequencyLoweringMaximumSoftGain, frequencyLoweringMaximumLoudGain);
                var interpolatedMaximumSoftGain = WarpUtility.InterpolationOneDimension(gainHandleFrequencies, frequencyLoweringMaximumSoftGain, bandCenterFrequencies);
                var dspInterpolatedMaximumSoftGain = interpolatedMaximumSoftGain.ToDSPdB().SubArray(startOffset, frequencyLoweringCorrectedBands);
                // Guard and compression values are interleaved per band as pairs, after the block
                // of soft gains.
                var zip = guardComp.Item1.SubArray(startOffset, frequencyLoweringCorrectedBands).Zip(guardComp.Item2.SubArray(startOffset, frequencyLoweringCorrectedBands), (first, second) => new[] { first, second });
                var dspgaincomp = zip.SelectMany(x => x).ToArray();

                // Add gains gain and AGCO kneepoints
                parameters.AddRange(dspInterpolatedMaximumSoftGain);
                parameters.AddRange(dspgaincomp);
            }
            else
            {
                // When not in Automatic, a single zero word follows the list index.
                parameters.Add(0);
            }

            return new DspCommand(frequencyLoweringMaxGainLimitationCommandId, true, parameters.ToArray());
        }
        #endregion

        #region Transformations

        /// <summary>
        /// Update the corrections handler
        /// </summary>
        /// <param name="frequencyLoweringMode">Frequency Lowering Mode</param>
        /// <param name="frequencyLoweringCorrectedHandles">Frequency Lowering Corrected Handles</param>
        [PropertyTransformation()]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringMode", Justification = "Validated by the generated source somewhere else.")]
        public static void UpdateCorrectionsHandler(string frequencyLoweringMode, out int frequencyLoweringCorrectedHandles)
        {
            // Automatic uses the declared default of 4 corrected handles; any other mode reports
            // 0.
            frequencyLoweringCorrectedHandles = frequencyLoweringMode == FrequencyLoweringMode.Automatic.ToString() ? typeof(FrequencyLowering).GetPropertyAttributeDefaultValue<int>("FrequencyLoweringCorrectedHandles") : 0;
        }

        /// <summary>
        /// Disables Frequency Lowering Level in low bandwidth
        /// </summary>
        /// <param name="bandwidth">The bandwidth</param>
        /// <returns>Allowed Settings</returns>
        [ValueDomainCoordinator("FreqLow.Level", "Bandwidth")]
        public static IEnumerable<string> DisableFrequencyLoweringLevelInLowBandwidth(int bandwidth)
        {
            // It is only allowed to change level in high bandwidth
            if (bandwidth == 10000)
            {
                return FrequencyLoweringLevelMode;
            }

            // Low bandwidth offers only "Off".
            return new List<string>() { FrequencyLoweringLevelMode.First() };
        }

        /// <summary>
        /// Applies Frequency Lowering system calibration voodoo corrections
        /// </summary>
        /// <param name="deviceCalibrationSetup">The Device Calibration Setup property</param>
        /// <param name="frequencyLoweringPhsrotActualFreqShift">The Frequency Lowering Phase Rotation Actual Frequency Shift</param>
        /// <param name="freqLow_Kneepoint">The Frequency Lowering Kneepoint</param>
        /// <param name="frequencyLoweringActualBandsplitTable">The Frequency Lowering Actual Bandsplit Table</param>
        /// <param name="frequencyLoweringCompression">The Frequency Lowering Compression selected</param>
        /// <param name="frequencyLoweringCompressionUpSampleTable">The Frequency Lowering Compression Up Sample Table property</param>
        /// <param name="frequencyLoweringCompressionDnSampleTable">The Frequency Lowering Compression Down Sample Table property</param>
        /// <param name="calibrations">The Calibrations property</param>
        /// <param name="frequencyLoweringMode">Frequency Lowering Mode</param>
        /// <param name="frequencyLoweringResampleTransferFunction">The Resample Transfer Function</param>
        /// <param name="corfigCurveCollection">The collection of curves from the configurator, specifically loss compensation curve for faroe platform</param>
        /// <param name="inputCalibration">The InputCalibration from the blackboard</param>
        /// <param name="warpFactor">The Warp factor </param>
        /// <param name="frequencyLoweringSystemCalibration">The Frequency Lowering System Calibration</param>
        [PropertyTransformation()]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "FAROE IP - to be refactored in GARNET")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "FAROE IP - to be refactored in GARNET")]
        public static void CalibrationCorrectionTransformation(string deviceCalibrationSetup, short frequencyLoweringPhsrotActualFreqShift, string freqLow_Kneepoint, Pair<string, short>[] frequencyLoweringActualBandsplitTable, string frequencyLoweringCompression, Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, Calibration calibrations, string frequencyLoweringMode, double[] frequencyLoweringResampleTransferFunction, Curve corfigCurveCollection, int[] inputCalibration, double warpFactor, out Vector frequencyLoweringSystemCalibration)
        {
            // The output starts as zeros, and that is what every non-Automatic path and an invalid
            // calibration leave behind.
            int n = WarpGlobals.FirmwareBandCenterFrequencies.Length;
            frequencyLoweringSystemCalibration = Vector.Zeros(n);

            if (!CalibrationExt.IsValid(calibrations))
            {
                return;
            }

            var systemCalibration = CalibrationExt.SystemCalibration(calibrations).ToVector();

            switch (frequencyLoweringMode)
            {
                case "Automatic":
                    {
                        // 256 points from 0 to half of 20833 Hz. The sample rate is fixed here
                        // rather than taken from the SampleRate property.
                        short nfft = 256;
                        var wf = MathNet.Numerics.LinearAlgebra.Matlab.linspace(0, .5 * 20833, nfft);
                        var synmtx = synthesismatrix(n);
                        var firmwareBandCenterFrequencies = WarpGlobals.FirmwareBandCenterFrequencies.ToVector();
                        var wf_invwarped = wf * ((2 * Math.PI) / 20833);

                        ////compute invwarped frequencies using constant dispersion bilinear transfer function
                        var wf_invwarped_approx = MathNet.Numerics.LinearAlgebra.Matlab.atan2((1 - Math.Pow(warpFactor, 2)) * MathNet.Numerics.LinearAlgebra.Matlab.sin(wf_invwarped), (1 + Math.Pow(warpFactor, 2)) * MathNet.Numerics.LinearAlgebra.Matlab.cos(wf_invwarped) + (2 * warpFactor));

                        // The top point is set to exactly pi, so the spline's x range ends where
                        // the uniform grid does. Spline throws via BinarySearch for any point
                        // outside its x range.
                        wf_invwarped_approx[nfft - 1] = Math.PI;
                        var fr_invwarped = Spline(wf_invwarped_approx, wf_invwarped, wf_invwarped);

                        // Both sample tables must contain the selected compression string, or
                        // First throws.
                        var cur_fsresample = frequencyLoweringCompressionUpSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray().First();
                        var cur_fsresample_down = frequencyLoweringCompressionDnSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray().First();
                        var actualbandsplit = frequencyLoweringActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second).ToArray();
                        var cur_fsresample_ration = cur_fsresample_down / (double)cur_fsresample;
                        var gE = wrpGain(synmtx, systemCalibration, fr_invwarped);
                        // The first and last input calibration entries are dropped, and deviations
                        // are taken from the mean of the rest.
                        var inputCalibrationSub = Vector.Create(inputCalibration.Where((data, index) => index > 0 & index < (inputCalibration.Length - 1)).Select(data => (double)data).ToArray());
                        var calMeanDiff = MathNet.Numerics.LinearAlgebra.Matlab.mean(inputCalibrationSub) - inputCalibrationSub;

                        // Calculate filter bank handles
                        var dH = Handles2Bands(CriticalBandScaling((Vector)firmwareBandCenterFrequencies.Where((data, index) => index > 0 & index < (inputCalibration.Length - 1)).Select(data => data).ToArray()), calMeanDiff, CriticalBandScaling(wf), "linear");

                        // Create a psuedo inverse kernel to go from target correction to Afgc bands correction
                        var assistantcurveFC_BC = Vector.Create(corfigCurveCollection.Frequencies.ToArray());
                        var assistantcurve_BC = Vector.Create(corfigCurveCollection.Decibels.ToArray());

                        // Curve points above 0.45 * 20833 ≈ 9375 Hz are zeroed. This assumes
                        // frequencies ascend, so those points form the tail.
                        int n_BC = assistantcurveFC_BC.Length - 1;
                        while (n_BC > assistantcurveFC_BC.Length - 1 - assistantcurveFC_BC.Count(p => p > .45 * 20833))
                        {
                            assistantcurve_BC[n_BC] = 0;
                            --n_BC;
                        }

                        // Target band correction: the loss curve minus the current warped gain and
                        // the input-calibration deviation.
                        var bF = Handles2Bands(CriticalBandScaling(assistantcurveFC_BC), assistantcurve_BC, CriticalBandScaling(wf), "linear") - gE - dH;
                        // Kf reads bF at the lowered frequencies, so H is the difference the
                        // lowering introduces.
                        var Kf = Handles2Bands(CriticalBandScaling(wf), bF, CriticalBandScaling(MappingFunctionM(wf, frequencyLoweringPhsrotActualFreqShift, cur_fsresample_ration, actualbandsplit.First())), "linear");
                        var H = bF - Kf;

                        var resampleCurve = MathNet.Numerics.LinearAlgebra.Vector.Create(frequencyLoweringResampleTransferFunction);
                        // Squaring turns the magnitude response into power, so 10 * log10 below
                        // yields dB.
                        resampleCurve.ArrayMultiplyInplace(resampleCurve);
                        var resampleCurveInv = 10 * MathNet.Numerics.LinearAlgebra.Matlab.log10(resampleCurve);  // Power to Decibel
                        var invResampleCurve = MathNet.Numerics.LinearAlgebra.Vector.Zeros(resampleCurveInv.Length);
                        for (int i = 0; i < resampleCurveInv.Length; ++i)
                        {
                            // The correction is the negated resample response, limited to ±3 dB.
                            // Example: +5 dB becomes -3, -1 dB becomes +1.
                            if (resampleCurveInv[i] > 3)  // Clip extreme values to avoid overly aggressive corrections
                            {
                                invResampleCurve[i] = -3;
                            }
                            else if (resampleCurveInv[i] < -3)
                            {
                               invResampleCurve[i] = 3;
                            }
                            else
                            {
                                invResampleCurve[i] = -resampleCurveInv[i];
                            }
                        }

                        var lossCompensation = gE + invResampleCurve + H;

                        // The index of the last band centre below the bandsplit is the first band
                        // wrpFit may change.
                        int freq = firmwareBandCenterFrequencies.Where(data => data < actualbandsplit.First()).ToArray().Length - 1;

                        //// compensation envelope
                        const int endBD = 32;
                        // A 32-point raised-cosine window used by the warp conversion.
                        var gK = 0.5 * (1 - MathNet.Numerics.LinearAlgebra.Matlab.cos(2 * Math.PI * (MathNet.Numerics.LinearAlgebra.Matlab.linspace(1, endBD, endBD) / endBD)));

                        var curWarp_01 = AfgcModeler.WarpConversionMatrixCalculate((MathNet.Numerics.LinearAlgebra.Matlab.linspace(0, .5 * 20833, nfft)) * ((2 * Math.PI) / 20833), gK, warpFactor, n);
                        var correctionK_Wrp = MathNet.Numerics.LinearAlgebra.Matrix.Zeros(curWarp_01.RowCount, curWarp_01.ColumnCount);
                        for (int k = 0; k < n; ++k)
                        {
                            var correctionK_WrpRow = MathNet.Numerics.LinearAlgebra.Matlab.pow(curWarp_01.GetRowVector(k), 2);  // Transform to Linear power domain
                            correctionK_WrpRow.ArrayMultiplyInplace(resampleCurve);

                            // Weight below the previous band centre is cleared, so each band only
                            // draws on bins up to its neighbours.
                            if (k > 0)
                            {
                                var filt_startK_Diff = wf.Count(p => p < firmwareBandCenterFrequencies[k - 1]);
                                for (int i = 0; i < filt_startK_Diff; ++i)
                                {
                                    correctionK_WrpRow[i] = 0;
                                }
                            }

                            if (k < n - 1)
                            {
                                var filt_endK_Diff = nfft - wf.Count(p => p > firmwareBandCenterFrequencies[k + 1]);
                                for (int i = nfft - 1; i >= filt_endK_Diff; --i)
                                {
                                    correctionK_WrpRow[i] = 0;
                                }
                            }

                            // Each row is scaled to sum to one, so the update in wrpFit is a
                            // weighted mean of the bin errors.
                            correctionK_WrpRow = (1 / MathNet.Numerics.LinearAlgebra.Matlab.sum(correctionK_WrpRow)) * correctionK_WrpRow;  ////  Normalize Energy
                            correctionK_Wrp.SetRowVector(correctionK_WrpRow, k);
                        }

                        // The limit starts at 6 dB and is raised to the largest step already in
                        // systemCalibration, so the existing calibration never violates it.
                        double slopeT = 6; // The maximum change between two adjacent bands is not accepted larger than slopeT
                        for (int i = 1; i < systemCalibration.Length; i++)
                        {
                            var a = Math.Abs(systemCalibration[i] - systemCalibration[i - 1]);
                            if (a > slopeT)
                            {
                                slopeT = a;
                            }
                        }

                        // Stops once an iteration improves the summed error by less than 0.1 %, or
                        // after 100 iterations. Bands below freq are not updated.
                        var fyyT = wrpFit(lossCompensation, synmtx, fr_invwarped, correctionK_Wrp, systemCalibration, 0.999, 100, freq, n - 1, 6);
                        fyyT = validate_slope(fyyT, slopeT);
                        // Only the difference from the system calibration is stored, which is why
                        // lower bands stay near zero.
                        var fsysC = (fyyT) - systemCalibration;

                        frequencyLoweringSystemCalibration = fsysC;
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Apply gain limitation correction
        /// </summary>
        /// <param name="deviceCalibrationSetup">The Device Calibration Setup property</param>
        /// <param name="calibrations">The Calibrations property</param>
        /// <param name="frequencyLoweringMode">Frequency Lowering Mode</param>
        /// <param name="frequencyLoweringPhsrotActualFreqShift">The Frequency Lowering Phase Rotation Actual Frequency Shift</param>
        /// <param name="freqLow_Kneepoint">The Frequency Lowering Kneepoint</param>
        /// <param name="frequencyLoweringActualBandsplitTable">The Frequency Lowering Actual Bandsplit Table</param>
        /// <param name="frequencyLoweringCompression">The Frequency Lowering Compression selected</param>
        /// <param name="frequencyLoweringCompressionUpSampleTable">The Frequency Lowering Compression Up Sample Table property</param>
        /// <param name="frequencyLoweringCompressionDnSampleTable">The Frequency Lowering Compression Down Sample Table property</param>
        /// <param name="gainHandleFrequencies">Frequency Lowering corrected gain handles</param>
        /// <param name="frequencyLoweringMaximumSoftGain">Frequency Lowering corrected Maximum Soft Gain</param>
        /// <param name="frequencyLoweringMaximumLoudGain">Frequency Lowering corrected Maximum Loud Gain</param>
        /// <param name="frequencyLoweringMaximumAGCOKneePoints">Frequency Lowering corrected Maximum AGCO KneePoints</param>
        [PropertyTransformation()]
        public static void MaximumGainLimitationCorrectionTransformation(string deviceCalibrationSetup, Calibration calibrations, string frequencyLoweringMode, short frequencyLoweringPhsrotActualFreqShift, string freqLow_Kneepoint, Pair<string, short>[] frequencyLoweringActualBandsplitTable, string frequencyLoweringCompression, Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, int[] gainHandleFrequencies, out double[] frequencyLoweringMaximumSoftGain, out double[] frequencyLoweringMaximumLoudGain, out double[] frequencyLoweringMaximumAGCOKneePoints)
        {
            // These zero arrays also serve as the source when no calibration sets exist, so the
            // outputs are then all zero.
            frequencyLoweringMaximumSoftGain = new double[gainHandleFrequencies.Length];
            frequencyLoweringMaximumLoudGain = new double[gainHandleFrequencies.Length];
            frequencyLoweringMaximumAGCOKneePoints = new double[gainHandleFrequencies.Length];

            Vector originalFLMaximumSoftGain;
            Vector originalFLMaximumLoudGain;
            Vector originalFLMaximumAGCOKneePoints;
            if (calibrations != null && calibrations.Sets != null)
            {
                originalFLMaximumSoftGain = ((double[])calibrations.ActiveSet["DeviceSetup.MaximumSoftGain"].Value).ToVector();
                originalFLMaximumLoudGain = ((double[])calibrations.ActiveSet["DeviceSetup.MaximumLoudGain"].Value).ToVector();
                originalFLMaximumAGCOKneePoints = ((double[])calibrations.ActiveSet["DeviceSetup.MaximumAGCOKneePoints"].Value).ToVector();
            }
            else
            {
                originalFLMaximumSoftGain = frequencyLoweringMaximumSoftGain.ToVector();
                originalFLMaximumLoudGain = frequencyLoweringMaximumLoudGain.ToVector();
                originalFLMaximumAGCOKneePoints = frequencyLoweringMaximumAGCOKneePoints.ToVector();
            }

            switch (frequencyLoweringMode)
            {
                case "Automatic":
                    var upSample = frequencyLoweringCompressionUpSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray().First();
                    var downSample = frequencyLoweringCompressionDnSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray().First();
                    var actualbandsplit = frequencyLoweringActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second).ToArray();
                    var upsamplefactor = downSample / (double)upSample;
                    var gainHandleFreq = gainHandleFrequencies.Select(s => (double)s).ToArray().ToVector();
                    // Each handle is moved to where its frequency lands after lowering. The limits
                    // are then read at those positions on the critical-band scale.
                    var fcurfreqsPhsRotated = MappingFunctionM(gainHandleFreq, frequencyLoweringPhsrotActualFreqShift, upsamplefactor, actualbandsplit.First());

                    var origFreqsCB = CriticalBandScaling(gainHandleFreq);
                    var newFreqsCB = CriticalBandScaling(fcurfreqsPhsRotated);
                    originalFLMaximumSoftGain = MathNet.Numerics.LinearAlgebra.Matlab.interp1(origFreqsCB, originalFLMaximumSoftGain, newFreqsCB, MathNet.Numerics.LinearAlgebra.Interp1Type.Cubic);
                    originalFLMaximumLoudGain = MathNet.Numerics.LinearAlgebra.Matlab.interp1(origFreqsCB, originalFLMaximumLoudGain, newFreqsCB, MathNet.Numerics.LinearAlgebra.Interp1Type.Cubic);
                    originalFLMaximumAGCOKneePoints = MathNet.Numerics.LinearAlgebra.Matlab.interp1(origFreqsCB, originalFLMaximumAGCOKneePoints, newFreqsCB, MathNet.Numerics.LinearAlgebra.Interp1Type.Cubic);
                    break;
                default:
                    break;
            }

            frequencyLoweringMaximumSoftGain = originalFLMaximumSoftGain.CopyToArray();
            frequencyLoweringMaximumLoudGain = originalFLMaximumLoudGain.CopyToArray();
            frequencyLoweringMaximumAGCOKneePoints = originalFLMaximumAGCOKneePoints.CopyToArray();
        }

        /// <summary>
        /// Applies the adaptive AGCO correction
        /// </summary>
        /// <param name="adaptiveAGCOReductionLimitRuntime">The Adaptive AGCO Reduction Runtime</param>
        /// <param name="frequencyLoweringMode">The Frequency Lowering Mode</param>
        /// <param name="frequencyLoweringPhsrotActualFreqShift">The Frequency Lowering Phase Rotation Actual Frequency Shift</param>
        /// <param name="freqLow_Kneepoint">The Frequency Lowering Kneepoint</param>
        /// <param name="frequencyLoweringActualBandsplitTable">The Frequency Lowering Actual Bandsplit Table</param>
        /// <param name="frequencyLoweringCompression">The Frequency Lowering Compression selected</param>
        /// <param name="frequencyLoweringCompressionUpSampleTable">The Frequency Lowering Compression Up Sample Table property</param>
        /// <param name="frequencyLoweringCompressionDnSampleTable">The Frequency Lowering Compression Down Sample Table property</param>
        /// <param name="gainHandleFrequencies">Frequency Lowering corrected gain handles</param>
        /// <param name="bandCenterFrequencies">The band center frequencies</param>
        /// <param name="frequencyLoweringAdaptiveAGCOReductionLimitRuntime">The Frequency Lowering Adaptive AGCO Reduction Limit Runtime</param>
        [PropertyTransformation()]
        public static void AAGCOReductionLimitCorrectionTransformation(double[] adaptiveAGCOReductionLimitRuntime, string frequencyLoweringMode, short frequencyLoweringPhsrotActualFreqShift, string freqLow_Kneepoint, Pair<string, short>[] frequencyLoweringActualBandsplitTable, string frequencyLoweringCompression, Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, int[] gainHandleFrequencies, int[] bandCenterFrequencies, out Vector frequencyLoweringAdaptiveAGCOReductionLimitRuntime)
        {
            // Outside Automatic the input array is returned unchanged as a vector.
            var origaagco_reductionlimit = adaptiveAGCOReductionLimitRuntime;
            switch (frequencyLoweringMode)
            {
                case "Automatic":
                    var upSample = frequencyLoweringCompressionUpSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray().First();
                    var downSample = frequencyLoweringCompressionDnSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray().First();
                    var actualbandsplit = frequencyLoweringActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second).ToArray();
                    var upsamplefactor = downSample / (double)upSample;
                    var bCenterFreq = bandCenterFrequencies.Select(s => (double)s).ToArray().ToVector(); 

                    var fcurfreqsPhsRotated = MappingFunctionM(bCenterFreq, frequencyLoweringPhsrotActualFreqShift, upsamplefactor, actualbandsplit.First());

                    var origFreqsCB = CriticalBandScaling(bCenterFreq);
                    var newFreqsCB = CriticalBandScaling(fcurfreqsPhsRotated);

                    var faagco_reductionlimit = MathNet.Numerics.LinearAlgebra.Matlab.interp1(origFreqsCB, (Vector)origaagco_reductionlimit, newFreqsCB, MathNet.Numerics.LinearAlgebra.Interp1Type.Cubic);
                    origaagco_reductionlimit = (double[])faagco_reductionlimit;
                    break;
                default:
                    break;
            }

            frequencyLoweringAdaptiveAGCOReductionLimitRuntime = (Vector)origaagco_reductionlimit;
        }

        /// <summary>
        /// Apply target correction
        /// </summary>
        /// <param name="agciTargetCompressorGain">The Program Gain</param>
        /// <param name="targetCompressionKneePoints">The Program Kneepoints</param>
        /// <param name="outputCompressionKneePoints">The Program Output Kneepoints</param>
        /// <param name="frequencyLoweringPhsrotActualFreqShift">The Frequency Lowering Phase Rotation Actual Frequency Shift</param>
        /// <param name="freqLow_Kneepoint">The Frequency Lowering Kneepoint</param>
        /// <param name="frequencyLoweringActualBandsplitTable">The Frequency Lowering Actual Bandsplit Table</param>
        /// <param name="frequencyLoweringCompression">The Frequency Lowering Compression</param>
        /// <param name="frequencyLoweringCompressionUpSampleTable">The Frequency Lowering Compression Up Sample Table</param>
        /// <param name="frequencyLoweringCompressionDnSampleTable">The Frequency Lowering Compression Down Sample Table</param>
        /// <param name="gainHandleFrequencies">The Gain Handle Frequencies</param>
        /// <param name="frequencyLoweringMode">The Frequency Lowering Mode</param>
        /// <param name="agciInitialCompressorGain">The Initial Compressor Gain</param>
        /// <param name="initialCompressionKneePoints">The Initial Compression KneePoints</param>
        /// <param name="frequencyLoweringTargetCompressorGain">The Frequency Lowering Program Gain</param>
        /// <param name="frequencyLoweringOutputCompressionKneePoints">The Frequency Lowering Output Compression KneePoints</param>
        /// <param name="frequencyLoweringTargetCompressionKneePoints">The Frequency Lowering Target Compression KneePoints</param>
        /// <param name="frequencyLoweringInitialCompressorGain">The Frequency Lowering Initial Compressor Gain</param>
        /// <param name="frequencyLoweringInitialCompressionKneePoints">The Frequency Lowering Initial Compression KneePoints</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringMode", Justification = "Validated by the generated source somewhere else.")]
        [PropertyTransformation()]
        public static void AgciAgcoCorrectionTransformation(Matrix agciTargetCompressorGain, double[] targetCompressionKneePoints, Vector outputCompressionKneePoints, short frequencyLoweringPhsrotActualFreqShift, string freqLow_Kneepoint, Pair<string, short>[] frequencyLoweringActualBandsplitTable, string frequencyLoweringCompression, Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, int[] gainHandleFrequencies, string frequencyLoweringMode, Matrix agciInitialCompressorGain, double[] initialCompressionKneePoints, out Matrix frequencyLoweringTargetCompressorGain, out Vector frequencyLoweringOutputCompressionKneePoints, out Vector frequencyLoweringTargetCompressionKneePoints, out Matrix frequencyLoweringInitialCompressorGain, out Vector frequencyLoweringInitialCompressionKneePoints)
        {
            int cnumBands = agciTargetCompressorGain.RowCount;
            int cnumFreqHandles = agciTargetCompressorGain.ColumnCount;

            // Clones keep the AGCI matrices untouched, since the early return hands these out as
            // the result.
            frequencyLoweringInitialCompressorGain = agciInitialCompressorGain.Clone();
            frequencyLoweringTargetCompressorGain = agciTargetCompressorGain.Clone();
            frequencyLoweringInitialCompressionKneePoints = initialCompressionKneePoints;
            frequencyLoweringTargetCompressionKneePoints = targetCompressionKneePoints;
            frequencyLoweringOutputCompressionKneePoints = outputCompressionKneePoints ?? new Vector(cnumFreqHandles);

            // Only run algorithm in case output kneepoints are set (which is not in BeltonV1)
            // and all dimensions match
            if (outputCompressionKneePoints == null || agciInitialCompressorGain.RowCount != cnumBands || agciInitialCompressorGain.ColumnCount != cnumFreqHandles || 
                agciTargetCompressorGain.RowCount != cnumBands | agciTargetCompressorGain.ColumnCount != cnumFreqHandles ||
                initialCompressionKneePoints.Length != cnumFreqHandles || targetCompressionKneePoints.Length != cnumFreqHandles || 
                outputCompressionKneePoints.Length != cnumFreqHandles)
            {
                return;
            }

            // Run algorithm only in Automatic mode
            var newTargetGain = Matrix.Create((double[][])agciTargetCompressorGain);
            var newInitialGain = Matrix.Create((double[][])agciInitialCompressorGain);
            var newInitialKneePoints = Vector.Create(initialCompressionKneePoints);
            var newTargetCompressionKneePoints = Vector.Create(targetCompressionKneePoints);
            var newTargetCompressionKneePoints2 = Vector.Create(targetCompressionKneePoints);
            var newOutputCompressionKneePoints = Vector.Create((double[])outputCompressionKneePoints);
            var newOutputCompressionKneePoints2 = Vector.Create((double[])outputCompressionKneePoints);

            switch (frequencyLoweringMode)
            {
                case "Automatic":
                    // Get downsampling rate
                    var upSample = frequencyLoweringCompressionUpSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray().First();
                    var downSample = frequencyLoweringCompressionDnSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray().First();
                    var actualbandsplit = frequencyLoweringActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second).ToArray();

                    // Get phase rotated output	
                    var upsamplefactor = downSample / (double)upSample;
                    var gainHandleFreq = gainHandleFrequencies.Select(s => (double)s).ToArray().ToVector();
                    var fcurfreqsPhsRotated = MappingFunctionM(gainHandleFreq, frequencyLoweringPhsrotActualFreqShift, upsamplefactor, actualbandsplit.First());

                    var origFreqsCB = CriticalBandScaling(gainHandleFreq);
                    var newFreqsCB = CriticalBandScaling(fcurfreqsPhsRotated);

                    // Each row is resampled along the handle axis; rows are levels and columns are
                    // handles.
                    for (int i = 0; i < cnumBands; ++i)
                    {
                        newInitialGain.SetRowVector(MathNet.Numerics.LinearAlgebra.Matlab.interp1(origFreqsCB, newInitialGain.GetRowVector(i), newFreqsCB, MathNet.Numerics.LinearAlgebra.Interp1Type.Cubic), i);
                        newTargetGain.SetRowVector(MathNet.Numerics.LinearAlgebra.Matlab.interp1(origFreqsCB, newTargetGain.GetRowVector(i), newFreqsCB, MathNet.Numerics.LinearAlgebra.Interp1Type.Cubic), i);
                    }

                    newInitialKneePoints = MathNet.Numerics.LinearAlgebra.Matlab.interp1(origFreqsCB, newInitialKneePoints, newFreqsCB, MathNet.Numerics.LinearAlgebra.Interp1Type.Cubic);
                    newTargetCompressionKneePoints2 = MathNet.Numerics.LinearAlgebra.Matlab.interp1(origFreqsCB, newTargetCompressionKneePoints, newFreqsCB, MathNet.Numerics.LinearAlgebra.Interp1Type.Cubic);
                    newOutputCompressionKneePoints2 = MathNet.Numerics.LinearAlgebra.Matlab.interp1(origFreqsCB, newOutputCompressionKneePoints, newFreqsCB, MathNet.Numerics.LinearAlgebra.Interp1Type.Cubic);
                    break;

                default:
                    break;
            }
            
            frequencyLoweringInitialCompressorGain = newInitialGain;
            frequencyLoweringInitialCompressionKneePoints = (Vector)newInitialKneePoints.CopyToArray();
            frequencyLoweringTargetCompressorGain = newTargetGain;
            frequencyLoweringTargetCompressionKneePoints = (Vector)newTargetCompressionKneePoints2.CopyToArray();
            // Outside Automatic the new vectors still equal the inputs, so the outputs are plain
            // copies.
            frequencyLoweringOutputCompressionKneePoints = newOutputCompressionKneePoints2;
        }

        /// <summary>
        /// Checks whether bandwidth is high in which frequency lowering is allowed
        /// </summary>
        /// <param name="bandwidth">The Bandwidth property</param>
        /// <param name="frequencyLoweringBandwidthAccepted">Frequency Lowering is only allowed in high bandwidth</param>
        [PropertyTransformation()]
        public static void FrequencyLoweringBandwidthCheck(int bandwidth, out bool frequencyLoweringBandwidthAccepted)
        {
            // Only exactly 10000 is treated as high bandwidth.
            frequencyLoweringBandwidthAccepted = bandwidth == 10000;
        }

        /// <summary>
        /// Transformation of Frequency Lowering Level to mode
        /// </summary>
        /// <param name="freqLow_Level">Frequency Lowering Level</param>
        /// <param name="frequencyLoweringBandwidthAccepted">Frequency Lowering is only allowed in high bandwidth</param>
        /// <param name="frequencyLoweringMode">Frequency Lowering Mode</param>
        [PropertyTransformation()]
        public static void SetFrequencyLoweringModeTransformation(string freqLow_Level, bool frequencyLoweringBandwidthAccepted, out string frequencyLoweringMode)
        {
            // always set to Off if bandwidth is low 
            if (freqLow_Level == "Off" || !frequencyLoweringBandwidthAccepted)
            {
                frequencyLoweringMode = FrequencyLoweringMode.Off.ToString();
            }
            else
            {
                frequencyLoweringMode = FrequencyLoweringMode.Automatic.ToString();
            }
        }

        /// <summary>
        /// Set Frequency Lowering Kneepoint using Frequency Lowering Level
        /// </summary>
        /// <param name="freqLow_Level">Frequency Lowering Level</param>
        /// <param name="frequencyLoweringBandwidthAccepted">Frequency Lowering is only allowed in high bandwidth</param>
        /// <param name="frequencyLoweringLevels">FrequencyLoweringLevels array</param>
        /// <param name="freqLow_Kneepoint">Current Frequency Lowering Kneepoint</param>
        [PropertyTransformation()]
        public static void SetFrequencyLoweringKneepointTransformation(string freqLow_Level, bool frequencyLoweringBandwidthAccepted, FreqLowLevel[] frequencyLoweringLevels, out string freqLow_Kneepoint)
        {
            if (freqLow_Level == "Off" || !frequencyLoweringBandwidthAccepted)
            {
                // When off, the first level is used so the kneepoint still maps to a row of the
                // bandsplit table.
                var levels = frequencyLoweringLevels.Select(level => level.Level);

                freqLow_Level = levels.First();
            }

            var kneepoint = frequencyLoweringLevels.Where(level => level.Level == freqLow_Level).Select(level => level.Kneepoint);

            freqLow_Kneepoint = kneepoint.First();
        }

        /// <summary>
        /// Set Frequency Lowering Compression Ratio using Frequency Lowering Level
        /// </summary>
        /// <param name="freqLow_Level">Frequency Lowering Level</param>
        /// <param name="frequencyLoweringBandwidthAccepted">Frequency Lowering is only allowed in high bandwidth</param>
        /// <param name="frequencyLoweringLevels">FrequencyLoweringLevels array</param>
        /// <param name="freqLow_CompressionRatio">Current Frequency Lowering Compression Ratio</param>
        [PropertyTransformation()]
        public static void SetFrequencyLoweringCompressionRatioTransformation(string freqLow_Level, bool frequencyLoweringBandwidthAccepted, FreqLowLevel[] frequencyLoweringLevels, out string freqLow_CompressionRatio)
        {
            // Same fallback as the kneepoint, so the ratio and kneepoint always come from the same
            // level.
            if (freqLow_Level == "Off" || !frequencyLoweringBandwidthAccepted)
            {
                var levels = frequencyLoweringLevels.Select(level => level.Level);

                freqLow_Level = levels.First();
            }

            var ratios = frequencyLoweringLevels.Where(level => level.Level == freqLow_Level).Select(level => level.CompressionRatio);

            freqLow_CompressionRatio = ratios.First();
        }

        /// <summary>
        /// Set Frequency Lowering Compression Mode using Compression Ratio
        /// </summary>
        /// <param name="freqLow_CompressionRatio">Current Frequency Lowering Compression Ratio</param>
        /// <param name="desiredFrequencyLoweringCompressionMode">The Desired Frequency Lowering Compression Mode</param>
        [PropertyTransformation()]
        public static void SetDesiredFrequencyLoweringCompressionModeTransformation(string freqLow_CompressionRatio, out string desiredFrequencyLoweringCompressionMode)
        {
            var cur_val = Convert.ToDouble(freqLow_CompressionRatio, CultureInfo.InvariantCulture);
            // The factor is the reciprocal of the ratio, rounded to two decimals. Example: 1.33
            // gives 100 / 1.33 = 75.19, so 75 / 100 = 0.75 and "0.7500"; ratio 2 gives "0.5000".
            // The text must match the up/down table keys exactly, since lookups compare strings.
            cur_val = Math.Round(100 / cur_val) / 100;
            desiredFrequencyLoweringCompressionMode = cur_val.ToString("F4", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Set Frequency Lowering Compression Mode validity
        /// </summary>
        /// <param name="desiredFrequencyLoweringCompressionMode">The Desired Frequency Lowering Compression Mode</param>
        /// <param name="freqLow_Kneepoint">Current Frequency Lowering Kneepoint</param>
        /// <param name="FrequencyLoweringHilbertTransformMinFreq">Minimum allowed frequency for Hilbert transformer</param>
        /// <param name="FrequencyLoweringCompressionUpSampleTable">Up-sample values for compression factors</param>
        /// <param name="actualFrequencyLoweringCompressionMode">The Actual Frequency Lowering Compression Mode, chosen by constraining on valid settings</param>
        [PropertyTransformation()]
        public static void SetActualFrequencyLoweringCompressionModeTransformation(string desiredFrequencyLoweringCompressionMode, string freqLow_Kneepoint, short FrequencyLoweringHilbertTransformMinFreq, Pair<string, short>[] FrequencyLoweringCompressionUpSampleTable, out string actualFrequencyLoweringCompressionMode)
        {
            var compressionFactors = SetFrequencyLoweringCompressionModeDomain(freqLow_Kneepoint, FrequencyLoweringHilbertTransformMinFreq, FrequencyLoweringCompressionUpSampleTable).ToArray();

            if (compressionFactors.Contains(desiredFrequencyLoweringCompressionMode))
            {
                actualFrequencyLoweringCompressionMode = desiredFrequencyLoweringCompressionMode;
            }
            else
            {
                // If the desired mode is not allowed, the smallest allowed factor is used. An
                // empty domain makes Last throw.
                actualFrequencyLoweringCompressionMode = compressionFactors.Last();
            }
        }

        /// <summary>
        /// Set Frequency Lowering Compression Mode
        /// </summary>
        /// <param name="actualFrequencyLoweringCompressionMode">The Actual Frequency Lowering Compression Mode</param>
        /// <param name="FrequencyLoweringCompression">The Frequency Lowering Compression Mode</param>
        [PropertyTransformation()]
        public static void SetFrequencyLoweringCompressionTransformation(string actualFrequencyLoweringCompressionMode, out string FrequencyLoweringCompression)
        {
            FrequencyLoweringCompression = actualFrequencyLoweringCompressionMode;
        }

        /// <summary>
        /// Calculate the resample transfer function
        /// </summary>
        /// <param name="frequencyLoweringCompressionUpSampleTable">The Frequency Lowering Compression Up Sample Table property</param>
        /// <param name="frequencyLoweringCompressionDnSampleTable">The Frequency Lowering Compression Down Sample Table property</param>
        /// <param name="frequencyLoweringCompression">The Frequency Lowering Compression property</param>
        /// <param name="frequencyLoweringResampleCoeffFir11">The Frequency Lowering Resample Coefficents Fir11 property</param>
        /// <param name="frequencyLoweringResampleCoeffTwoPoles">The Frequency Lowering Resample Coefficents Two Poles property</param>
        /// <param name="frequencyLoweringResampleCoeffFirSym5">The Frequency Lowering Resample Coefficents Symmetric FIR5 property</param>
        /// <param name="frequencyLoweringResampleTransferFunction">The Frequency Lowering Resample Transfer Function</param>
        [PropertyTransformation()]
        public static void CalculateResampleTransferFunctionTransformation(Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, string frequencyLoweringCompression, Vector frequencyLoweringResampleCoeffFir11, Vector frequencyLoweringResampleCoeffTwoPoles, Vector frequencyLoweringResampleCoeffFirSym5, out double[] frequencyLoweringResampleTransferFunction)
        {
            frequencyLoweringResampleTransferFunction = new double[256];

            var cur_fsresample = frequencyLoweringCompressionUpSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray();
            var cur_fsresample_down = frequencyLoweringCompressionDnSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray();

            // get Freq low
            var cur_fsresample_ration = cur_fsresample_down.First() / (double)cur_fsresample.First();

            // The grid runs from 0 to pi times the ratio, in 256 points. Example: ratio 0.75 ends
            // at 0.75 pi.
            var b_0011 = MathNet.Numerics.LinearAlgebra.Matlab.linspace(0, Math.PI * cur_fsresample_ration, 256);

            var p_coef_p = MathNet.Numerics.LinearAlgebra.Vector.Ones(1);
            // The leading 1 makes the denominator [1, a1, a2] for the two-pole stage.
            var q2_coef_q = frequencyLoweringResampleCoeffTwoPoles / 8388608;
            p_coef_p = MathNet.Numerics.LinearAlgebra.Matlab.valcat(p_coef_p, q2_coef_q);

            var p_coef_z = frequencyLoweringResampleCoeffFir11 / 8388608;

            var delta_fin_fin = MathNet.Numerics.LinearAlgebra.Vector.Zeros(256);
            delta_fin_fin[0] = 1;
            // An impulse is zero-stuffed to double rate and then filtered, giving the impulse
            // response of the first x2 stage.
            var fmod_another = upsampleby2(delta_fin_fin);
            fmod_another = MathNet.Numerics.LinearAlgebra.Matlab.filter(p_coef_z, p_coef_p, fmod_another);

            // Insert Zero
            var fmod_1 = upsampleby2(fmod_another);

            // FIRsym Interpolation LP-filter
            var filt_x0b = frequencyLoweringResampleCoeffFirSym5 / 8388608;
            var filt_0_h0 = MathNet.Numerics.LinearAlgebra.Vector.Zeros(filt_x0b.Length * 2);
            // The six taps are ordered c0, c2, c1, c1, c2, c0.
            filt_0_h0[0] = filt_0_h0[5] = filt_x0b[0];
            filt_0_h0[1] = filt_0_h0[4] = filt_x0b[2];
            filt_0_h0[2] = filt_0_h0[3] = filt_x0b[1];
            fmod_1 = MathNet.Numerics.LinearAlgebra.Matlab.filter(filt_0_h0, 1, fmod_1);

            MathNet.Numerics.LinearAlgebra.Vector fmod;
            // x2 uses the first stage only, while x4 also applies the second zero-stuff and the
            // symmetric filter. Either path is then decimated by the down factor.
            switch (cur_fsresample.First())
            {
                case 2:
                    fmod = downsample(fmod_another, cur_fsresample_down.First());
                    break;
                case 4:
                    fmod = downsample(fmod_1, cur_fsresample_down.First());
                    break;
                default:
                    throw new Exception("Upsample value not supported");
            }

            // The response is scaled by down/up to undo the gain of the up/down chain.
            frequencyLoweringResampleTransferFunction = (double[])(MathNet.Numerics.LinearAlgebra.Matlab.abs(MathNet.Numerics.LinearAlgebra.Matlab.freqz(fmod, 1, b_0011)) * cur_fsresample_ration);
        }

        /// <summary>
        /// Calculate the Frequency Lowering Phase Rotation's Target Frequency Shift
        /// </summary>
        /// <param name="freqLow_Kneepoint">The Frequency Lowering Kneepoint</param>
        /// <param name="frequencyLoweringCompression">The Frequency Lowering Compression selected</param>
        /// <param name="frequencyLoweringActualBandsplitTable">The Frequency Lowering Actual Bandsplit Table</param>
        /// <param name="frequencyLoweringCompressionUpSampleTable">The Frequency Lowering Compression Up Sample Table property</param>
        /// <param name="frequencyLoweringCompressionDnSampleTable">The Frequency Lowering Compression Down Sample Table property</param>
        /// <param name="frequencyLoweringPhsrotTargetFreqShift">The Frequency Lowering Phase Rotation Target Frequency Shift property</param>
        [PropertyTransformation()]
        public static void CalculateFrequencyLoweringPhsrotTargetFreqShiftTransformation(string freqLow_Kneepoint, string frequencyLoweringCompression, Pair<string, short>[] frequencyLoweringActualBandsplitTable, Pair<string, short>[] frequencyLoweringCompressionUpSampleTable, Pair<string, short>[] frequencyLoweringCompressionDnSampleTable, out string frequencyLoweringPhsrotTargetFreqShift)
        {
            var cur_fsresample = frequencyLoweringCompressionUpSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray();
            var cur_fsresample_down = frequencyLoweringCompressionDnSampleTable.Where(symbol => symbol.First == frequencyLoweringCompression).Select(symbol => symbol.Second).ToArray();
            var actualbandsplit = frequencyLoweringActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second).ToArray();

            // Both tables must contain the current compression string, or First throws.
            var cur_fsresample_ration = cur_fsresample_down.First() / (double)cur_fsresample.First();

            ////fixed point version
            frequencyLoweringPhsrotTargetFreqShift = Convert.ToString((short)(actualbandsplit.First() - (cur_fsresample_ration * actualbandsplit.First())), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Calculate the Frequency Lowering Phase Rotation's Actual Frequency Shift
        /// </summary>
        /// <param name="sampleRate">The Sample Rate</param>
        /// <param name="blockSize">The block size</param>
        /// <param name="frequencyLoweringPhsrotTargetFreqShift">The Frequency Lowering Phase Rotation Target Frequency Shift property</param>
        /// <param name="frequencyLoweringPhsrotActualFreqShift">The Frequency Lowering Phase Rotation Actual Frequency Shift property</param>
        [PropertyTransformation()]
        public static void CalculateFrequencyLoweringPhsrotActualFreqShiftTransformation(int sampleRate, short blockSize, string frequencyLoweringPhsrotTargetFreqShift, out short frequencyLoweringPhsrotActualFreqShift)
        {
            // The target is a string holding a whole number of Hz, as produced by the target-shift
            // transformation.
            short targetFreqShift = Convert.ToInt16(frequencyLoweringPhsrotTargetFreqShift, CultureInfo.InvariantCulture);
            var accuracyTolerance = 0.05;
            // sampleRate is narrowed to short, so rates above 32767 do not keep their value.
            // getPhsrotsetup throws when no block divisor reaches the 5 % tolerance.
            PhsrotSetupVariables actualPhsrotSetup = getPhsrotsetup((short)sampleRate, blockSize, targetFreqShift, accuracyTolerance);
            frequencyLoweringPhsrotActualFreqShift = actualPhsrotSetup.ActualFreqShift;
        }

        /// <summary>
        /// Calculate the Frequency Lowering Tempo Search Window Length depending on the choise of bandsplit table
        /// </summary>
        /// <param name="sampleRate">The Sample Rate</param>
        /// <param name="freqLow_Kneepoint">The Frequency Lowering Kneepoint</param>
        /// <param name="frequencyLoweringActualBandsplitTable">The Frequency Lowering Actual Bandsplit Table</param>
        /// <param name="frequencyLoweringTempoSearchWindowLength">The Frequency Lowering Tempo Search Window Length</param>
        [PropertyTransformation()]
        public static void CalculateFrequencyLoweringTempoSearchWindowLengthTransformation(int sampleRate, string freqLow_Kneepoint, Pair<string, short>[] frequencyLoweringActualBandsplitTable, out string frequencyLoweringTempoSearchWindowLength)
        {
            var actualbandsplit = frequencyLoweringActualBandsplitTable.Where(symbol => symbol.First == freqLow_Kneepoint).Select(symbol => symbol.Second).ToArray();

            // The window is ceil(sampleRate / bandsplit), limited to 10..34. Example: 20833 / 2031
            // = 10.26, giving 11.
            int SearchWindowLength = (int)Math.Ceiling((double)sampleRate / (double)(actualbandsplit.First()));

            if (SearchWindowLength < 10)
            {
                SearchWindowLength = 10;
            }

            if (SearchWindowLength > 34)
            {
                SearchWindowLength = 34;
            }

            frequencyLoweringTempoSearchWindowLength = SearchWindowLength.ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region Value Domains

        /// <summary>
        /// Determine the possible domain values of Frequency Lowering Compression Ratio
        /// </summary>
        /// <param name="frequencyLoweringPossibleCompressionRatios">The Frequency Lowering Possible Ratios property</param>
        [ValueDomainCoordinator("FreqLow.CompressionRatio", "FrequencyLoweringPossibleCompressionRatios")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringPossibleCompressionRatios", Justification = "Validated by the generated source somewhere else.")]
        public static IEnumerable<string> SetFrequencyLoweringCompressionRatioDomain(string[] frequencyLoweringPossibleCompressionRatios)
        {
            // set possible compression ratios
            return frequencyLoweringPossibleCompressionRatios;
        }

        /// <summary>
        /// Determine the possible domain values of Frequency Lowering Compression Mode
        /// </summary>
        /// <param name="freqLow_Kneepoint">The Frequency Lowering Kneepoint</param>
        /// <param name="frequencyLoweringHilbertTransformMinFreq">Minimum allowed frequency for Hilbert transformer</param>
        /// <param name="frequencyLoweringCompressionUpSampleTable">Up-sample values for compression factors</param>
        [ValueDomainCoordinator("FrequencyLoweringCompressionMode", "FreqLow.Kneepoint", "FrequencyLoweringHilbertTransformMinFreq", "FrequencyLoweringCompressionUpSampleTable")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "frequencyLoweringCompressionUpSampleTable", Justification = "Validated by the generated source somewhere else.")]
        public static IEnumerable<string> SetFrequencyLoweringCompressionModeDomain(string freqLow_Kneepoint, short frequencyLoweringHilbertTransformMinFreq, Pair<string, short>[] frequencyLoweringCompressionUpSampleTable)
        {
            var CompressionModes = frequencyLoweringCompressionUpSampleTable.Select(symbol => symbol.First);

            // This parses with the current culture. Kneepoint strings are plain integers, so it
            // does not matter here.
            var freqLow_KneepointShort = Convert.ToInt16(freqLow_Kneepoint);

            var up = new List<string>();

            foreach (var mode in CompressionModes)
            {
                // The loop breaks at the first factor whose lowered kneepoint falls under the
                // Hilbert minimum, so the table must list factors from largest to smallest.
                // Example: kneepoint 2000 with minimum 900 gives 0.75 * 2000 = 1500 and 0.5 * 2000
                // = 1000, so both are kept.
                if (Convert.ToDouble(mode, CultureInfo.InvariantCulture.NumberFormat) * freqLow_KneepointShort < frequencyLoweringHilbertTransformMinFreq)
                {
                    break;
                }

                up.Add(mode);
            }

            return up;
        }
        #endregion

        #region Local Functions (FL)

        /// <summary>
        /// Matrix x2 up-sampling algorithm
        /// </summary>
        /// <param name="fin">Vector to be up-sampled x2</param>
        /// <returns>Upsampled Vector</returns>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Upsampled", Justification = "Imported from matlab code for faroe. Kept for reference")]
        public static Vector upsampleby2(Vector fin)
        {
            var f_out = MathNet.Numerics.LinearAlgebra.Vector.Zeros(2 * fin.Length);
            for (int i = 0; i < f_out.Length; ++i)
            {
                // Even outputs copy the input and odd ones stay zero. Example: [a, b] becomes [a,
                // 0, b, 0].
                if (!((i & 1) == 1))
                {
                    f_out[i] = fin[i >> 1];
                }
            }

            return f_out;
        }

        /// <summary>
        /// Matrix downsampling
        /// </summary>
        /// <param name="fin">Vector to be downsampled</param>
        /// <param name="dn">Downsampling factor</param>
        /// <returns>Dowsampled vector</returns>
        public static Vector downsample(Vector fin, int dn)
        {
            // Keeps samples 0, dn, 2dn and so on, giving ceil(length / dn) values. Example: 512
            // samples with dn 3 gives 171.
            var dsOut = Vector.Zeros((int)Math.Ceiling(fin.Length / (double)dn));
            int setValue = 0;
            for (int i = 0; i < fin.Length; ++i)
            {
                if (i % dn == 0)
                {
                    dsOut[setValue++] = fin[i];
                }
            }

            return dsOut;
        }

        /// <summary>
        /// Set up the PHSROT variables
        /// </summary>
        /// <param name="fs">The sample frequency</param>
        /// <param name="blockSize">The block Size</param>
        /// <param name="targetFreqShift">The target frequency shift</param>
        /// <param name="tol">tolerance in (0-1) range</param>
        /// <returns>Phase Rotation setup</returns>
        public static PhsrotSetupVariables getPhsrotsetup(short fs, short blockSize, short targetFreqShift, double tol)
        {
            PhsrotSetupVariables phsrotVariables = new PhsrotSetupVariables();

            // Resolution of DMA implementation
            short bufferSize = 256;

            // nhold*nloop == blockSize
            short nloop_min = 1;
            short nloop_max = blockSize;
            short nhold = 0;
            double tol_act = Double.MaxValue;
            double freqShift_act_error = 0;
            double freqShift_act_float = 0;

            // Divisors are tried from smallest upward and the first one within tol ends the
            // search. A coarser hold is therefore only used when finer ones miss the tolerance.
            for (short nloop_w = nloop_min; nloop_w < nloop_max + 1; nloop_w++)
            {
                // find proper divisor in this way
                if (blockSize / nloop_w * nloop_w == blockSize)
                {
                    // The number of buffer steps per hold block is target * 256 * nloop / fs.
                    // Example: target 1000 Hz, fs 20000, nloop 1 gives 12.8, which rounds to 13
                    // with relative error 0.2 / 12.8 ≈ 0.016, so the search stops at nhold 1.
                    freqShift_act_float = (Convert.ToDouble(targetFreqShift)) * bufferSize * nloop_w / fs;
                    freqShift_act_error = Math.Round(freqShift_act_float);

                    // MATLAB edit: in case that there would create a stall in PHSROT
                    if ((short)freqShift_act_error == 0)
                    {
                        // A rounded step of zero would make the rotation never advance, so that
                        // divisor is skipped even when its error is small.
                        continue;
                    }

                    // relative absolute error
                    double temp_tol = Math.Abs(freqShift_act_float - freqShift_act_error) / Math.Abs(freqShift_act_float);
                    if (temp_tol < tol_act)
                    {
                        tol_act = temp_tol;
                        nhold = nloop_w;

                        // Adding-a-break-to-the-search-loop-when-within-tolerance-to-improve-code-efficiency
                        if (temp_tol < tol)
                        {
                            break;
                        }
                    }
                }
            }

            // nhold stays zero when every divisor rounds to a zero step.
            if (nhold == 0)  // Was not able to make a division of the block size
            {
                throw new System.ArgumentException("Fixed point phase rotation will fail to meet desired target frequency shift");
            }
            else
            {
                phsrotVariables.NHold = nhold;
                phsrotVariables.NLoop = (short)(blockSize / nhold);
                // The increment takes the opposite sign of the requested shift.
                phsrotVariables.Inc = (short)(freqShift_act_error * (short)(Math.Sign(targetFreqShift)) * -1);

                // Setup fails when the best divisor found is still outside tol.
                if (tol_act > tol)
                {
                    throw new System.ArgumentException("Fixed point phase rotation frequency is inaccurate");
                }
            }

            ////% the actual frequency shift
            var present_act = (freqShift_act_error / nhold) / bufferSize * 2 * Math.PI;
            phsrotVariables.ActualFreqShift = (short)Math.Round(present_act * fs / 2 / Math.PI);
            return phsrotVariables;
        }

        /// <summary>
        /// Apply the mapping Function value
        /// </summary>
        /// <param name="fin">Gain Handle Frequencies</param>
        /// <param name="freqshift">The frequency shift</param>
        /// <param name="compressionfactor">The compression Factor</param>
        /// <param name="kneepoint">Current Kneepoint</param>
        /// <returns>The mapping Function M</returns>
        public static Vector MappingFunctionM(Vector fin, int freqshift, double compressionfactor, int kneepoint)
        {
            var M = fin.Clone();
            // This assumes fin ascends, so values above the kneepoint are the tail that gets
            // overwritten. Values at or below the kneepoint keep their frequency.
            var largerThanKneepoint = fin.Where(d => d > kneepoint).ToArray();

            int index = fin.Length - largerThanKneepoint.Length;

            foreach (var f in largerThanKneepoint)
            {
                // Example: 6000 Hz with factor 0.75 and shift 507 maps to 5007 Hz.
                M[index++] = compressionfactor * f + freqshift;
            }

            return M;
        }

        /// <summary>
        /// Calculates the critical band scaling frequency
        /// </summary>
        /// <param name="fin">The input Frequency vector</param>
        /// <returns>The critical band scaling frequency</returns>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "fin", Justification = "Imported from matlab code for faroe. Kept for reference")]
        public static Vector CriticalBandScaling(Vector fin)
        {
            // Example: 1000 Hz gives ln(1 + 4.37) ≈ 1.68, so spacing grows slowly at high
            // frequencies.
            return (MathNet.Numerics.LinearAlgebra.Matlab.log(1 + fin * 0.00437));
        }

        /// <summary>
        /// Calculates the synthesis matrix
        /// </summary>
        /// <param name="nBands">Number of bands</param>
        /// <returns>Synthesis matrix</returns>
        public static Matrix synthesismatrix(int nBands)
        {
            // nBands bands span a real spectrum of 2 * (nBands - 1) points.
            int fftsize = nBands - 1;
            int nfft = 2 * fftsize;

            // The inverse-exponent convention sets the sign used by TransformForward.
            var fourierTrans = new ComplexFourierTransformation(TransformationConvention.InverseExponent);

            var unitmtx = MathNet.Numerics.LinearAlgebra.ComplexMatrix.Identity(nfft, nfft);
            var fftmtx = Matrix.Zeros(nfft);

            for (int n = 0; n < nfft; ++n)
            {
                var row = unitmtx.GetRowVector(n);

                fourierTrans.TransformForward((MathNet.Numerics.Complex[])row);

                fftmtx.SetRowVector((MathNet.Numerics.LinearAlgebra.Vector)row.Real() / nfft, n);
            }

            var synmap = Matrix.Identity(nfft, nBands);
            // The upper rows mirror the lower ones, making the spectrum conjugate-symmetric so the
            // transform is real.
            for (int i2 = nBands, j = nfft - nBands; i2 < nfft; ++i2, --j)
            {
                synmap.SetRowVector(synmap.GetRowVector(j), i2);
            }

            var synmtx = (fftmtx * synmap).GetMatrix(0, fftsize - 1, 0, nBands - 1);

            var flip = Matrix.Identity(fftsize, fftsize);

            for (int i = 0; i < fftsize; ++i)
            {
                flip.SetRowVector(MathNet.Numerics.LinearAlgebra.Matlab.fliplr(flip.GetRowVector(i)), i);
            }

            synmtx = flip * synmtx;

            // A raised-cosine taper is applied to the time-domain rows.
            synmtx = Matrix.Diagonal(0.5 * (1 - MathNet.Numerics.LinearAlgebra.Matlab.cos(2 * Math.PI * (MathNet.Numerics.LinearAlgebra.Matlab.linspace(1, fftsize, fftsize) / nfft)))) * synmtx;
            return synmtx;
        }

        /// <summary>
        /// Calculates the warped Gain
        /// </summary>
        /// <param name="synmtx">The synchronized matrix</param>
        /// <param name="bandGaindB">Band Gain in dB</param>
        /// <param name="fr_invwarped">Invwarped value</param>
        /// <returns>Calculated warped gain</returns>
        public static Vector wrpGain(Matrix synmtx, Vector bandGaindB, Vector fr_invwarped)
        {
            int fftsize = synmtx.RowCount;
            var e = MathNet.Numerics.LinearAlgebra.Vector.Zeros(fftsize);
            for (int i = 0; i < synmtx.RowCount; ++i)
            {
                // Transform to Linear power domain: e=10.^(bandGaindB/20);
                e[i] = MathNet.Numerics.LinearAlgebra.Vector.ScalarProduct(synmtx.GetRowVector(i), MathNet.Numerics.LinearAlgebra.Matlab.pow(Math.E, (bandGaindB * 0.11512925)));
            }

            // The first fftsize - 1 values are appended in reverse, making the response symmetric
            // before freqz.
            e = (MathNet.Numerics.LinearAlgebra.Vector)e.Concat(e.Take(fftsize - 1).Reverse()).ToArray();

            return 20 * MathNet.Numerics.LinearAlgebra.Matlab.log10(MathNet.Numerics.LinearAlgebra.Matlab.abs(MathNet.Numerics.LinearAlgebra.Matlab.freqz(e, 1, fr_invwarped)));
        }

        /// <summary>
        /// Returns the fit value
        /// </summary>
        /// <param name="Gtarget">Target gain</param>
        /// <param name="synmtx">The synchronized matrix</param>
        /// <param name="fr_invwarped">Invwarped value</param>
        /// <param name="bandBinWeight">The band bin weight matrix</param>
        /// <param name="bandGain">Band Gain</param>
        /// <param name="stopFactor">Value for stopping the calculation if reached</param>
        /// <param name="maxItt">Maximum allowed number of iterations</param>
        /// <param name="firstBin">First gain value</param>
        /// <param name="lastBin">Last Gain value</param>
        /// <param name="slopeLimit">Value for limiting the change of knee points</param>
        /// <returns>The fit value</returns>
        public static Vector wrpFit(Vector Gtarget, Matrix synmtx, Vector fr_invwarped, Matrix bandBinWeight, Vector bandGain, double stopFactor, int maxItt, int firstBin, int lastBin, int slopeLimit)
        {
            int calls = 0;
            double error = 10000;
            var fitV = MathNet.Numerics.LinearAlgebra.Vector.Zeros(bandGain.Length);
            for (int i = 0; i < bandGain.Length; ++i)
            {
                fitV[i] = bandGain[i];
            }

            var oldError = error;

            while (calls < maxItt)
            {
                var yg = wrpGain(synmtx, fitV, fr_invwarped);

                var error_vec = Gtarget - yg;
                oldError = error;
                error = MathNet.Numerics.LinearAlgebra.Matlab.sum(MathNet.Numerics.LinearAlgebra.Matlab.abs(error_vec));

                // The fit stops as soon as the error fails to drop below stopFactor times the
                // previous error. Otherwise, with an error that keeps shrinking, it runs until
                // maxItt.
                if (error >= stopFactor * oldError)
                {
                    break;
                }

                // Bin range check
                for (int i = firstBin; i < lastBin + 1; i++)
                {
                    fitV[i] = fitV[i] + MathNet.Numerics.LinearAlgebra.Matlab.sum(error_vec * bandBinWeight.GetRowVector(i));
                }

                // Slope limit validation
                var fyyAGC = validate_slope(fitV, slopeLimit);

                // Bin range check
                for (int i = firstBin; i < lastBin + 1; i++)
                {
                    fitV[i] = fyyAGC[i];
                }

                ++calls;
            }

            return fitV;
        }

        /// <summary>
        /// Function to maps the handles to bands using interpolation
        /// </summary>
        /// <param name="x">The X-vector argument</param>
        /// <param name="y">The Y-vector argument</param>
        /// <param name="xi">The Xi-vector argument</param>
        /// <param name="type">The type of interpolation</param>
        /// <returns>The mapped value between the gain handles and the bands</returns>
        public static Vector Handles2Bands(Vector x, Vector y, Vector xi, string type)
        {
            MathNet.Numerics.LinearAlgebra.Interp1Type interpolationType;
            switch (type)
            {
                case "pchip":
                    {
                        interpolationType = MathNet.Numerics.LinearAlgebra.Interp1Type.Cubic;
                        break;
                    }

                case "linear":
                    {
                        interpolationType = MathNet.Numerics.LinearAlgebra.Interp1Type.Linear;
                        break;
                    }

                default:
                    {
                        // Only "pchip" (cubic) and "linear" are accepted.
                        throw new Exception("FrequencyLowering handles2bands not supported interpolation");
                    }
            }

            var yi = MathNet.Numerics.LinearAlgebra.Matlab.interp1(x, y, xi, interpolationType);
            for (int i = 0; i < yi.Length; ++i)
            {
                // Points outside x keep the nearest end value instead of extrapolating.
                if (xi[i] < x[0])
                {
                    yi[i] = y[0];
                }
                else if (xi[i] > x[x.Length - 1])
                {
                    yi[i] = y[x.Length - 1];
                }
            }

            return yi;
        }

        /// <summary>
        /// Validates the slope of the vector (e) to not exceed the limits of maximal slope
        /// </summary>
        /// <param name="x">input vector</param>
        /// <param name="max_slope">Maximal slope valid for vector x</param>
        /// <returns>The curvature validated vector</returns>
        public static Vector validate_slope(Vector x, double max_slope)
        {
            var temp = MathNet.Numerics.LinearAlgebra.Matlab.diff(x);
            // Steps are limited to ±max_slope. Half of each clipped excess is moved to each
            // neighbouring step, and the limit is applied again.
            var new_temp = MathNet.Numerics.LinearAlgebra.Matlab.min(max_slope, MathNet.Numerics.LinearAlgebra.Matlab.max(-max_slope, temp));
            var resid = temp - new_temp;
            var resonv = MathNet.Numerics.LinearAlgebra.Matlab.conv(MathNet.Numerics.LinearAlgebra.Vector.ParseMatlabString("[0.5 0 0.5]"), resid);
            for (int i = 0; i < temp.Length; ++i)
            {
                temp[i] = new_temp[i] + resonv[i + 1];
            }

            new_temp = MathNet.Numerics.LinearAlgebra.Matlab.min(max_slope, MathNet.Numerics.LinearAlgebra.Matlab.max(-max_slope, temp));

            var y = MathNet.Numerics.LinearAlgebra.Vector.Zeros(1);
            y = (MathNet.Numerics.LinearAlgebra.Vector)y.Concat(MathNet.Numerics.LinearAlgebra.Matlab.cumsum(new_temp)).ToArray();

            // The curve is rebuilt from its steps and shifted by the median offset, so the overall
            // level follows the input.
            return y.Add(MathNet.Numerics.LinearAlgebra.Matlab.median(x.Subtract(y)));
        }

        /// <summary>
        /// Function to calculate the smoothed cubic piecewise polynomial, including gain stabilization
        /// </summary>
        /// <param name="x">The X-vector argument</param>
        /// <param name="y">The Y-vector argument</param>
        /// <param name="xi">The Xi-vector argument</param>
        /// <returns>The smoothed cubic piecewise polynomial vector</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Imported from matlab code for faroe. Kept for reference")]
        public static Vector Spline(Vector x, Vector y, Vector xi)
        {
            int n = x.Length;
            var h = MathNet.Numerics.LinearAlgebra.Matlab.diff((Vector)x);
            var div = MathNet.Numerics.LinearAlgebra.Matlab.diff((Vector)y) / h;
            // The system has n - 2 unknowns for the interior second derivatives. The end rows use
            // h[0] / h[1] and h[n-2] / h[n-3], so at least four points are needed.
            var A = MathNet.Numerics.LinearAlgebra.Matrix.Zeros(n - 2, n - 2);
            var b = MathNet.Numerics.LinearAlgebra.Vector.Zeros(n - 2);

            // compute main diagonal and right hand side
            for (int i = 1; i < n - 3; ++i)
            {
                A[i, i] = 2 * (h[i] + h[i + 1]);
                A[i, i - 1] = h[i + 1];
                A[i, i + 1] = h[i];
                b[i] = 3 * (h[i + 1] * div[i] + h[i] * div[i + 1]);
            }

            // special cases for first point
            var s0 = h[0] * h[0] / h[1];
            A[0, 0] = 2 * h[0] + h[1] + s0;
            A[0, 1] = h[0] + s0;
            b[0] = h[1] * div[0] + h[0] * div[1] + 2 * div[1] * (s0 + h[0]);

            // special cases for last point
            var sn = h[n - 2] * h[n - 2] / h[n - 3];
            A[n - 3, n - 3] = 2 * h[n - 2] + h[n - 3] + sn;
            A[n - 3, n - 4] = h[n - 2] + sn;
            b[n - 3] = h[n - 2] * div[n - 3] + h[n - 3] * div[n - 2] + 2 * div[n - 3] * (h[n - 2] + sn);

            // the major spline calculation
            var C = A.Solve(b.ToColumnMatrix());
            var dfirst = -C[0, 0] + 2 * div[0];
            dfirst = dfirst + Math.Pow(h[0] / h[1], 2) * (C[0, 0] + C[1, 0] - 2 * div[1]);
            var dlast = -C[n - 3, 0] + 2 * div[n - 2];
            dlast = dlast + Math.Pow(h[n - 2] / h[n - 3], 2) * (C[n - 4, 0] + C[n - 3, 0] - 2 * div[n - 3]);

            var second_deriv = Vector.Zeros(C.RowCount + 2);
            second_deriv[0] = dfirst;
            second_deriv[n - 1] = dlast;

            for (int i = 1; i < n - 1; ++i)
            {
                second_deriv[i] = C[i - 1, 0];
            }

            var bz = (Vector)y.Where((data, index) => index < n - 1).Select(data => data).ToArray();
            var cz = (Vector)second_deriv.Where((data, index) => index < n - 1).Select(data => data).ToArray();
            var dz = (div - cz) / h;
            var ez = ((Vector)second_deriv.Where((data, index) => index > 0).Select(data => data).ToArray() + cz - 2 * div) / (h * h);
            var yi = Vector.Zeros(xi.Length);

            // find the position of xi in x first
            for (int i = 0; i < xi.Length; ++i)
            {
                int intervalNumber = BinarySearch(x, xi[i]);

                // Nested evaluation of the cubic on the found interval.
                yi[i] = ez[intervalNumber] * (xi[i] - x[intervalNumber + 1]) + dz[intervalNumber];
                yi[i] = yi[i] * (xi[i] - x[intervalNumber]) + cz[intervalNumber];
                yi[i] = yi[i] * (xi[i] - x[intervalNumber]) + bz[intervalNumber];
            }

            return yi;
        }

        /// <summary>
        /// Perform a binary search find the interval
        /// </summary>
        /// <param name="x">input vector</param>
        /// <param name="xi">reference search value</param>
        /// <returns>Lower bound interval such as x[low] &lt; xi and x[low + 1] &gt; xi </returns>
        public static int BinarySearch(Vector x, double xi)
        {
            int n = x.Length;
            int low = 0;
            int high = n - 1;

            // x[low] < xi < x[high]
            if (xi < x[0] || xi > x[n - 1])
            {
                // Points outside x throw. This is why the warped grid's top point is set to
                // exactly pi before the spline is called.
                throw new System.ArgumentException("FrequencyLowering: Spline error, xi is not in the range of x vector");
            }

            // Search for smaller interval around xi
            while (high - low > 1)
            {
                var middle = (low + high) / 2;
                if (x[middle] < xi)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }

            // The result satisfies x[low] < xi <= x[low + 1]; xi equal to x[0] returns 0.
            return low;
        }
        #endregion
    }
}
