namespace CyveZo.Algorithm.Dooku3
{
    using System;
    using System.Globalization;
    using System.Linq;
    using MathNet.Numerics.LinearAlgebra;
    using CyveZo.Algorithm.Core;
    using CyveZo.Algorithm.Dooku3.Properties;
    using CyveZo.Ratatosk.Numeric;
    using CyveZo.Ratatosk.Product;

    /// <summary>
    /// Gain model component.
    /// </summary>
    [Property("NumberOfTaps", typeof(int), DefaultValue = 0x1F)]
    [Property("NumberOfFrequencyDivisions", typeof(int), FromConfiguration = true, DefaultValue = 50, MinValue = 1)]
    [Property("LowerFrequency", typeof(int), FromConfiguration = true, DefaultValue = 50, MinValue = 1)]
    [Property("UpperFrequency", typeof(int), FromConfiguration = true, DefaultValue = 10417, MinValue = 2)]
    [Property("DefaultFrequencies", typeof(Vector), MustNotBeNull = true)]
    [Property("VonHannWindow", typeof(Vector))]
    [Property("InitialResponseCurves", typeof(BinaryFunctor<int, int[], double[]>))]
    [Property("TargetResponseCurves", typeof(BinaryFunctor<int, int[], double[]>))]
    [Property("MaximumStableGainCurve", typeof(Curve))]
    [Property("FilterResponseTotalGain", typeof(Curve), IsShared = true)]
    [Property("FixedReferenceMicrophoneFilterCorrection", typeof(Curve))]
    public class GainModel : BlackboardComponent
    {
        /// <summary>
        /// Validates if the specific UpperFrequency doesn't exceed the sample rate.
        /// </summary>
        /// <param name="upperFrequency">Upper frequency.</param>
        /// <param name="sampleRate">Sample rate.</param>
        [PropertyValidator("UpperFrequency", "SampleRate")]
        public static void ValidateUpperFrequencySampleRate(int upperFrequency, int sampleRate)
        {
            // The limit is half the sample rate, rounded, plus 1 Hz of tolerance; for 20833 Hz,
            // round(10416.5) + 1 = 10417, which is exactly the default UpperFrequency.
            if (upperFrequency > Math.Round(sampleRate / 2.0) + 1)
            {
                throw new PropertyValidationException("UpperFrequency must be lower or equal to half the sample rate");
            }
        }

        /// <summary>
        /// Validates if UpperFrequency is higher than LowerFrequency.
        /// </summary>
        /// <param name="upperFrequency">Upper frequency.</param>
        /// <param name="lowerFrequency">Lower frequency.</param>
        [PropertyValidator("UpperFrequency", "LowerFrequency")]
        public static void ValidateUpperFrequency(int upperFrequency, int lowerFrequency)
        {
            // Equal bounds pass, so a grid where every point has the same frequency is allowed.
            if (upperFrequency < lowerFrequency)
            {
                throw new PropertyValidationException("UpperFrequency must be higher than LowerFrequency");
            }
        }

        /// <summary>
        /// Validates if the filter response total gain is valid but feedback suppression is not supported.
        /// </summary>
        /// <param name="supportsFeedbackSuppression">Supports feedback suppression.</param>
        /// <param name="calibrations">Calibrations.</param>
        [PropertyValidator("SupportsFeedbackSuppression", "Calibrations")]
        public static void ValidateFilterResponseTotalGain(bool supportsFeedbackSuppression, Ratatosk.Product.Calibration calibrations)
        {
            // Valid calibrations are only usable with feedback suppression;
            // CalculateFilterResponseTotalGain produces no curve without it.
            if (calibrations.IsValid() && !supportsFeedbackSuppression)
            {
                throw new PropertyValidationException(Resources.NoFeedbackSuppressionSupported);
            }
        }

        /// <summary>
        /// Computes the Von Hann window.
        /// </summary>
        /// <param name="numberOfTaps">Number of taps.</param>
        /// <param name="vonHannWindow">Von Hann window.</param>
        [PropertyTransformation]
        public static void ComputeWindow(int numberOfTaps, out Vector vonHannWindow)
        {
            // Only the first half of a symmetric window is built, centre tap included;
            // DesignFilter mirrors it. For 31 taps: half = 15, length 16.
            int halfNumberOfTaps = numberOfTaps / 2;
            vonHannWindow = new double[(numberOfTaps + 1) / 2];
            for (int n = -halfNumberOfTaps; n <= 0; n++)
            {
                // Each Hann value is also divided by numberOfTaps + 1, so the window also
                // normalizes the inverse FFT output. The index n + half runs from 0 to half.
                vonHannWindow[n + halfNumberOfTaps] = 0.5 * (1 - Math.Cos(2 * Math.PI * (n + halfNumberOfTaps + 1) / (2 * halfNumberOfTaps + 2))) / (numberOfTaps + 1);
            }
        }

        /// <summary>
        /// Sets the default frequencies.
        /// </summary>
        /// <param name="sampleRate">Sample rate.</param>
        /// <param name="numberOfFrequencyDivisions">Number of frequency divisions.</param>
        /// <param name="lowerFrequency">Lower frequency.</param>
        /// <param name="upperFrequency">Upper frequency.</param>
        /// <param name="defaultFrequencies">Default frequencies.</param>
        [PropertyTransformation]
        public static void SetupFrequencies(int sampleRate, int numberOfFrequencyDivisions, int lowerFrequency, int upperFrequency, out Vector defaultFrequencies)
        {
            // One division yields just LowerFrequency; zero or negative yields an empty vector,
            // which avoids dividing by zero in the step computation below.
            if (numberOfFrequencyDivisions <= 1)
            {
                defaultFrequencies = numberOfFrequencyDivisions == 1 ? new Vector(new double[] { lowerFrequency }) : new Vector(0);
            }
            else
            {
                // The points are spaced logarithmically: equal ratios from lower to upper. With 50
                // divisions, 50 to 10417 Hz, each step multiplies by (10417/50)^(1/49).
                double frequencyRatio = Math.Log(upperFrequency / (double)lowerFrequency);
                Vector frequencyIndices = MathNet.Numerics.LinearAlgebra.Matlab.linspace(0, numberOfFrequencyDivisions - 1, numberOfFrequencyDivisions);
                defaultFrequencies = MathNet.Numerics.LinearAlgebra.Matlab.exp(frequencyIndices * (frequencyRatio / (numberOfFrequencyDivisions - 1))) * lowerFrequency;
                // Points are rounded to whole Hz and capped at Nyquist, so an upper bound above
                // half the sample rate is clamped rather than rejected here.
                defaultFrequencies = MathNet.Numerics.LinearAlgebra.Matlab.min(MathNet.Numerics.LinearAlgebra.Matlab.round(defaultFrequencies), sampleRate / 2.0);
            }
        }

        /// <summary>
        /// Calculates the initial response curves.
        /// </summary>
        /// <param name="numberOfPowerBands">Number of power bands.</param>
        /// <param name="numberOfTaps">Number of taps.</param>
        /// <param name="sampleRate">Sample rate.</param>
        /// <param name="warpFactor">The warp factor.</param>
        /// <param name="vonHannWindow">Von Hann window.</param>
        /// <param name="initialGainValues">Initial gain values.</param>
        /// <param name="defaultFrequencies">Default frequencies.</param>
        /// <param name="initialResponseCurves">Initial response curves.</param>
        [PropertyTransformation]
        public static void CalculateInitialResponseCurves(int numberOfPowerBands, int numberOfTaps, int sampleRate, double warpFactor, Vector vonHannWindow, Matrix initialGainValues, Vector defaultFrequencies, out BinaryFunctor<int, int[], double[]> initialResponseCurves)
        {
            initialResponseCurves = CalculateResponseCurves(numberOfPowerBands, numberOfTaps, sampleRate, warpFactor, vonHannWindow, initialGainValues, defaultFrequencies);
        }

        /// <summary>
        /// Calculates the target response curves.
        /// </summary>
        /// <param name="numberOfPowerBands">Number of power bands.</param>
        /// <param name="numberOfTaps">Number of taps.</param>
        /// <param name="sampleRate">Sample rate.</param>
        /// <param name="warpFactor">The warp factor.</param>
        /// <param name="vonHannWindow">Von Hann window.</param>
        /// <param name="targetGainValues">Target gain values.</param>
        /// <param name="defaultFrequencies">Default frequencies.</param>
        /// <param name="targetResponseCurves">Target response curves.</param>
        [PropertyTransformation]
        public static void CalculateTargetResponseCurves(int numberOfPowerBands, int numberOfTaps, int sampleRate, double warpFactor, Vector vonHannWindow, Matrix targetGainValues, Vector defaultFrequencies, out BinaryFunctor<int, int[], double[]> targetResponseCurves)
        {
            targetResponseCurves = CalculateResponseCurves(numberOfPowerBands, numberOfTaps, sampleRate, warpFactor, vonHannWindow, targetGainValues, defaultFrequencies);
        }

        /// <summary>
        /// Calculates the filter response total gain.
        /// </summary>
        /// <param name="numberOfTaps">Number of taps.</param>
        /// <param name="supportsFeedbackSuppression">Supports feedback suppression.</param>
        /// <param name="warpFactor">The warp factor.</param>
        /// <param name="calibrations">The calibrations.</param>
        /// <param name="vonHannWindow">The von Hann window.</param>
        /// <param name="defaultFrequencies">The default frequencies.</param>
        /// <param name="numberOfCompressorBands">The number of compressor bands.</param>
        /// <param name="filterResponseTotalGain">The filter response total gain.</param>
        [PropertyTransformation]
        public static void CalculateFilterResponseTotalGain(int numberOfTaps, bool supportsFeedbackSuppression, double warpFactor, Ratatosk.Product.Calibration calibrations, Vector vonHannWindow, Vector defaultFrequencies, int numberOfCompressorBands, out Curve filterResponseTotalGain)
        {
            // Null output marks "no curve" for every early return; CalculateMaximumStableGainCurve
            // then also yields null.
            filterResponseTotalGain = null;
            if (!calibrations.IsValid() || !supportsFeedbackSuppression)
            {
                return;
            }

            Vector systemCalibrations = CalibrationExt.SystemCalibration(calibrations).ToList().ToVector();

            // NOTE: Due to the removal of design field for the fitter, some units are flown without calibration/production file (among other time consuming jobs).
            // System calibration file must be either invalid (null or does not match any systems) or have the correct size so that SoundEngine (decoder) works in a coherent way for this specific device.
            if (systemCalibrations.Length != numberOfCompressorBands)
            {
                // If the size does not match, the result stays null instead of a curve built from
                // the wrong number of bands.
                return;
            }

            // 128 evenly spaced points from 0 up to just below 10416.5 Hz, half of the fixed 20833
            // Hz rate used below; step ≈ 81.4 Hz.
            Vector frequencies = 10416.5 * MathNet.Numerics.LinearAlgebra.Matlab.linspace(0, 127, 128) / 128;
            // FilterResponse takes integer Hz, so the points are rounded here, but the curve keeps
            // the unrounded frequencies.
            var frequenciesArray = frequencies.Select(Convert.ToInt32).ToArray();
            Vector designFilter = DesignFilter(numberOfTaps, systemCalibrations, vonHannWindow);
            // The rate is fixed at 20833 rather than taken from SampleRate, to match the grid
            // above.
            Vector filterGain = FilterResponse(numberOfTaps, 20833, designFilter, frequenciesArray, warpFactor);
            filterResponseTotalGain = CurveHelper.CreateCurve(frequencies, filterGain);
        }

        /// <summary>
        /// Calculates the fixed reference microphone filter correction curve.
        /// </summary>
        /// <param name="frmFilterCoefficients">FRM filter coefficients.</param>
        /// <param name="fixedReferenceMicrophoneFilterCorrection">Fixed reference microphone filter correction curve.</param>
        [PropertyTransformation]
        public static void FixedReferenceMicrophoneFilterCorrection(FilterCoefficients frmFilterCoefficients, out Curve fixedReferenceMicrophoneFilterCorrection)
        {
            /* Calculation of the fixed reference microphone filter correction curve
             *   1. Compute the frequency response of the FRM filter with frequency points uniformly distributed within [0, 20833].
             *   2. Compute the magnitude gain in dB.
             *   3. Create a curve that reflects the FRM filter compensating for the filter response, again uniformly distributed within [0, 10416.5].
             * For 1:
             *   In Matlab, default setting for Fs [sample rate] is 2pi, so freqz actually calculates frequency response in the range [0, 2pi] radians or [0, 1] normalized frequency. Thus, Fs needs to be passed to freqz
             *   and w needs to be passed to 2pi*(fcut/fs). */
            const double frqpts = 128;
            // 20833 Hz matches the rate in CalculateFilterResponseTotalGain, so both curves share
            // the same 0 to 10416.5 Hz axis.
            const double fsample = 20833;
            // A leading 1 is prepended to A, so A holds only the feedback coefficients after the
            // normalized first term.
            var frmFilterFreqResponse = MathNet.Numerics.LinearAlgebra.Matlab.freqz(frmFilterCoefficients.B, MathNet.Numerics.LinearAlgebra.Matlab.valcat(1, frmFilterCoefficients.A), (int)frqpts);

            // Add 20*log10(abs(H)).
            var frmFilterGainDb = 20 * MathNet.Numerics.LinearAlgebra.Matlab.log10(MathNet.Numerics.LinearAlgebra.Matlab.abs(frmFilterFreqResponse));

            // Calculates a vector with frqpts frequencies between 0 and 10416.5. w/2 to account for the calculation of the frequency response in the acoustic half the sample rate.
            var frmFilterFreq = MathNet.Numerics.LinearAlgebra.Matlab.linspace(0, frqpts - 1, (int)frqpts) / frqpts * fsample / 2.0;

            // Create the FRM filter correction curve.
            fixedReferenceMicrophoneFilterCorrection = CurveHelper.CreateCurve(frmFilterFreq, frmFilterGainDb);
        }

        /// <summary>
        /// Calculates the MaximumStableGain curve.
        /// </summary>
        /// <param name="maximumStableGainMeasured">Maximum stable gain measured.</param>
        /// <param name="filterResponseTotalGain">Filter response total gain.</param>
        /// <param name="outputCalibrationProductionOffset">Output calibration production Offset.</param>
        /// <param name="rieOutputProductionOffset">RIE Output production Offset.</param>
        /// <param name="maximumStableGainCurve">The MaximumStableGain curve.</param>
        [PropertyTransformation]
        public static void CalculateMaximumStableGainCurve(Curve maximumStableGainMeasured, Curve filterResponseTotalGain, double outputCalibrationProductionOffset, double rieOutputProductionOffset, out Curve maximumStableGainCurve)
        {
            maximumStableGainCurve = null;
            // Missing inputs or an empty measurement give a null curve rather than an exception.
            if (filterResponseTotalGain == null || maximumStableGainMeasured == null || maximumStableGainMeasured.Frequencies.Count <= 0)
            {
                return;
            }

            // get the systemCalibration curve to Measured MSG resolution
            double[] filterResponseTotalGainValuesAtMeasuredMsgFrequencies = new double[maximumStableGainMeasured.Frequencies.Count];

            for (int frequencyIndex = 0; frequencyIndex < filterResponseTotalGainValuesAtMeasuredMsgFrequencies.Length; frequencyIndex++)
            {
                // The total gain curve is sampled at the measured frequencies through the Curve
                // indexer, so the two vectors align element by element.
                filterResponseTotalGainValuesAtMeasuredMsgFrequencies[frequencyIndex] = filterResponseTotalGain[maximumStableGainMeasured.Frequencies[frequencyIndex]];
            }

            Vector filterResponseTotalGainAtMeasuredMsgFrequencies = new Vector(filterResponseTotalGainValuesAtMeasuredMsgFrequencies);
            Vector maximumStableGain = (Vector)maximumStableGainMeasured.Decibels - filterResponseTotalGainAtMeasuredMsgFrequencies;

            // rieCalibrationProductionOffset + outputCalibrationProductionOffset have already been accounted for in the calculations of the Gain curve. These offsets need to be compensated.
            maximumStableGainCurve = CurveHelper.CreateCurve(maximumStableGainMeasured.Frequencies, maximumStableGain - (outputCalibrationProductionOffset + rieOutputProductionOffset));
        }

        #region DominoCommons Tools

        /// <summary>
        /// Design a FIR-type of fraction delay filter with cepstral coefficients.
        /// The total number of filter taps is numtaps.
        /// gain containst the gain in dB.
        /// </summary>
        /// <param name="numberOfTaps">Number of taps.</param>
        /// <param name="gainValues">Gain values.</param>
        /// <param name="vonHannWindow">The von Hann window.</param>
        /// <returns>Vector with the design filter.</returns>
        private static Vector DesignFilter(int numberOfTaps, Vector gainValues, Vector vonHannWindow)
        {
            // Convert gainValues to linear amplitude.
            Vector gain = MathNet.Numerics.LinearAlgebra.Matlab.exp(gainValues * Math.Log(10) / 20);

            // Builds a real-FFT buffer of numberOfTaps + 1 slots: gain[0] at 0, later gains at odd
            // slots, and the last gain at the end. For 31 taps that uses gain[0..16], so
            // gainValues needs at least 17 entries.
            Vector designFilter = new Vector(numberOfTaps + 1)
            {
                // Multiply by gain.
                [0] = gain[0]
            };

            var k = 1;
            for (int n = 1; n < numberOfTaps; n += 2)
            {
                // Even slots from 2 upward stay 0, as the inverse transform's packed format needs.
                designFilter[n] = gain[k++];
            }

            // k now equals the count of odd slots plus one, which selects the final gain entry.
            designFilter[numberOfTaps] = gain[k];

            // Calculates the inverse real fft.
            new RealFft(numberOfTaps + 1).BackwardTransform(designFilter);
            // The first half is reversed so the centre ends up last, then windowed; the lengths
            // match because the Hann window has (numberOfTaps + 1) / 2 entries.
            Vector x = MathNet.Numerics.LinearAlgebra.Matlab.fliplr(designFilter[new MathNet.Numerics.LinearAlgebra.slice(0, (numberOfTaps + 1) / 2, 1)]) * vonHannWindow;
            // The mirror drops the centre sample, giving a symmetric filter of odd length; 16 + 15
            // = 31 for 31 taps.
            return MathNet.Numerics.LinearAlgebra.Matlab.valcat(x, MathNet.Numerics.LinearAlgebra.Matlab.fliplr(x[new MathNet.Numerics.LinearAlgebra.slice(0, x.Length - 1, 1)]));
        }

        /// <summary>
        /// Calculates the filter response in dB for a given filter.
        /// </summary>
        /// <param name="numberOfTaps">Number of taps.</param>
        /// <param name="sampleRate">Sample rate.</param>
        /// <param name="filter">Filter to calculate response.</param>
        /// <param name="frequencies">Frequencies that are used to calculate the response, in Hz.</param>
        /// <param name="warpFactor">The warp factor.</param>
        /// <returns>Filter response in dB.</returns>
        private static Vector FilterResponse(int numberOfTaps, int sampleRate, System.Collections.Generic.IList<double> filter, System.Collections.Generic.IList<int> frequencies, double warpFactor)
        {
            double nyquist = sampleRate / 2.0;
            Vector filterResponse = new Vector(frequencies.Count);
            for (int frequencyIndex = 0; frequencyIndex < frequencies.Count; frequencyIndex++)
            {
                // Note: Matlab syntax is zo=exp(-j*2*pi*k*fr/fs); and ac=(zo.^(0:N)*(cf-g)')./(1-g*zo).^(0:N);
                //       In the case of real maths, the result is the same since einheit is stays 1. However for complex values there are some differences.
                //       Working complex http://en.wikipedia.org/wiki/Complex_number
                //       exp(-i*2*pi*f/sample_rate) == cos(-2*pi*f/sample_rate) + sin(-2*pi*f/sample_rate)*i
                //       To calculate i^x one have to first convert it to the format a + b*i then convert the pair of numbers a and b to polar coordinates, and apply the power rule.
                Complex warpedFrequencyResponse = Complex.Exp(new Complex(0, -Math.PI * frequencies[frequencyIndex] / nyquist));
                // A first-order all-pass maps each delay onto a warped frequency axis; warpFactor
                // 0 leaves zo equal to plain e^{-jw}.
                Complex zo = (warpedFrequencyResponse - warpFactor) / (1 - (warpedFrequencyResponse * warpFactor));
                Complex ac = new Complex(filter[0], 0);
                // Tap k is weighted by e^{-jw}·zo^{k-1}, built up by repeated multiplication
                // instead of a power.
                for (int k = 1; k < numberOfTaps; k++)
                {
                    Complex pointFilter = filter[k] * warpedFrequencyResponse;
                    ac += pointFilter;
                    warpedFrequencyResponse = zo * warpedFrequencyResponse;
                }

                // A response whose modulus is zero gives negative infinity in dB.
                filterResponse[frequencyIndex] = 20 * Math.Log10(ac.Modulus);
            }

            return filterResponse;
        }

        /// <summary>
        /// Calculates filter gains and response curves from gain values.
        /// </summary>
        /// <param name="numberOfPowerBands">Number of power bands.</param>
        /// <param name="numberOfTaps">Number of taps.</param>
        /// <param name="sampleRate">Sample rate.</param>
        /// <param name="warpFactor">The warp factor.</param>
        /// <param name="vonHannWindow">The von Hann window.</param>
        /// <param name="targetGainValues">Gain values.</param>
        /// <param name="defaultFrequencies">The default frequencies to use when the index selected is out of range.</param>
        /// <returns>Response curves.</returns>
        private static BinaryFunctor<int, int[], double[]> CalculateResponseCurves(int numberOfPowerBands, int numberOfTaps, int sampleRate, double warpFactor, Vector vonHannWindow, Matrix targetGainValues, System.Collections.Generic.IEnumerable<double> defaultFrequencies)
        {
            if (vonHannWindow != null)
            {
                // The functor computes curves lazily on each call; it keeps the gain matrix and
                // window by reference.
                return (int index, int[] frequencies) =>
                {
                    // The index selects a row of the gain matrix and must lie in [0,
                    // numberOfPowerBands - 1].
                    if (index >= numberOfPowerBands || index < 0)
                    {
                        throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, Resources.GenericRange, "index", 0, numberOfPowerBands - 1));
                    }

                    // Null frequencies fall back to the default grid, truncated to int.
                    var frequenciesToUse = frequencies ?? defaultFrequencies.Select(s => (int)s).ToArray();
                    var column = targetGainValues.GetRowVector(index);
                    var d = DesignFilter(numberOfTaps, column, vonHannWindow);
                    return (double[])FilterResponse(numberOfTaps, sampleRate, d, frequenciesToUse, warpFactor);
                };
            }

            // Without a window no curves can be designed, so the property becomes null.
            return null;
        }
        #endregion
    }
}
