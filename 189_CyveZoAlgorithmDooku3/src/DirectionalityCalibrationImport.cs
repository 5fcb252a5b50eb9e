/*
 * Reads directionality calibration settings by dotted key from calibration data handed to the
 * PropertyImport base class, checks each against size and value bounds, and returns them as
 * FilterCoefficients, vectors, nullable scalars, mode-keyed dictionaries or DirChainResponses.
 * Most optional scalars check Exists first and return null when the key is absent. Low-frequency
 * band split coefficients need their per-mode scale read first, because that scale sets the
 * coefficient bounds. Impulse responses are gathered by nested loops over two enums. The only
 * shared state is readonly lookup tables, so the public readers can be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Every reader goes through the base class's Exists, Read or ReadAndValidate. Keys start with
    /// "Dir.", except the two Fmm filter design readers.
    /// </summary>
    public class DirectionalityCalibrationImport : PropertyImport
    {
        // Matlab: Shared::FilterSpec::checkCoefRange
        private const double MinCoefficients =  -1.0;
        private const double MaxCoefficients = 1.0;
        // Matlab: Algo::FixedDirectionality::Calibration::Default::getLowFrequencyBandsplitAllpassCoefficientsExtraHigh
        private const string Bass7BandsplitFilter = "ExtraHigh";
        /// <summary>
        /// Accepted values for both the beamforming and the focus mixing FIR lengths: 1, then the
        /// even numbers 4 through 32.
        /// </summary>
        private readonly int[] _advancedFirTap = { 1, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 };
        /// <summary>
        /// Accepted per-block update counts for both mixing filters: only 1, 2 or 4.
        /// </summary>
        private readonly int[] _advancedUpdateTaps = { 1, 2, 4 };

        /// <summary>
        /// Size lists keyed by band split type: "Short" accepts 1 to 4 coefficients and "Long"
        /// accepts 2 to 5. Any other type string makes the indexer in
        /// ReadLowFreqBandSplitAllPassCoefficients throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, int[]> _arraySizeCoefficients = new()
        {
            { "Short", new[] {1, 2, 3, 4} },
            { "Long", new[] {2, 3, 4, 5} }
        };

        /// <summary>
        /// Band split modes. They are used as key infixes and give the order in which the per-mode
        /// readers and the scale dictionary visit them.
        /// </summary>
        private readonly string[] _modes = { "Low", "Mild", "Medium", "High" };

        // Matlab: Fixed Directional: FdBFillVectorScalesSet
        private readonly int[] _fixedDirectionalityArraySizes = { 2,4,6,8,10,12,14,16,18,20,22,24,26,28,30,32 };

        /// <summary>
        /// Passes the calibration data and the compressed flag straight to PropertyImport.
        /// compressed defaults to true.
        /// </summary>
        public DirectionalityCalibrationImport(string calibrationData, bool compressed = true)
            : base(calibrationData, compressed)
        {
        }

        /// <summary>
        /// Pairs the P filter's B and A vectors into one FilterCoefficients, with B as the first
        /// argument. If either read gives null, the whole result is null, so a caller gets both
        /// parts or nothing.
        /// </summary>
        public FilterCoefficients DirectionalityPCoefficients()
        {
            Vector a = ReadAndValidate("Dir.PZeroDegreesCancellationFilter.A", 2, -2.0, 2.0);
            // B is read with the list of even sizes 2 through 20. A is read with the single size
            // 2. Both share the -2 to 2 value range.
            Vector b = ReadAndValidate("Dir.PZeroDegreesCancellationFilter.B", new[] {2, 4, 6, 8, 10, 12, 14, 16, 18, 20}, -2.0, 2.0);
            // A slice of A built by slice.init(1, 1, 1) is passed as the second argument, while B
            // is passed whole.
            return a is null || b is null ? null : new FilterCoefficients(b, a[slice.init(1, 1, 1)]);
        }

        public int? DirectionalityPDelay()
        {
            // Exists is checked first so that an absent key gives null instead of reaching
            // ReadAndValidate. The (int?) cast gives both branches of the conditional the same
            // nullable type. Accepted delays are 1 to 20.
            return PropertyImport.Exists("Dir.PfilterParallelDelay") ? (int?)ReadAndValidate<int>("Dir.PfilterParallelDelay", 1, 20) : null;  // Matlab: Ts.Algo.Ear.Dir.PfilterParallelDelay.validate
        }

        /// <summary>
        /// Both halves of the B equalization filter are read with size 3 and passed whole. This
        /// differs from the P and K readers, which slice A.
        /// </summary>
        public FilterCoefficients DirectionalityBCoefficients()
        {
            Vector a = ReadAndValidate("Dir.BNoiseReferenceEqualizationFilter.A", 3, -2.0, 2.0);
            Vector b = ReadAndValidate("Dir.BNoiseReferenceEqualizationFilter.B", 3, -2.0, 2.0);
            return a is null || b is null ? null : new FilterCoefficients(b, a);
        }

        /// <summary>
        /// Same shape as the P reader under the K180 keys: B takes the even sizes 2 to 20, A has
        /// size 2 and is sliced before use, and the result is null if either read is null.
        /// </summary>
        public FilterCoefficients DirectionalityKCoefficients()
        {
            Vector a = ReadAndValidate("Dir.K180DegreesCancellationFilter.A", 2, -2.0, 2.0);
            Vector b = ReadAndValidate("Dir.K180DegreesCancellationFilter.B", new[] {2, 4, 6, 8, 10, 12, 14, 16, 18, 20}, -2.0, 2.0);
            return a is null || b is null ? null : new FilterCoefficients(b, a[slice.init(1, 1, 1)]);
        }

        public int? DirectionalityKDelay()
        {
            // Same Exists-to-null pattern as the P delay, with the same 1 to 20 range.
            return PropertyImport.Exists("Dir.KfilterParallelDelay") ? (int?)ReadAndValidate<int>("Dir.KfilterParallelDelay", 1, 20) : null; // Matlab: Ts.Algo.Ear.Dir.KfilterParallelDelay.validate
        }

        public Vector DirectionalityHCoefficients()
        {
            // Returns the vector as read, with no pairing and no null check of its own. The size
            // list is the even values 2 through 32, and values lie in -2 to 2.
            return ReadAndValidate("Dir.HFirFilterInit", new[] {2, 4, 6, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32}, -2.0, 2.0);
        }

        public int? DirectionalityHDelay()
        {
            // Accepted range is 1 to 32, wider than the 1 to 20 allowed for the P and K delays.
            return PropertyImport.Exists("Dir.HfilterParallelDelay") ? (int?)ReadAndValidate<int>("Dir.HfilterParallelDelay", 1, 32) : null;   // Matlab: Ts.Algo.Ear.Dir.HfilterParallelDelay.validate
        }

        public Vector DirectionalityMinimalAdaptationThresholdForAbwa()
        {
            // Four thresholds, each in 0 to 1. There is no Exists guard, so whatever
            // ReadAndValidate returns for an absent key is passed on unchanged.
            return ReadAndValidate("Dir.MinimalAdaptationThresholdForABWA", 4, 0, 1);
        }

        public Vector DirectionalityMaximalAdaptationThresholdForAbwa()
        {
            // Same four-element, 0 to 1 read as the minimal thresholds, under the maximal key.
            return ReadAndValidate("Dir.MaximalAdaptationThresholdForABWA", 4, 0, 1);
        }
        
        public double? DirectionalityUpperAdaptationThreshold()
        {
            // Single threshold in 0 to 1, returned as null when the key is absent.
            return PropertyImport.Exists("Dir.UpperAdaptationThreshold") ? (double?)ReadAndValidate<double>("Dir.UpperAdaptationThreshold", 0, 1) : null;
        }

        public int[] DirectionalityBandSplitCutOffFrequency()
        {
            // Reads four cut-off values between 0 and 10416.5 as doubles.
            Vector frequencies = ReadAndValidate("Dir.BandSplitCutOffFrequenciesRange", 4, 0, 10416.5);
            // A null read returns null before conversion. Otherwise ConversionsExtensions.ToInt24
            // turns the vector into an int[].
            return frequencies is null ? null : ConversionsExtensions.ToInt24(frequencies);
        }

        public double? DirectionalityMicrophoneNoisePower()
        {
            // Average microphone noise power, accepted between 0 and 100.
            return PropertyImport.Exists("Dir.bmns.avMicNoisePower") ? (double?)ReadAndValidate<double>("Dir.bmns.avMicNoisePower", 0.000, 100.000) : null;
        }

        public double? DirectionalityBmnsMicrophoneNoiseLevelBoost()
        {
            // Range is -500 to 20 dB. The lower bound also serves as the off value tested by the
            // Enable method below.
            return PropertyImport.Exists("Dir.bmns.adaptiveDirPattern.micNoiseLevelBoostInDb") 
                ? (double?)ReadAndValidate<double>("Dir.bmns.adaptiveDirPattern.micNoiseLevelBoostInDb", -500.000, 20.000) : null;
        }

        public bool? DirectionalityBmnsMicrophoneNoiseLevelBoostEnable()
        {
            var dirMicNoiseLevelBoost = DirectionalityBmnsMicrophoneNoiseLevelBoost();
            // Derived from the boost rather than from its own key. It is null when the boost key
            // is absent, false when the boost is exactly -500, and true above that; for example,
            // -499.5 gives true and -500 gives false.
            return dirMicNoiseLevelBoost is null ? (bool?)null : dirMicNoiseLevelBoost > -500;
        }

        // Matlab: Algo::FixedDirectionality::Calibration::FixedDirectionalityCalibrationImport::FixedBmnsMicrophoneNoiseLevelBoost
        public double? FixedDirectionalityBmnsMicrophoneNoiseLevelBoost()
        {
            // Same -500 to 20 dB range as the adaptive pattern, read from the fixed pattern key.
            return PropertyImport.Exists("Dir.bmns.fixedDirPattern.micNoiseLevelBoostInDb")
                ? (double?)ReadAndValidate<double>("Dir.bmns.fixedDirPattern.micNoiseLevelBoostInDb", -500.000, 20.000) : null;
        }

        public bool? FixedDirectionalityBmnsMicrophoneNoiseLevelBoostEnable()
        {
            var dirMicNoiseLevelBoost = FixedDirectionalityBmnsMicrophoneNoiseLevelBoost();
            // Applies the same -500 test as the adaptive Enable method to the fixed pattern boost,
            // so the fixed switch depends only on the fixed key.
            return dirMicNoiseLevelBoost is null ? (bool?)null : dirMicNoiseLevelBoost > -500;
        }

        public double? FixedDirectionalityBmnsPinnaRestorationMicrophoneNoiseLevelBoost()
        {
            // Pinna restoration boost, with the same -500 to 20 dB range and Exists-to-null
            // behaviour as the other two boosts.
            return PropertyImport.Exists("Dir.bmns.pinnaRestorationPattern.micNoiseLevelBoostInDb")
                ? (double?)ReadAndValidate<double>("Dir.bmns.pinnaRestorationPattern.micNoiseLevelBoostInDb", -500.000, 20.000) : null;
        }

        public bool? FixedDirectionalityBmnsPinnaRestorationMicrophoneNoiseLevelBoostEnable()
        {
            var dirPinnaRestorationMicNoiseLevelBoost = FixedDirectionalityBmnsPinnaRestorationMicrophoneNoiseLevelBoost();
            // Null when the pinna restoration key is absent, false at exactly -500, and true
            // above.
            return dirPinnaRestorationMicNoiseLevelBoost is null ? (bool?)null : dirPinnaRestorationMicNoiseLevelBoost > -500;
        }

        public int? DirectionalityBmnsStnGoToDirThldBmnpMargin()
        {
            // Integer margin from 0 to 100 for the stationary case; the non-stationary margin
            // below uses the same range.
            return PropertyImport.Exists("Dir.bmns.stnGoToDirThldBmnpMarginIndB") ? (int?)ReadAndValidate<int>("Dir.bmns.stnGoToDirThldBmnpMarginIndB", 0, 100) : null;
        }

        public int? DesiredDirectionalityBmnsNonstnGoToDirThldBmnpMargin()
        {
            // Same 0 to 100 integer range as the stationary margin, read from the non-stationary
            // key.
            return PropertyImport.Exists("Dir.bmns.nonstnGoToDirThldBmnpMarginIndB") ? (int?)ReadAndValidate<int>("Dir.bmns.nonstnGoToDirThldBmnpMarginIndB", 0, 100) : null;
        }

        public double? DirectionalityBmnsSteeringFactorAttCntInitTime()
        {
            // This and the four following steering factor and counter times share the 0 to 100
            // range and the Exists-to-null pattern.
            return PropertyImport.Exists("Dir.bmns.steeringFactorAttCntInitInSec") ? (double?)ReadAndValidate<double>("Dir.bmns.steeringFactorAttCntInitInSec", 0, 100) : null;
        }

        public double? DirectionalityBmnsNonStnDoNotGoToDirCntInitTime()
        {
            return PropertyImport.Exists("Dir.bmns.nonStnDoNotGoToDirCntInitInSec") ? (double?)ReadAndValidate<double>("Dir.bmns.nonStnDoNotGoToDirCntInitInSec", 0, 100) : null;
        }

        public double? DirectionalityBmnsSteeringFactorMinTcAttStnTime()
        {
            return PropertyImport.Exists("Dir.bmns.steeringFactorMinTcAttStnInSec") ? (double?)ReadAndValidate<double>("Dir.bmns.steeringFactorMinTcAttStnInSec", 0, 100) : null;
        }

        public double? DirectionalityBmnsSteeringFactorMinTcAttNonStnTime()
        {
            return PropertyImport.Exists("Dir.bmns.steeringFactorMinTcAttNonStnInSec") ? (double?)ReadAndValidate<double>("Dir.bmns.steeringFactorMinTcAttNonStnInSec", 0, 100) : null;
        }

        public double? DirectionalityBmnsSteeringFactorMinTcRelInTime()
        {
            return PropertyImport.Exists("Dir.bmns.steeringFactorMinTcRelInSec") ? (double?)ReadAndValidate<double>("Dir.bmns.steeringFactorMinTcRelInSec", 0, 100) : null;
        }

        public double? DirectionalityBmnsSteeringFactorMinValue()
        {
            // Unlike the times above, the minimum steering factor is limited to 0 to 1.
            return PropertyImport.Exists("Dir.bmns.steeringFactorMinValue") ? (double?)ReadAndValidate<double>("Dir.bmns.steeringFactorMinValue", 0, 1) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.fd.beamformingMixing.filters.numerator.nrTaps / Ts.Algo.Ear.Dir.fd.focusMixing.filters.numerator.nrTaps
        public Dictionary<string, int> FixedDirectionalityAdvancedMixingTaps()
        {
            // Both lengths must be one of the values in _advancedFirTap. There is no Exists check
            // here, so the result depends only on what ReadAndValidate<int> returns.
            var dirMixingTap = ReadAndValidate<int>("Dir.fd.beamformingMixing.firLength", _advancedFirTap);
            // The key follows the same naming as the beamforming mixing key above.
            var focusMixingTap = ReadAndValidate<int>("Dir.fd.focusMixing.firLength", _advancedFirTap);
            // A zero for either length is treated as not available and makes the whole result
            // null. Otherwise the two lengths are stored under the enum names from ToString; for
            // example, lengths 16 and 8 give DIR mapped to 16 and FOC mapped to 8.
            return dirMixingTap == 0 || focusMixingTap == 0 ? null : new()
            {
                {AdvancedMixingBassStates.DIR.ToString(), dirMixingTap},
                {AdvancedMixingBassStates.FOC.ToString(), focusMixingTap}
            };
        }

        // Matlab: Ts.Algo.Ear.Dir.fd.beamformingMixing.filters.numerator.nrTapsUpdPerBlock / Ts.Algo.Ear.Dir.fd.focusMixing.filters.numerator.nrTapsUpdPerBlock
        public Dictionary<string, int> FixedDirectionalityAdvancedMixingUpdateTaps()
        {
            // Update counts per block must be one of 1, 2 or 4, taken from _advancedUpdateTaps.
            var ctrlBusDirMagicUpdate = ReadAndValidate<int>("Dir.fd.beamformingMixing.nrTapsUpdPerBlock", _advancedUpdateTaps);
            var ctrlBusFocusMagicUpdate = ReadAndValidate<int>("Dir.fd.focusMixing.nrTapsUpdPerBlock", _advancedUpdateTaps);
            // Uses the same zero-means-absent rule and the same DIR and FOC keys as the tap length
            // dictionary, so callers can index both dictionaries the same way.
            return ctrlBusDirMagicUpdate == 0 || ctrlBusFocusMagicUpdate == 0 ? null : new()
            {
                {AdvancedMixingBassStates.DIR.ToString(), ctrlBusDirMagicUpdate},
                {AdvancedMixingBassStates.FOC.ToString(), ctrlBusFocusMagicUpdate}
            };
        }

        public double? FixedDirectionalityAdvancedNlmsStepSize()
        {
            // This and the following NLMS settings share one key prefix, and each returns null
            // when its own key is absent.
            return PropertyImport.Exists("Dir.fd.focusAndBeamformingMixing.nlmsStepSize") ? (double?)ReadAndValidate<double>("Dir.fd.focusAndBeamformingMixing.nlmsStepSize", 0, 1) : null;
        }

        public double? FixedDirectionalityAdvancedNlmsMinStepSize()
        {
            // The lower bound is 0.00000012, not 0, so a zero minimum step lies outside the
            // accepted range, while the maximum step below may be 0.
            return PropertyImport.Exists("Dir.fd.focusAndBeamformingMixing.nlmsMinStep") ? (double?)ReadAndValidate<double>("Dir.fd.focusAndBeamformingMixing.nlmsMinStep", 0.00000012, 1) : null;
        }

        public double? FixedDirectionalityAdvancedNlmsMaxStepSize()
        {
            return PropertyImport.Exists("Dir.fd.focusAndBeamformingMixing.nlmsMaxStep") ? (double?)ReadAndValidate<double>("Dir.fd.focusAndBeamformingMixing.nlmsMaxStep", 0, 1) : null;
        }

        public double? FixedDirectionalityAdvancedSmoothPower()
        {
            return PropertyImport.Exists("Dir.fd.focusAndBeamformingMixing.powerSmoothingSettlingTime") ? (double?)ReadAndValidate<double>("Dir.fd.focusAndBeamformingMixing.powerSmoothingSettlingTime", 0, 1) : null;
        }

        public double? FixedDirectionalityAdvancedNlmsNormalizationInputPowerBias()
        {
            // The input power bias allows 0 to 100, wider than the 0 to 1 of the neighbouring step
            // and smoothing settings.
            return PropertyImport.Exists("Dir.fd.focusAndBeamformingMixing.nlmsNormalizationInputPowerBias") ? (double?)ReadAndValidate<double>("Dir.fd.focusAndBeamformingMixing.nlmsNormalizationInputPowerBias", 0, 100) : null;
        }

        public double? FixedDirectionalityAdvancedMixingFactorInit()
        {
            return PropertyImport.Exists("Dir.fd.focusAndBeamformingMixing.mixingFactorInit") 
                ? (double?)ReadAndValidate<double>("Dir.fd.focusAndBeamformingMixing.mixingFactorInit", 0, 1) : null;
        }

        public double? FixedDirectionalityAdvancedNmlsNormalizationOffset()
        {
            return PropertyImport.Exists("Dir.fd.focusAndBeamformingMixing.nlmsNormOffset") 
                ? (double?)ReadAndValidate<double>("Dir.fd.focusAndBeamformingMixing.nlmsNormOffset", 0, 1) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.fd.focusAndBeamformingMixing.adaptationThreshold
        public double? FixedDirectionalityAdvancedAdaptationThreshold()
        {
            // The accepted range here starts at 26, not at or near 0 like the other mixing
            // settings.
            return PropertyImport.Exists("Dir.fd.focusAndBeamformingMixing.adaptationThreshold") 
                ? (double?)ReadAndValidate<double>("Dir.fd.focusAndBeamformingMixing.adaptationThreshold", 26, 100) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.FdLowFreqBandSplitAllPassCoefficients<mode><type>
        private Vector ReadLowFreqBandSplitAllPassCoefficients(int bsScale, string type, string mode)
        {
            // The key is prefix, then mode, then type; for example, mode "Medium" and type "Short"
            // give "Dir.FdLowFreqBandSplitAllPassCoefficientsMediumShort".
            string key = "Dir.FdLowFreqBandSplitAllPassCoefficients" + mode + type;
            // The size list comes from _arraySizeCoefficients by type, and the value bounds are
            // plus and minus the scale, so a scale of 4 accepts coefficients from -4 to 4.
            return ReadAndValidate(key, _arraySizeCoefficients[type], -1 * bsScale, 1 * bsScale);
        }

        public Dictionary<string, double[]> FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsShort()
        {
            // Scales are read first because each mode's scale sets the bounds for its
            // coefficients. No scale at all means no coefficients, so the method returns null.
            var bsScalesDictionary = FixedDirectionalityLowFrequencyBandsplitCoefficientsScale();
            if (bsScalesDictionary is null)
            {
                return null;
            }
            var fdLowFreqBandSplitAllPassCoefficients = new Dictionary<string, double[]>();
            // Modes are visited in _modes order. The indexer bsScalesDictionary[mode] needs every
            // mode to have its Scale key once any mode has one, because a missing mode throws
            // KeyNotFoundException.
            foreach (var mode in _modes)
            {
                var fdLowFreqBandSplitAllPassCoefficient = ReadLowFreqBandSplitAllPassCoefficients(bsScalesDictionary[mode], "Short", mode);
                // Modes whose coefficient read is null are left out, not stored as null entries.
                if (fdLowFreqBandSplitAllPassCoefficient != null)
                {
                    // The Vector is converted to double[] so the dictionary holds plain arrays.
                    fdLowFreqBandSplitAllPassCoefficients.Add(mode, (double[])fdLowFreqBandSplitAllPassCoefficient);
                }
            }
            // An empty dictionary becomes null, so callers see null both when no scale exists and
            // when no coefficients were read.
            return fdLowFreqBandSplitAllPassCoefficients.Any() ? fdLowFreqBandSplitAllPassCoefficients : null;
        }

        public Vector FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsShortBass7()
        {
            // ExtraHigh is not in _modes, so its scale is looked up on its own. An absent scale
            // key returns null without trying to read coefficients.
            if (!TryFixedDirectionalityLowFrequencyBandsplitCoefficientsScale(Bass7BandsplitFilter, out int bsScale))
            {
                return null;
            }
            // Reads with the Short size list (1 to 4 coefficients) and bounds of plus and minus
            // the ExtraHigh scale.
            return ReadLowFreqBandSplitAllPassCoefficients(bsScale, "Short", Bass7BandsplitFilter);
        }

        public Vector FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsLongBass7()
        {
            if (!TryFixedDirectionalityLowFrequencyBandsplitCoefficientsScale(Bass7BandsplitFilter, out int bsScale))
            {
                return null;
            }
            // Same as the Short ExtraHigh reader but with the Long size list (2 to 5
            // coefficients).
            return ReadLowFreqBandSplitAllPassCoefficients(bsScale, "Long", Bass7BandsplitFilter);
        }
        public int FixedDirectionalityLowFrequencyBandsplitCoefficientsScaleBass7()
        {
            // The Try result is ignored, so an absent key returns the 0 that Try assigns first.
            // Since 0 is below the accepted 1 to 8 range, a 0 here can only mean the key was
            // absent.
            TryFixedDirectionalityLowFrequencyBandsplitCoefficientsScale(Bass7BandsplitFilter, out int bsScale);
            return bsScale;
        }

        public Dictionary<string, double[]> FixedDirectionalityLowFrequencyBandsplitAllpassCoefficientsLong()
        {
            // Mirrors the Short dictionary reader: scales are read first, and null is returned
            // when none exist.
            var bsScalesDictionary = FixedDirectionalityLowFrequencyBandsplitCoefficientsScale();
            if (bsScalesDictionary is null)
            {
                return null;
            }
            var fdLowFreqBandSplitAllPassCoefficients = new Dictionary<string, double[]>();
            foreach (var mode in _modes)
            {               
                // Each mode uses the Long size list with its own scale as the bounds; for example,
                // scale 2 allows -2 to 2.
                var fdLowFreqBandSplitAllPassCoefficient = ReadLowFreqBandSplitAllPassCoefficients(bsScalesDictionary[mode], "Long", mode);
                if (fdLowFreqBandSplitAllPassCoefficient != null)
                {
                    fdLowFreqBandSplitAllPassCoefficients.Add(mode, (double[])fdLowFreqBandSplitAllPassCoefficient);
                }
            }
            return fdLowFreqBandSplitAllPassCoefficients.Any() ? fdLowFreqBandSplitAllPassCoefficients : null;
        }
        
        public Dictionary<string, int> FixedDirectionalityLowFrequencyBandsplitCoefficientsScale()
        {
            // Maps each mode in _modes to its scale. Modes without a Scale key are skipped, and an
            // empty map becomes null.
            var scales = new Dictionary<string, int>();
            foreach (var mode in _modes)
            {
                if (TryFixedDirectionalityLowFrequencyBandsplitCoefficientsScale(mode, out int scale))
                {
                    scales.Add(mode, scale);
                }
            }
            return scales.Any() ? scales : null;
        }
        
        private bool TryFixedDirectionalityLowFrequencyBandsplitCoefficientsScale(string mode, out int scale) 
        {
            // scale is set to 0 before any return because an out parameter must be assigned on
            // every path. The Bass7 scale getter passes this 0 to its callers when the key is
            // absent.
            scale = 0;
            // For example, mode "Low" gives the key
            // "Dir.FdLowFreqBandSplitAllPassCoefficientsLowScale".
            var key = "Dir.FdLowFreqBandSplitAllPassCoefficients" + mode + "Scale";
            if (!PropertyImport.Exists(key))
            {
                return false;
            }
            // The scale is an integer from 1 to 8 and becomes the plus-and-minus bound for that
            // mode's coefficients.
            scale = ReadAndValidate<int>(key, 1, 8);
            return true;
        }

        public short? AutoSteeringSpatialCuePreservationLowThreshold()
        {
            // Short threshold from 1 to 100 dB. The (short?) cast lets the value branch match the
            // null branch.
            return PropertyImport.Exists("Dir.fd.scpLowThresholdDb") 
                ? (short?)ReadAndValidate<short>("Dir.fd.scpLowThresholdDb", 1, 100) : null;
        }

        public short? AutoSteeringSpeechIntelligibilityHighThreshold()
        {
            // Same 1 to 100 short range and Exists-to-null pattern as the spatial cue threshold.
            return PropertyImport.Exists("Dir.fd.siHighThresholdDb")
                ? (short?)ReadAndValidate<short>("Dir.fd.siHighThresholdDb", 1, 100) : null;
        }

        public Vector FixedDirectionalityRearCardioidFrontFilterCoefficients()
        {
            // The scaling is read with Read<int> directly, without the Exists check that
            // FixedDirectionalityRearCardioidOutputScaling uses.
            var outputScaling = Read<int>("Dir.RCoutputScaling");
            // The bounds come from the output scaling; for example, RCoutputScaling 8 allows -8 to
            // 8. The size list is the even values 2 through 32.
            return ReadAndValidate("Dir.RCfrontFilterCoefs", _fixedDirectionalityArraySizes, -outputScaling, outputScaling);
        }

        // Matlab: Ts.Algo.Ear.Dir.RCfrontFilterNumberOfTaps
        public int? FixedDirectionalityRearCardioidFrontFilterNumberOfTaps()
        {
            // The tap count runs from 6 to the last entry of _fixedDirectionalityArraySizes, which
            // is 32. The pinna restoration and BES tap counts start at 1 instead.
            return PropertyImport.Exists("Dir.RCfrontFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.RCfrontFilterNumberOfTaps", 6, _fixedDirectionalityArraySizes.Last()) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.RCrearFilterCoefs = Ts.validate(shared.LongArray(12), {...}, {...}, -Ts.Algo.Ear.Dir.RCoutputScaling, Ts.Algo.Ear.Dir.RCoutputScaling, 0);
        public Vector FixedDirectionalityRearCardioidRearFilterCoefficients()
        {
            // Same scaling-bound read as the front filter, but the scaling is read with
            // Read<double>.
            var outputScaling = Read<double>("Dir.RCoutputScaling");
            return ReadAndValidate("Dir.RCrearFilterCoefs",_fixedDirectionalityArraySizes, -outputScaling, outputScaling);
        }

        // Matlab: Ts.Algo.Ear.Dir.RCrearFilterNumberOfTaps
        public int? FixedDirectionalityRearCardioidRearFilterNumberOfTaps()
        {
            // The rear tap count uses the same 6 to 32 range as the front.
            return PropertyImport.Exists("Dir.RCrearFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.RCrearFilterNumberOfTaps", 6, _fixedDirectionalityArraySizes.Last()) : null;
        }

        public int? FixedDirectionalityRearCardioidOutputScaling()
        {
            // Output scaling is limited to 1 to 128, so the coefficient bounds derived from it
            // span at most -128 to 128.
            return PropertyImport.Exists("Dir.RCoutputScaling") ? (int?)ReadAndValidate<int>("Dir.RCoutputScaling", 1, 128) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.PRfrontFilterCoefs = Ts.validate(shared.LongArray(12), {...}, {...}, -Ts.Algo.Ear.Dir.PRoutputScaling, Ts.Algo.Ear.Dir.PRoutputScaling, 0);
        public Vector FixedDirectionalityPinnaRestorationFrontFilterCoefficients()
        {
            var outputScaling = Read<double>("Dir.PRoutputScaling");
            // Pinna restoration filters follow the rear cardioid pattern with bounds of plus and
            // minus PRoutputScaling; for example, 16 gives -16 to 16.
            return ReadAndValidate("Dir.PRfrontFilterCoefs", _fixedDirectionalityArraySizes, -outputScaling, outputScaling);
        }

        // Matlab: Ts.Algo.Ear.Dir.PRfrontFilterNumberOfTaps
        public int? FixedDirectionalityPinnaRestorationFrontFilterNumberOfTaps()
        {
            // The tap count runs from 1 to 32.
            return PropertyImport.Exists("Dir.PRfrontFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.PRfrontFilterNumberOfTaps", 1, _fixedDirectionalityArraySizes.Last()) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.PRrearFilterCoefs = Ts.validate(shared.LongArray(12), {...}, {...}, -Ts.Algo.Ear.Dir.PRoutputScaling, Ts.Algo.Ear.Dir.PRoutputScaling, 0);
        public Vector FixedDirectionalityPinnaRestorationRearFilterCoefficients()
        {
            var outputScaling = Read<double>("Dir.PRoutputScaling");
            return ReadAndValidate("Dir.PRrearFilterCoefs", _fixedDirectionalityArraySizes, -outputScaling, outputScaling);

        }

        // Matlab: Ts.Algo.Ear.Dir.PRrearFilterNumberOfTaps
        public int? FixedDirectionalityPinnaRestorationRearFilterNumberOfTaps()
        {
            return PropertyImport.Exists("Dir.PRrearFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.PRrearFilterNumberOfTaps", 1, _fixedDirectionalityArraySizes.Last()) : null;
        }

        public int? FixedDirectionalityPinnaRestorationOutputScaling()
        {
            // Same 1 to 128 range as the rear cardioid scaling. This is the Exists-guarded form of
            // the value the coefficient readers read directly.
            return PropertyImport.Exists("Dir.PRoutputScaling") ? (int?)ReadAndValidate<int>("Dir.PRoutputScaling", 1, 128) : null;
        }

        public int? FixedDirectionalityPinnaRestorationParallelDelay()
        {
            // Parallel delay from 1 to 32, the same range as the H delay.
            return PropertyImport.Exists("Dir.PRParDel") ? (int?)ReadAndValidate<int>("Dir.PRParDel", 1, 32) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.BesMfrontFilterCoefs = Ts.validate(shared.LongArray(12), {...}, {...}, -Ts.Algo.Ear.Dir.BesMoutputScaling, Ts.Algo.Ear.Dir.BesMoutputScaling, 0);
        public Vector FixedDirectionalityBesMFrontFilterCoefficients()
        {
            var outputScaling = Read<double>("Dir.BesMoutputScaling");
            // BesM front and rear filters take their bounds from BesMoutputScaling and use the
            // even sizes 2 to 32.
            return ReadAndValidate("Dir.BesMfrontFilterCoefs", _fixedDirectionalityArraySizes, -outputScaling, outputScaling);
        }

        // Matlab: Ts.Algo.Ear.Dir.BesMfrontFilterNumberOfTaps
        public int? FixedDirectionalityBesMFrontFilterNumberOfTaps()
        {
            return PropertyImport.Exists("Dir.BesMfrontFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.BesMfrontFilterNumberOfTaps", 1, _fixedDirectionalityArraySizes.Last()) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.BesMrearFilterCoefs = Ts.validate(shared.LongArray(12), {...}, {...}, -Ts.Algo.Ear.Dir.BesMoutputScaling, Ts.Algo.Ear.Dir.BesMoutputScaling, 0);
        public Vector FixedDirectionalityBesMRearFilterCoefficients()
        {
            var outputScaling = Read<double>("Dir.BesMoutputScaling");
            return ReadAndValidate("Dir.BesMrearFilterCoefs", _fixedDirectionalityArraySizes, -outputScaling, outputScaling);
        }

        // Matlab: Ts.Algo.Ear.Dir.BesMrearFilterNumberOfTaps
        public int? FixedDirectionalityBesMRearFilterNumberOfTaps()
        {
            return PropertyImport.Exists("Dir.BesMrearFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.BesMrearFilterNumberOfTaps", 1, _fixedDirectionalityArraySizes.Last()) : null;
        }

        public int? FixedDirectionalityBesMOutputScaling()
        {
            // BesM output scaling from 1 to 128.
            return PropertyImport.Exists("Dir.BesMoutputScaling") ? (int?)ReadAndValidate<int>("Dir.BesMoutputScaling", 1, 128) : null;
        }

        public int? FixedDirectionalityBesMParallelDelay()
        {
            // BesM parallel delay from 1 to 32.
            return PropertyImport.Exists("Dir.BesMParDel") ? (int?)ReadAndValidate<int>("Dir.BesMParDel", 1, 32) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.BesFfrontFilterCoefs = Ts.validate(shared.LongArray(12), {...}, {...}, -Ts.Algo.Ear.Dir.BesFoutputScaling, Ts.Algo.Ear.Dir.BesFoutputScaling, 0);
        public Vector FixedDirectionalityBesFFrontFilterCoefficients()
        {
            var outputScaling = Read<double>("Dir.BesFoutputScaling");
            // BesF filters use their own BesFoutputScaling for bounds, separate from BesM.
            return ReadAndValidate("Dir.BesFfrontFilterCoefs", _fixedDirectionalityArraySizes, -outputScaling, outputScaling);
        }

        // Matlab: Ts.Algo.Ear.Dir.BesFfrontFilterNumberOfTaps
        public int? FixedDirectionalityBesFFrontFilterNumberOfTaps()
        {
            return PropertyImport.Exists("Dir.BesFfrontFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.BesFfrontFilterNumberOfTaps", 1, _fixedDirectionalityArraySizes.Last()) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.BesFrearFilterCoefs = Ts.validate(shared.LongArray(12), {...}, {...}, -Ts.Algo.Ear.Dir.BesFoutputScaling, Ts.Algo.Ear.Dir.BesFoutputScaling, 0);
        public Vector FixedDirectionalityBesFRearFilterCoefficients()
        {
            var outputScaling = Read<double>("Dir.BesFoutputScaling");
            return ReadAndValidate("Dir.BesFrearFilterCoefs",_fixedDirectionalityArraySizes, -outputScaling, outputScaling);
        }

        // Matlab: Ts.Algo.Ear.Dir.BesFrearFilterNumberOfTaps
        public int? FixedDirectionalityBesFRearFilterNumberOfTaps()
        {
            return PropertyImport.Exists("Dir.BesFrearFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.BesFrearFilterNumberOfTaps", 1, _fixedDirectionalityArraySizes.Last()) : null;
        }

        public int? FixedDirectionalityBesFOutputScaling()
        {
            // BesF output scaling from 1 to 128; it bounds both BesF coefficient readers.
            return PropertyImport.Exists("Dir.BesFoutputScaling") ? (int?)ReadAndValidate<int>("Dir.BesFoutputScaling", 1, 128) : null;
        }

        public int? FixedDirectionalityBesFParallelDelay()
        {
            return PropertyImport.Exists("Dir.BesFParDel") ? (int?)ReadAndValidate<int>("Dir.BesFParDel", 1, 32) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.BesFbilHalfBwFrontFilterCoefs = Ts.validate(shared.LongArray(12), {...}, {...}, -Ts.Algo.Ear.Dir.BesFbilHalfBwOutputScaling, Ts.Algo.Ear.Dir.BesFbilHalfBwOutputScaling);
        public Vector FixedDirectionalityBesFBilateralFrontFilterCoefficients()
        {
            var outputScaling = Read<double>("Dir.BesFbilHalfBwOutputScaling");
            // The bilateral half-bandwidth filters take their bounds from
            // BesFbilHalfBwOutputScaling, not from BesFoutputScaling.
            return ReadAndValidate("Dir.BesFbilHalfBwFrontFilterCoefs", _fixedDirectionalityArraySizes, -outputScaling, outputScaling);
        }

        // Matlab: Ts.Algo.Ear.Dir.BesFbilHalfBwFrontFilterNumberOfTaps
        public int? FixedDirectionalityBesFBilateralFrontFilterNumberOfTaps()
        {
            return PropertyImport.Exists("Dir.BesFbilHalfBwFrontFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.BesFbilHalfBwFrontFilterNumberOfTaps", 1, _fixedDirectionalityArraySizes.Last()) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.BesFbilHalfBwRearFilterCoefs = Ts.validate(shared.LongArray(12), {...}, {...}, -Ts.Algo.Ear.Dir.BesFbilHalfBwOutputScaling, Ts.Algo.Ear.Dir.BesFbilHalfBwOutputScaling);
        public Vector FixedDirectionalityBesFBilateralRearFilterCoefficients()
        {
            var outputScaling = Read<double>("Dir.BesFbilHalfBwOutputScaling");
            return ReadAndValidate("Dir.BesFbilHalfBwRearFilterCoefs",_fixedDirectionalityArraySizes, -outputScaling, outputScaling);
        }

        // Matlab: Ts.Algo.Ear.Dir.BesFbilHalfBwRearFilterNumberOfTaps
        public int? FixedDirectionalityBesFBilateralRearFilterNumberOfTaps()
        {
            return PropertyImport.Exists("Dir.BesFbilHalfBwRearFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.BesFbilHalfBwRearFilterNumberOfTaps", 1, _fixedDirectionalityArraySizes.Last()) : null;
        }

        public int? FixedDirectionalityBesFBilateralOutputScaling()
        {
            // Bilateral half-bandwidth scaling from 1 to 128.
            return PropertyImport.Exists("Dir.BesFbilHalfBwOutputScaling") ? (int?)ReadAndValidate<int>("Dir.BesFbilHalfBwOutputScaling", 1, 128) : null;
        }

        public int? FixedDirectionalityBesFBilateralParallelDelay()
        {
            return PropertyImport.Exists("Dir.BesFbilHalfBwParDel") ? (int?)ReadAndValidate<int>("Dir.BesFbilHalfBwParDel", 1, 32) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.EtaBesFBilFrontFilterCoefs = Ts.validate(shared.LongArray(12), {...}, {...}, -Ts.Algo.Ear.Dir.EtaBesFBilOutputScaling, Ts.Algo.Ear.Dir.EtaBesFBilOutputScaling);
        public Vector FixedDirectionalityBesFBilateralEtaFrontFilterCoefficients()
        {
            var outputScaling = Read<double>("Dir.EtaBesFBilOutputScaling");
            // The Eta bilateral filters use EtaBesFBilOutputScaling for their plus-and-minus
            // bounds.
            return ReadAndValidate("Dir.EtaBesFBilFrontFilterCoefs", _fixedDirectionalityArraySizes, -outputScaling, outputScaling);
        }

        // Matlab: Ts.Algo.Ear.Dir.EtaBesFBilFrontFilterNumberOfTaps
        public int? FixedDirectionalityBesFBilateralEtaFrontFilterNumberOfTaps()
        {
            return PropertyImport.Exists("Dir.EtaBesFBilFrontFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.EtaBesFBilFrontFilterNumberOfTaps", 1, _fixedDirectionalityArraySizes.Last()) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.EtaBesFBilRearFilterCoefs = Ts.validate(shared.LongArray(12), {...}, {...}, -Ts.Algo.Ear.Dir.EtaBesFBilOutputScaling, Ts.Algo.Ear.Dir.EtaBesFBilOutputScaling);
        public Vector FixedDirectionalityBesFBilateralEtaRearFilterCoefficients()
        {
            var outputScaling = Read<double>("Dir.EtaBesFBilOutputScaling");
            return ReadAndValidate("Dir.EtaBesFBilRearFilterCoefs", _fixedDirectionalityArraySizes, -outputScaling, outputScaling);
        }

        // Matlab: Ts.Algo.Ear.Dir.EtaBesFBilRearFilterNumberOfTaps
        public int? FixedDirectionalityBesFBilateralEtaRearFilterNumberOfTaps()
        {
            return PropertyImport.Exists("Dir.EtaBesFBilRearFilterNumberOfTaps") ? (int?)ReadAndValidate<int>("Dir.EtaBesFBilRearFilterNumberOfTaps", 1, _fixedDirectionalityArraySizes.Last()) : null;
        }

        public int? FixedDirectionalityBesFBilateralEtaOutputScaling()
        {
            // Eta bilateral scaling from 1 to 128.
            return PropertyImport.Exists("Dir.EtaBesFBilOutputScaling") ? (int?)ReadAndValidate<int>("Dir.EtaBesFBilOutputScaling", 1, 128) : null;
        }

        public int? FixedDirectionalityBesFBilateralEtaParallelDelay()
        {
            // Eta bilateral parallel delay from 1 to 32.
            return PropertyImport.Exists("Dir.EtaBesFBilParDel") ? (int?)ReadAndValidate<int>("Dir.EtaBesFBilParDel", 1, 32) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.fd.besfMonaural.filters.frontAndRearDenominator.filterCoefs
        public double? FixedDirectionalityCommonDenOnePoleFilterBeamformerDir()
        {
            // A single denominator coefficient between -1 and 1 from the besfMonaural key.
            return PropertyImport.Exists("Dir.fd.besfMonaural.filters.frontAndRearDenominator.filterCoefs")
                ? (double?)ReadAndValidate<double>("Dir.fd.besfMonaural.filters.frontAndRearDenominator.filterCoefs", -1.000, 1.000) : null;
        }
        
        // Matlab: Ts.Algo.Ear.Dir.fd.besfMonaural.filters.frontAndRearDenominator.filterCoefs
        public double? FixedDirectionalityCommonDenOnePoleFilterBeamformerFoc()
        {
            // Reads exactly the same key and range as the Dir variant above, so the two methods
            // return the same value.
            return PropertyImport.Exists("Dir.fd.besfMonaural.filters.frontAndRearDenominator.filterCoefs")
                ? (double?)ReadAndValidate<double>("Dir.fd.besfMonaural.filters.frontAndRearDenominator.filterCoefs", -1.000, 1.000) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.fd.besmMonaural.filters.frontAndRearDenominator.filterCoefs
        public double? FixedDirectionalityCommonDenOnePoleFilterBeamformerMon()
        {
            // Uses the besmMonaural key instead of besfMonaural, with the same -1 to 1 range.
            return PropertyImport.Exists("Dir.fd.besmMonaural.filters.frontAndRearDenominator.filterCoefs")
                ? (double?)ReadAndValidate<double>("Dir.fd.besmMonaural.filters.frontAndRearDenominator.filterCoefs", -1.000, 1.000) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.fd.pinnaRestoration.filters.frontAndRearDenominator.filterCoefs
        public double? FixedDirectionalityCommonDenOnePoleFilterBeamformerPr()
        {
            // Pinna restoration denominator coefficient, read from its own key with the same -1 to
            // 1 range.
            return PropertyImport.Exists("Dir.fd.pinnaRestoration.filters.frontAndRearDenominator.filterCoefs")
                ? (double?)ReadAndValidate<double>("Dir.fd.pinnaRestoration.filters.frontAndRearDenominator.filterCoefs", -1.000, 1.000) : null;
        }

        public Vector FmmFilterDesignFilterWeights()
        {
            // These two keys have no "Dir." prefix. The weights are 64 values, each between 0 and
            // 1.
            return ReadAndValidate("FmmFilterDesignFilterWeights", 64, 0d, 1d);
        }

        public Vector FmmFilterDesignTolerances()
        {
            // The tolerances are 64 values, each between 0 and 20.
            return ReadAndValidate("FmmFilterDesignTolerances", 64, 0d, 20d);
        }
        
        // Matlab: Ts.Algo.Ear.Dir.fd.filters.sComp.groupDelay 
        public int? SCompGroupDelay()
        {
            // Group delay from 1 to 20.
            return PropertyImport.Exists("Dir.fd.filters.sComp.groupDelay") ? (int?)ReadAndValidate<int>("Dir.fd.filters.sComp.groupDelay", 1, 20) : null;
        }

        // Matlab: Ts.Algo.Ear.Dir.fd.filters.sComp.filterCoefs
        public FilterCoefficients SCompFilterCoefficients()
        {
            // Always returns a FilterCoefficients object, even when the read gives null. The size
            // list comes from Matlab.colon(2, 40) through ToInt24, values are limited to -1 to 1,
            // and the second argument is null.
            return new FilterCoefficients(ReadAndValidate("Dir.fd.filters.sComp.filterCoefs", ConversionsExtensions.ToInt24(Matlab.colon(2, 40)), -1.0, 1.0), null);
        }

        // Matlab: Algo::FixedDirectionality::Calibration::TuningNodeImport::readImpulseResponse
        private DirChainResponses ReadImpulseResponse(string responseName, bool pinnaRestorationOrEta=false)
        {
            // The size list for every impulse response comes from Matlab.colon(1, 999) through
            // ToInt24.
            int[] dirChainRange = ConversionsExtensions.ToInt24(Matlab.colon(1, 999));
            var dirChainResponses = new DirChainResponses();
            // The outer loop visits every ChainResponseBassBoostLevel value from GetEnumValues,
            // and the inner loop visits every ChainResponseInputMode value, giving one entry per
            // level and mode pair.
            foreach (ChainResponseBassBoostLevel bassBoostLevel in typeof(ChainResponseBassBoostLevel).GetEnumValues())
            {
                var chainResponse = new ChainResponses();
                foreach (ChainResponseInputMode chainResponseInputMode in typeof(ChainResponseInputMode).GetEnumValues())
                {
                    // Normal names include the level, as in responseName.bbl<level>.<mode in lower
                    // case>. With pinnaRestorationOrEta set, the bbl part is dropped, so every
                    // level reads the same key and gets the same response.
                    var modeName = pinnaRestorationOrEta ? 
                    responseName + "." + chainResponseInputMode.ToString().ToLower() :
                    $"{responseName}.bbl{bassBoostLevel}.{chainResponseInputMode.ToString().ToLower()}";

                    // Each response is stored under its input mode exactly as returned, with no
                    // null check. The value bounds passed cover the full double range.
                    chainResponse.Add(chainResponseInputMode,
                        ReadAndValidate(
                            "Dir.fd.dirChain.impulses." + modeName,
                            dirChainRange,
                            double.MinValue,
                            double.MaxValue)
                        );
                }
                // The completed per-mode set is stored under its bass boost level. Each enum value
                // is visited once, so each key is added once.
                dirChainResponses.Add(bassBoostLevel, chainResponse);
            }
            return dirChainResponses;
        }

        public DirChainResponses FixedDirectionalityMonBilMix0()
        {
            // The Mix0 and Mix1 wrappers only choose the response name and whether the level
            // appears in the key.
            return ReadImpulseResponse("FixedDirectionalityMonBilMix0");
        }

        public DirChainResponses FixedDirectionalityMonBilMix1()
        {
            return ReadImpulseResponse("FixedDirectionalityMonBilMix1");
        }

        public DirChainResponses FixedDirectionalityPinnaRestorationTwoMicsImpulses()
        {
            // Pinna restoration responses leave the bbl level out of the key, so every level holds
            // the same data.
            return ReadImpulseResponse("pinnaRestorationTwoMics", true);
        }

        public DirChainResponses FixedDirectionalityDirBilMix0Impulses()
        {
            return ReadImpulseResponse("FixedDirectionalityDirBilMix0");
        }

        public DirChainResponses FixedDirectionalityDirBilMix1Impulses()
        {
            return ReadImpulseResponse("FixedDirectionalityDirBilMix1");
        }

        public DirChainResponses FixedDirectionalityDirEtaBilMix0Impulses()
        {
            // The Eta bilateral variants also leave out the level, like pinna restoration.
            return ReadImpulseResponse("FixedDirectionalityDirEtaBilMix0", true);
        }

        public DirChainResponses FixedDirectionalityDirEtaBilMix1Impulses()
        {
            return ReadImpulseResponse("FixedDirectionalityDirEtaBilMix1", true);
        }

        public DirChainResponses BESMonitorImpulse()
        {
            // BESMonitor responses are read separately for each bass boost level.
            return ReadImpulseResponse("BESMonitor");
        }
    }
}
