/*
 * Derives gain-model properties on a blackboard: each static validator rejects inconsistent
 * settings, and each transformation reads declared properties, named by its parameters, and writes
 * others through its out parameters. ComputeWindow and SetupFrequencies supply the half Hann
 * window and the log-spaced frequency grid that the response curve functions use. A dB gain curve,
 * either one row of a gain matrix or the system calibration, is turned by DesignFilter into
 * symmetric filter taps and by FilterResponse into a warped magnitude response in dB. The
 * calibration response becomes FilterResponseTotalGain, which CalculateMaximumStableGainCurve
 * subtracts, together with a production offset, from the measured maximum stable gain.
 */
using System;
using System.Globalization;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;

using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

using Complex = CyveZo.Ratatosk.Numeric.Complex;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// Formula for Maximum Stable Gain Curve:<br />
    /// MSGRaw = measured maximum stable gain;<br />
    /// FRTotalGain(f) = filter response of the total gain calculated from the taps;<br />
    /// <br />
    /// MSG(f) = MSGRaw(f) - FRTotalGain(f) - FinalSystemCalibrationProductionOffset;
    /// </summary>
    [Property("NumberOfTaps", typeof(int), DefaultValue = 31)]
    [Property("NumberOfFrequencyDivisions", typeof(int), FromConfiguration = true, DefaultValue = 50, MinValue = 1)]
    [Property("LowerFrequency", typeof(int), FromConfiguration = true, DefaultValue = 50, MinValue = 1)]
    [Property("UpperFrequency", typeof(int), FromConfiguration = true, DefaultValue = 10417, MinValue = 2)]
    [Property("DefaultFrequencies", typeof(Vector), MustNotBeNull = true)]
    [Property("VonHannWindow", typeof(Vector))]
    [Property("InitialResponseCurves", typeof(BinaryFunctor<int, int[], double[]>))]
    [Property("TargetResponseCurves", typeof(BinaryFunctor<int, int[], double[]>))]
    [Property("MaximumStableGainCurve", typeof(Curve))]
    [Property("FilterResponseTotalGain", typeof(Curve), IsShared = true)]
    public class GainModel : BlackboardComponent
    {
        [PropertyValidator("UpperFrequency", "SampleRate")]
        public static void UpperFrequencySampleRateValidation(int upperFrequency, int sampleRate)
        {
            // Math.Round rounds halves to even, so a sample rate of 20833 gives 10416.5 -> 10416,
            // and with the +1 an upper frequency of up to 10417 (the default) passes while 10418
            // throws.
            if (upperFrequency > Math.Round(sampleRate / 2.0) + 1)
            {
                throw new PropertyValidationException("UpperFrequency must be lower or equal to half the sample rate");
            }
        }

        [PropertyValidator("UpperFrequency", "LowerFrequency")]
        public static void UpperFrequencyValidation(int upperFrequency, int lowerFrequency)
        {
            // Equal bounds pass; only an upper frequency strictly below the lower one is rejected.
            if (upperFrequency < lowerFrequency)
            {
                throw new PropertyValidationException("UpperFrequency must be higher than LowerFrequency");
            }
        }

        [PropertyValidator("SupportsFeedbackSuppression", "Calibrations")]
        public static void ValidateFilterResponseTotalGain(bool supportsFeedbackSuppression, Calibration calibrations)
        {
            // Valid calibrations are only usable with feedback suppression;
            // CalculateFilterResponseTotalGain skips the same combination by returning null.
            if (calibrations.IsValid() && !supportsFeedbackSuppression)
            {
                throw new PropertyValidationException(CyveZo.Algorithm.Dooku1.Properties.Resources.NoFeedbackSuppressionSupported);
            }
        }

        [PropertyTransformation]
        public static void ComputeWindow(
            int numberOfTaps,
            out Vector vonHannWindow)
        {
            // Builds the rising half of a Hann window, (N+1)/2 values ending at the peak. For N =
            // 31: halfTaps = 15 and 16 entries, where entry k (0..15) is 0.5*(1 -
            // cos(2π(k+1)/32))/32, so the last entry is 0.5*2/32 = 1/32. For odd N, 2*halfTaps+2
            // equals N+1.
            int halfTaps = numberOfTaps / 2;
            vonHannWindow = (Vector)new double[(numberOfTaps + 1) / 2];
            for (int i = -halfTaps; i <= 0; ++i)
            {
                vonHannWindow[i + halfTaps] = 0.5 * (1 - Math.Cos((2 * Math.PI) * (i + halfTaps + 1) / (2 * halfTaps + 2))) / (numberOfTaps + 1);
            }
        }

        [PropertyTransformation]
        public static void SetupFrequencies(
            int sampleRate,
            int numberOfFrequencyDivisions,
            int lowerFrequency,
            int upperFrequency,
            out Vector defaultFrequencies)
        {
            // Geometric spacing: point k is lower * exp(k * ln(upper/lower)/(n-1)), so k = 0 gives
            // lowerFrequency, k = n-1 gives upperFrequency, and each step multiplies by the same
            // ratio; the defaults 50, 10417 and 50 points give a ratio of about 1.115.
            double multiplier = Math.Log((double)upperFrequency / lowerFrequency);
            Vector index = Matlab.linspace(0.0, numberOfFrequencyDivisions - 1.0, numberOfFrequencyDivisions);

            defaultFrequencies = Matlab.exp(index * (multiplier / (numberOfFrequencyDivisions - 1))) * lowerFrequency;
            // Values are rounded to whole hertz and capped at half the sample rate, so grid points
            // above Nyquist collapse onto it.
            defaultFrequencies = Matlab.min(Matlab.round(defaultFrequencies), sampleRate / 2.0);
        }

        [PropertyTransformation]
        public static void CalculateInitialResponseCurves(
            int numberOfPowerBands,
            int numberOfTaps,
            int sampleRate,
            double warpFactor,
            Vector vonHannWindow,
            Matrix initialGainValues,
            Vector defaultFrequencies,
            out BinaryFunctor<int, int[], double[]> initialResponseCurves)
        {
            // Same computation as the target curves; only the gain matrix differs.
            initialResponseCurves = GainModel.CalculateResponseCurves(
                numberOfPowerBands,
                numberOfTaps,
                sampleRate,
                warpFactor,
                vonHannWindow,
                initialGainValues,
                defaultFrequencies);
        }

        [PropertyTransformation]
        public static void CalculateTargetResponseCurves(
            int numberOfPowerBands,
            int numberOfTaps,
            int sampleRate,
            double warpFactor,
            Vector vonHannWindow,
            Matrix targetGainValues,
            Vector defaultFrequencies,
            out BinaryFunctor<int, int[], double[]> targetResponseCurves)
        {
            targetResponseCurves = GainModel.CalculateResponseCurves(
                numberOfPowerBands,
                numberOfTaps,
                sampleRate,
                warpFactor,
                vonHannWindow,
                targetGainValues,
                defaultFrequencies);
        }

        /// <summary>
        /// Returns a function of (power band index, frequencies) rather than finished curves, so
        /// each call designs that band's filter from its gain row and evaluates it at the requested
        /// frequencies, computing afresh every time. Without a window no function is built and the
        /// result is null.
        /// </summary>
        private static BinaryFunctor<int, int[], double[]> CalculateResponseCurves(
            int numberOfPowerBands,
            int numberOfTaps,
            int sampleRate,
            double warpFactor,
            Vector vonHannWindow,
            Matrix targetGainValues,
            System.Collections.Generic.IEnumerable<double> defaultFrequencies)
        {
            if (vonHannWindow != null)
            {
                return new BinaryFunctor<int, int[], double[]>(
                    (index, x) =>
                    {
                        // Valid indices are 0..numberOfPowerBands-1; no gain row is read outside
                        // that range.
                        if (index >= numberOfPowerBands || index < 0)
                        {
                            throw new ArgumentOutOfRangeException(
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    CyveZo.Algorithm.Dooku1.Properties.Resources.GenericRange,
                                    "index",
                                    0,
                                    numberOfPowerBands - 1));
                        }

                        // A null array selects the default grid; when that grid comes from
                        // SetupFrequencies it is already rounded, so the int cast loses nothing.
                        var frequencies = x ?? defaultFrequencies.Select(s => (int)s)
                            .ToArray();

                        // The row index is the power band. DesignFilter reads (numberOfTaps+3)/2
                        // gains from the row, which is 17 for 31 taps.
                        Vector gainValues = (double[])targetGainValues.GetRowVector(index);

                        Vector filter = DesignFilter(
                            numberOfTaps,
                            gainValues,
                            vonHannWindow);

                        return (double[])FilterResponse(
                            numberOfTaps,
                            sampleRate,
                            filter,
                            frequencies,
                            warpFactor);
                    });

            }

            return null;
        }

        [PropertyTransformation]
        public static void CalculateFilterResponseTotalGain(
            int numberOfTaps,
            bool supportsFeedbackSuppression,
            double warpFactor,
            Calibration calibrations,
            Vector vonHannWindow,
            Vector defaultFrequencies,
            int numberOfCompressorBands,
            out Curve filterResponseTotalGain)
        {
            // Stays null when calibration is unusable, which in turn makes
            // CalculateMaximumStableGainCurve yield null.
            filterResponseTotalGain = null;

            if (!calibrations.IsValid() || !supportsFeedbackSuppression)
            {
                return;
            }

            // One system calibration value per compressor band, used directly as the dB gains of
            // the filter design; 17 values fit the 31-tap default.
            Vector systemCalibrations =
                new Vector(
                    calibrations.SystemCalibration()
                        .Select(Convert.ToDouble)
                        .ToArray());

            // Check if an error with handling this situation occur:
            // Refit in the calibration can cause different sizes of tables
            if (systemCalibrations.Length != numberOfCompressorBands)
            {
                return;
            }

            // make the frequencies from the view linearly spaced, with 128 data points
            Vector viewFrequencies = 10416.5 * Matlab.linspace(0.0, 127, 128) / 128;
            // Convert.ToInt32 rounds to the nearest integer, halves to even, so the response is
            // evaluated at whole hertz while the curve keeps the unrounded frequencies. The step
            // is 10416.5/128 ≈ 81.38 Hz, covering 0 to about 10335 Hz.
            var frequencies =
                viewFrequencies.Select(Convert.ToInt32)
                .ToArray();

            Vector filter = GainModel.DesignFilter(
                numberOfTaps,
                systemCalibrations,
                vonHannWindow);

            Vector filterResponse = GainModel.FilterResponse(
                numberOfTaps,
                sampleRate: 20833,

                // hardcoded value from Matlab script. Calculations are made with fs=20833, but frequencies must not exceed 10416
                filter,
                frequencies: frequencies,
                warpFactor: warpFactor);

            filterResponseTotalGain = CurveHelper.CreateCurve(viewFrequencies.ToList(), filterResponse.ToList());
        }

        [PropertyTransformation]
        public static void CalculateMaximumStableGainCurve(
            double finalSystemCalibrationProductionOffset,
            Curve maximumStableGainMeasured,
            Curve filterResponseTotalGain,
            out Curve maximumStableGainCurve)
        {
            // Null when either curve is missing or the measurement has no points.
            maximumStableGainCurve = null;
            if (filterResponseTotalGain == null || maximumStableGainMeasured == null || maximumStableGainMeasured.Frequencies.Count <= 0)
            {
                return;
            }

            var frequencies = maximumStableGainMeasured.Frequencies.Select(Convert.ToInt32).ToArray();

            double[] filterResponse = new double[maximumStableGainMeasured.Frequencies.Count];

            for (int i = 0; i < filterResponse.Length; i++)
            {
                // The total-gain curve is read at each measured frequency, so the result uses
                // exactly the measured frequency grid.
                filterResponse[i] = filterResponseTotalGain[maximumStableGainMeasured.Frequencies[i]];
            }

            // Example: measured 10 dB, total-gain response 3 dB and offset 2 dB give 10 - (3 + 2)
            // = 5 dB.
            var filterResponseNominal = new Vector(filterResponse) + finalSystemCalibrationProductionOffset;
            var maximumStableGain = (Vector)maximumStableGainMeasured.Decibels - filterResponseNominal;
            maximumStableGainCurve = CurveHelper.CreateCurve(frequencies, maximumStableGain.ToList());
        }

        /// <summary>
        /// Builds a symmetric numberOfTaps-long filter from dB gains. Each gain first becomes a
        /// linear amplitude 10^(g/20), so 6 dB becomes about 2.0.
        /// </summary>
        private static Vector DesignFilter(
            int numberOfTaps,
            Vector gainValues,
            Vector vonHannWindow)
        {
            Vector gainLinear = Matlab.exp(gainValues * Math.Log(10) / 20);

            // fpw has N+1 slots: gain 0 goes to index 0, the next gains go to the odd indices 1,
            // 3, ..., N-2, and the final gain goes to index N, while the even slots in between
            // stay zero. For N = 31 this consumes gains 0..16.
            Vector fpw = new Vector(numberOfTaps + 1);
            fpw[0] = gainLinear[0];
            int index = 1;
            for (int i = 1; i < numberOfTaps; i = i + 2)
            {
                fpw[i] = gainLinear[index++];
            }

            fpw[numberOfTaps] = gainLinear[index];

            RealFft realFft = new RealFft(numberOfTaps + 1);

            // -> h = ifft(fpw);
            realFft.BackwardTransform(fpw);

            // The first (N+1)/2 samples are reversed so that sample 0 lands last, where the window
            // peaks, and are then weighted by the window.
            Vector filterResponse = Matlab.fliplr(fpw[new slice(0, (numberOfTaps + 1) / 2, 1)]) * vonHannWindow;

            // Appending a reversed copy without its last element mirrors the taps around that
            // peak: 16 + 15 = 31 taps for N = 31, symmetric about the centre tap.
            return Matlab.valcat(filterResponse, Matlab.fliplr(filterResponse[new slice(0, filterResponse.Length - 1, 1)]));
        }

        private static Vector FilterResponse(
            int numberOfTaps,
            int sampleRate,
            System.Collections.Generic.IList<double> filter,
            System.Collections.Generic.IList<int> frequencies,
            double warpFactor)
        {
            double nyquistFrequency = sampleRate / 2.0;

            var filterResponse = new Vector(frequencies.Count);
            for (int i = 0; i < frequencies.Count; i++)
            {
                // Starts from e^{-j*pi*f/Nyquist} at the second tap; each tap after that is
                // multiplied by one more all-pass warping term (z - a)/(1 - a z), so the response
                // is evaluated on the warped frequency axis.
                Complex frequencyExponential = Complex.Exp(new Complex(0, -Math.PI * frequencies[i] / nyquistFrequency));
                Complex warpedFrequency = (frequencyExponential - warpFactor) / (1 - (frequencyExponential * warpFactor));
                // filter[0] is added unscaled, and taps 1..N-1 follow, so exactly numberOfTaps
                // filter values are read.
                Complex polynomialRoots = new Complex(filter[0], 0);
                for (int j = 1; j < numberOfTaps; j++)
                {
                    polynomialRoots += filter[j] * frequencyExponential;
                    frequencyExponential = warpedFrequency * frequencyExponential;
                }

                // Magnitude in dB; a zero sum gives negative infinity from Math.Log10.
                filterResponse[i] = 20 * Math.Log10(polynomialRoots.Modulus);
            }

            return filterResponse;
        }
    }
}
