/*
 * Packs noise-generator settings into one DSP command, reads some of them back from that command,
 * and builds a simulated output curve for display. The encoder fills the command's custom data in
 * a fixed slot order. The decoders read those same slots by index, so the two sides must change
 * together. The curve transformation runs a high-pass and a low-pass third-order filter one after
 * the other, evaluates their combined response, and samples it at characteristic points. The
 * cutoff dictionaries are shared by the low-pass domain, the transformation and its filter design.
 */
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Algorithm.Dooku1
{
    [Property("Tsg.NoiseLevel", typeof(short), IsVisibleOn = "*", FromConfiguration = false, MinValue = (short)0, MaxValue = (short)100)]
    [Property("Tsg.MaximumOutputLevel", typeof(short), IsVisibleOn = "", FromConfiguration = true, DefaultValue = (short)100, MinValue = (short)0, MaxValue = (short)100)]
    [Property("Tsg.LowestCurveMagnitude", typeof(short), MinValue = (short)-20, MaxValue = (short)-5, DefaultValue = (short)-5)]
    [Property("Tsg.OutputCurve", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "SoundProcessing", DefaultValue = "[(125;-5):(126;-5):(127;-5):(128;-5):(129;-5):(130;-5):(10411;-5):(10412;-5):(10413;-5):(10414;-5):(10415;-5):(10416;-5)]")]
    [Property("Tsg.NSLowGain", typeof(short), DefaultValue = (short)0, MinValue = (short)-30, MaxValue = (short)0, IsVisibleOn = "*")]
    [Property("Tsg.NSMiddleGain", typeof(short), DefaultValue = (short)0, MinValue = (short)-30, MaxValue = (short)0, IsVisibleOn = "*")]
    [Property("Tsg.NSHighGain", typeof(short), DefaultValue = (short)0, MinValue = (short)-30, MaxValue = (short)0, IsVisibleOn = "*")]
    [CalibrationItem("NoiseLevelOffset", typeof(short), "{-90, -85, -85, -85, -85, -85, -85, -85}", FromConfiguration = true, MinValue = (short)-160, MaxValue = (short)0)]
    [ModelDataProperties("Tsg.Enabled", "Tsg.LowpassCutoffFrequency", "Tsg.HighpassCutoffFrequency")]
    public class TinnitusSoundGenerator : BlackboardComponent
    {
        #region Property Domains

        /// <summary>
        /// Lists the low-pass choices that fit the given bandwidth. The first dictionary entry is
        /// always offered; the other entries are offered in order up to the first whose frequency
        /// exceeds the bandwidth.
        /// </summary>
        [ValueDomainCoordinator("Tsg.LowpassCutoffFrequency", "Bandwidth")]
        public static IEnumerable<string> LowPassCutoffFrequencyDomain(int bandwidth)
        {
            var offName = LowPassCutoffFrequencyPossibleValues.First().Key;

            // TakeWhile stops at the first failure. For example, a bandwidth of 5500 yields Off
            // and 2000Hz through 5000Hz, and 6000Hz ends the sequence.
            return LowPassCutoffFrequencyPossibleValues
                   .TakeWhile(freq => freq.Key == offName || freq.Value <= bandwidth)
                   .Select(freq => freq.Key);
        }

        #endregion

        #region Encoders & Decoders

        /// <summary>
        /// Returns null when calibration is invalid. Otherwise it returns a command whose custom
        /// data is empty when the generator is disabled, or eight slots when it is enabled.
        /// </summary>
        [PropertyEncoder("Calibrations", "Tsg.NoiseLevel", "Tsg.NSLowGain", "Tsg.NSMiddleGain", "Tsg.NSHighGain", "TsgNoiseLevelCommandId", "Tsg.MaximumOutputLevel", "CustomListId", "Tsg.Enabled")]
        public static DspCommand TsgNoiseLevelEncoder(Calibration calibrations, short tsg_NoiseLevel, short tsg_NSLowGain, short tsg_NSMiddleGain, short tsg_NSHighGain, short tsgNoiseLevelCommandId, short tsg_MaximumOutputLevel, string[] customListId, bool tsg_Enabled)
        {
            if (!calibrations.IsValid())
                return null;

            var customData = new List<short>();

            if (tsg_Enabled)
            {
                // Compansate for minimum output level
                var minOutputLevel = calibrations.TinnitusNoiseLevelOffset();

                // For sound comfort we adjust the input to the level list with 6dB without changing the minimum output level
                var richtigList = 0;

                // Counts the number of 6 dB steps by which the calibrated maximum level lies below
                // full scale. Each left shift below doubles the value, which adds about 6 dB.
                if (minOutputLevel + tsg_MaximumOutputLevel < 0)
                {
                    // For example, an offset of -90 and a maximum of 50 give -40 / -6 = 6.67,
                    // which floors to 6.
                    richtigList = (int)Math.Floor(((double)minOutputLevel + tsg_MaximumOutputLevel) / -6.0);
                }

                // dB relative to full scale are converted to a 16-bit amplitude. For example, -40
                // dB gives 0.01 * 32767, which truncates to 327; shifted by 6 it becomes 20928.
                var noiseLevelLin = (int)(Math.Pow(10, (minOutputLevel + tsg_NoiseLevel) / 20.0) * short.MaxValue);
                var maxOutputLevelLin = (int)(Math.Pow(10, (minOutputLevel + tsg_MaximumOutputLevel) / 20.0) * short.MaxValue);

                noiseLevelLin <<= richtigList;
                maxOutputLevelLin <<= richtigList;

                // The shift can push values past 16 bits, so both values are clamped before being
                // cast to short.
                if (noiseLevelLin > short.MaxValue)
                    noiseLevelLin = short.MaxValue;

                if (maxOutputLevelLin > short.MaxValue)
                    maxOutputLevelLin = short.MaxValue;

                // Correction of the custom shift is done in the DSP           
                richtigList -= 1;

                //Calculate ns gain values
                var nsLow = Math.Pow(10, tsg_NSLowGain / 20.0);
                var nsMiddle = Math.Pow(10, tsg_NSMiddleGain / 20.0);
                var nsHigh = Math.Pow(10, tsg_NSHighGain / 20.0);

                // Gains from -30 to 0 dB map to linear values from about 0.0316 to 1 before
                // conversion to fix16.
                short[] nsGain = { Conversions.Single2SFix16((float)nsLow), Conversions.Single2SFix16((float)nsMiddle), Conversions.Single2SFix16((float)nsHigh) };

                // Slot layout: 0 is the list index (-1 if the id is absent), 1 is the noise
                // amplitude, 2 is the shift minus one, 3 to 5 are the low, middle and high gains,
                // 6 is the maximum amplitude, and 7 is the raw noise level read by the decoder.
                customData = new List<short> { (short)customListId.ToList().IndexOf("tsg_levelList"), (short)noiseLevelLin, (short)richtigList };
                customData.AddRange(nsGain);
                customData.Add((short)maxOutputLevelLin);
                customData.Add(tsg_NoiseLevel); // This is necessary for decoding. Other possibility is to let encoder only take 9 input parameters and have 10. parameter with output data, but there is a problem with the only-concern mechanism
            }

            // When disabled the command is still sent, but with empty custom data, which the decoders
            // read back as null.
            return new DspCommand(tsgNoiseLevelCommandId, false, customData.ToArray());
        }

        [PropertyDecoder("Tsg.NoiseLevel")]
        [PropertyDecoderDependencies("TsgNoiseLevelCommandId", "Tsg.MaximumOutputLevel")]
        public static short? TsgNoiseLevelDecoder(ReadOnlyCollection<DspCommand> commands, short tsgNoiseLevelCommandId, short tsg_MaximumOutputLevel)
        {
            // Uses the first custom command carrying the configured id.
            var cmd = commands.FirstOrDefault(c => c.Id == tsgNoiseLevelCommandId && c.IsCustom);

            // Empty custom data means the generator was disabled, so the result is null.
            return cmd == null || !cmd.CustomData.Any() ? (short?)null : cmd.CustomData[7];
        }

        [PropertyDecoder("Tsg.NSLowGain")]
        [PropertyDecoderDependencies("TsgNoiseLevelCommandId")]
        public static short? TsgNaturalSoundLowGainPerBandDecoder(ReadOnlyCollection<DspCommand> commands, short tsgNoiseLevelCommandId)
        {
            var cmd = commands.FirstOrDefault(c => c.Id == tsgNoiseLevelCommandId && c.IsCustom);

            // Inverts the encoder's dB-to-fix16 conversion and rounds to whole dB. For example,
            // 0.5 gives -6.02, which rounds to -6.
            return cmd == null || !cmd.CustomData.Any()
                    ? (short?)null
                    : (short)Math.Round(20 * Math.Log10(cmd.CustomData[3].FromFix16()));
        }

        [PropertyDecoder("Tsg.NSMiddleGain")]
        [PropertyDecoderDependencies("TsgNoiseLevelCommandId")]
        public static short? TsgNaturalSoundMidGainPerBandDecoder(ReadOnlyCollection<DspCommand> commands, short tsgNoiseLevelCommandId)
        {
            var cmd = commands.FirstOrDefault(c => c.Id == tsgNoiseLevelCommandId && c.IsCustom);

            return cmd == null || !cmd.CustomData.Any()
                    ? (short?)null
                    : (short)Math.Round(20 * Math.Log10(cmd.CustomData[4].FromFix16()));
        }

        [PropertyDecoder("Tsg.NSHighGain")]
        [PropertyDecoderDependencies("TsgNoiseLevelCommandId")]
        public static short? TsgNaturalSoundHighGainPerBandDecoder(ReadOnlyCollection<DspCommand> commands, short tsgNoiseLevelCommandId)
        {
            var cmd = commands.FirstOrDefault(c => c.Id == tsgNoiseLevelCommandId && c.IsCustom);

            return cmd == null || !cmd.CustomData.Any()
                    ? (short?)null
                    : (short)Math.Round(20 * Math.Log10(cmd.CustomData[5].FromFix16()));
        }

        #region Possible values

        /// <summary>
        /// Off maps to 10416, the top of the frequency range the curve uses.
        /// </summary>
        public static readonly Dictionary<string, int> LowPassCutoffFrequencyPossibleValues = new Dictionary<string, int>
        {
            {"Off", 10416},
            {"2000Hz", 2000},
            {"3000Hz", 3000},
            {"4000Hz", 4000},
            {"5000Hz", 5000},
            {"6000Hz", 6000},
            {"8000Hz", 8000},
        };

        /// <summary>
        /// Off still applies a high-pass filter, at 50 Hz.
        /// </summary>
        public static readonly Dictionary<string, int> HighPassCutoffFrequencyPossibleValues = new Dictionary<string, int>
        {
            {"Off", 50},
            {"500Hz", 500},
            {"750Hz", 750},
            {"1000Hz", 1000},
            {"1500Hz", 1500},
            {"2000Hz", 2000},
        };
        #endregion
        #endregion

        #region Simulation Graph Data transformations
        /// <summary>
        /// Produces the displayed response curve. A disabled generator gets a flat line at the
        /// lowest magnitude. An enabled one gets a curve sampled from the combined filter response,
        /// shifted by the noise level and floored at the lowest magnitude.
        /// </summary>
        [PropertyTransformation]
        public static void TsgOutputCurve(bool tsg_Enabled, string tsg_LowpassCutoffFrequency, string tsg_HighpassCutoffFrequency,
            short tsg_NoiseLevel, short tsg_LowestCurveMagnitude, int bandwidth, out Curve tsg_OutputCurve)
        {
            var marks = new SortedList<double, double>();

            var noiseLevelShift = Convert.ToDouble(tsg_NoiseLevel);

            if (!tsg_Enabled)
            {
                // Twelve frequencies are spread evenly up to 10416: 0, 946, 1893, and so on. The
                // step is 10416.5 / 11 = 946.95, floored at each point.
                var logFrequencies = Matlab.floor((Matlab.colon(0, 11) / 11) * 10416.5);

                // Frequencies above the device bandwidth are dropped.
                logFrequencies = logFrequencies.TakeWhile(f => f <= bandwidth).ToVector();

                tsg_OutputCurve = CurveHelper.CreateCurve(logFrequencies, Enumerable.Repeat((double)tsg_LowestCurveMagnitude, logFrequencies.Length).ToArray());

                return;
            }

            // Plot frequency response
            var NFFT = (int)Math.Round(2500.0 / 120 * 50);
            // NFFT is round(1041.67), which is 1042 bins spanning 0 up to just below the Nyquist
            // frequency.
            Vector w = Matlab.colon(0, NFFT - 1) / ((double)NFFT) * Math.PI;

            (var highpass1, var highpass2) = CreateBandSplitFilter(HighPassCutoffFrequencyPossibleValues[tsg_HighpassCutoffFrequency], 20833, true);

            (var lowpass1, var lowpass2) = CreateBandSplitFilter(Math.Min(bandwidth - 50, LowPassCutoffFrequencyPossibleValues[tsg_LowpassCutoffFrequency]), 20833, false);

            // Convolving numerators and denominators places the two filters in series.
            var Hz = Matlab.freqz(Matlab.conv(lowpass1, highpass1), Matlab.conv(lowpass2, highpass2), w);

            var HdB = 20 * Matlab.log10(Matlab.abs(Hz)) + noiseLevelShift;

            // Find cut-off frequency.
            var fInc = 20833.0 / (2 * NFFT);
            // Each bin is 20833 / 2084, about 9.9966 Hz. For example, a bandwidth of 8000 maps to
            // bin 800 (800.27 rounded).
            var maxFreqInd = Convert.ToInt32(bandwidth / fInc);
            HdB = HdB[slice.init(0, maxFreqInd, 1)];

            // Consecutive differences give the slope per bin. The thresholds below are about +0.02
            // and -0.02 dB per bin, so the upper set marks the rising high-pass slope and the
            // lower set marks the falling low-pass slope.
            var HdBd = Matlab.diff(HdB);

            // Find indices at which the diff form flat top drops below the positive threshold.

            var upperDropIndices = Matlab.find((HdBd > Math.Log(1.02020202020202)));

            // Both index sets must be non-empty, because the code below indexes into them.
            var lengthOfUpperDrops = upperDropIndices.Length;

            // Do same for lower end.
            var lowerDropIndices = Matlab.find((HdBd < Math.Log(0.9801980198019802)));

            var lengthOfLowerDrops = lowerDropIndices.Length;

            // Add values in dictionary.
            marks.Add(0, Math.Max(HdB[0], tsg_LowestCurveMagnitude));

            // Add relevant curve marks to the list

            foreach (var percentage in new[] { 0.10, 0.35, 0.6, 0.85 })
            {
                // Picks slope points at fixed fractions of each set. For example, 40 indices give
                // positions 4, 14, 24 and 34.
                var upperCut = upperDropIndices[(int)Math.Floor(lengthOfUpperDrops * percentage)];
                // SortedList.Add throws if two marks truncate to the same whole-Hz key.
                marks.Add((int)(upperCut * fInc), Math.Max(HdB[upperCut], tsg_LowestCurveMagnitude));

                var lowerCut = lowerDropIndices[(int)Math.Floor(lengthOfLowerDrops * percentage)];
                marks.Add((int)(lowerCut * fInc), Math.Max(HdB[lowerCut], tsg_LowestCurveMagnitude));
            }

            // The bin after the last rise and the bin before the first fall bound the flat top.
            var upperCutOff = upperDropIndices[upperDropIndices.Length - 1] + 1;
            var lowerCutOff = lowerDropIndices[0] - 1;

            var dtCut = lowerCutOff - upperCutOff;

            // Wide flat tops get marks moved inward. For example, 50 and 290 give a width of 240,
            // a step of 40, and final marks at 90 and 250.
            if (dtCut > 5)
            {
                upperCutOff += (int)Math.Floor(dtCut / 6.0);
                lowerCutOff -= (int)Math.Floor(dtCut / 6.0);
            }

            marks.Add((int)(upperCutOff * fInc), Math.Max(HdB[upperCutOff], tsg_LowestCurveMagnitude));
            marks.Add((int)(lowerCutOff * fInc), Math.Max(HdB[lowerCutOff], tsg_LowestCurveMagnitude));
            // The curve always ends exactly at the bandwidth, using the last retained bin.
            marks.Add(bandwidth, Math.Max(HdB[HdB.Length - 1], tsg_LowestCurveMagnitude));

            tsg_OutputCurve = new Curve(marks);
        }

        /// <summary>
        /// Butterworth crossover as product of 1st order low-pass and high-pass filters.
        /// </summary>
        private static (Vector, Vector) CreateBandSplitFilter(int frequency, int sampleRate, bool highPass)
        {
            // - on the HP term effectively makes it Chebyshev for frequencies near the bottom end of the allowed spectrum.
            // Based on formula from
            // https://en.wikipedia.org/wiki/Butterworth_filter#Normalized_Butterworth_polynomials
            var worstSign = highPass ? -1 : 1;

            // Four coefficients each, for a third-order filter.
            Vector a = new Vector(4);
            Vector b = new Vector(4);
            var lambdas = BandSplitLambdaCoefficients(frequency, sampleRate);
            var λ1 = lambdas[0];
            var λ2 = lambdas[1];
            var λ3 = lambdas[2];
            // The numerator is half the sum (low-pass) or half the difference (high-pass) of a
            // first-order all-pass section (λ1) and a second-order all-pass section (λ2, λ3). Both
            // share the denominator a.
            b[0] = .5 * (λ1 + worstSign * λ3);
            b[1] = .5 * (1 + (worstSign * λ2) + (λ2 * λ1) + (worstSign * λ1 * λ3));
            b[2] = .5 * ((worstSign * 1) + (λ1 * λ3) + λ2 + (worstSign * λ1 * λ2));
            b[3] = .5 * (worstSign * λ1 + λ3);
            // The denominator equals (1 + λ1 z⁻¹)(1 + λ2 z⁻¹ + λ3 z⁻²) expanded.
            a[0] = 1;
            a[1] = λ1 + λ2;
            a[2] = λ3 + (λ1 * λ2);
            a[3] = λ1 * λ3;
            return (b, a);
        }

        private static double[] BandSplitLambdaCoefficients(double cutoffFrequency, int sampleRate)
        {
            var lambdas = new double[3];
            // Prewarps the cutoff for the bilinear transform. For example, 2000 Hz at 20833 Hz
            // gives tan(0.3016), about 0.311, so λ1 is about -0.525.
            var Ω = Math.Tan(cutoffFrequency * Math.PI / sampleRate);
            var λ1 = (Ω - 1) / (Ω + 1);
            var λ2 = ((2 * Math.Pow(Ω, 2.0)) - 2) / (Math.Pow(Ω, 2) + Ω + 1);
            var λ3 = (Math.Pow(Ω, 2) - Ω + 1) / (Math.Pow(Ω, 2) + Ω + 1);

            lambdas[0] = λ1;
            lambdas[1] = λ2;
            lambdas[2] = λ3;
            return lambdas;
        }
        #endregion
    }
}
