/*
 * Turns tinnitus sound generator settings into a DSP command, reads some of those settings back
 * out of that command, and builds the output frequency curve that is shown for the current filter
 * settings. The encoder packs eight entries in a fixed order: level-list index, gain level, shift,
 * three natural sound gains, limited maximum level and raw noise level. The four decoders read
 * back from fixed positions in that array, so the encoder and decoders must change together.
 * CalculateOutputCurve cascades a highpass and a lowpass filter, both built by
 * BandSplitLambdaCoefficients, and samples their combined response into a sparse curve.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Declares the settings with their allowed ranges and defaults. The default output curve is
    /// flat at -5 dB, matching the default lowest curve magnitude. The calibration item holds 15
    /// offsets, each limited to -160..0.
    /// </summary>
    [Property("Tsg.NoiseLevel", typeof(short), IsVisibleOn = "*", FromConfiguration = false, MinValue = (short)0, MaxValue = (short)100)]
    [Property("TsgMaximumOutputLevel", typeof(short), IsVisibleOn = "", FromConfiguration = true, DefaultValue = (short)100, MinValue = (short)0, MaxValue = (short)100)]
    [Property("TsgLowestCurveMagnitude", typeof(short), MinValue = (short)-20, MaxValue = (short)-5, DefaultValue = (short)-5)]
    [Property("Tsg.OutputCurve", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "SoundProcessing", DefaultValue = "[(125;-5):(126;-5):(127;-5):(128;-5):(129;-5):(130;-5):(10411;-5):(10412;-5):(10413;-5):(10414;-5):(10415;-5):(10416;-5)]")]
    [Property("Tsg.NSLowGain", typeof(short), DefaultValue = (short)0, MinValue = (short)-30, MaxValue = (short)0, IsVisibleOn = "*")]
    [Property("Tsg.NSMiddleGain", typeof(short), DefaultValue = (short)0, MinValue = (short)-30, MaxValue = (short)0, IsVisibleOn = "*")]
    [Property("Tsg.NSHighGain", typeof(short), DefaultValue = (short)0, MinValue = (short)-30, MaxValue = (short)0, IsVisibleOn = "*")]
    [CalibrationItem("NoiseLevelOffset", typeof(short), "{-90, -85, -85, -85, -85, -85, -85, -85, -85, -85, -85, -85, -85, -85, -85}", FromConfiguration = true, MinValue = (short)-160, MaxValue = (short)0)]
    public class TinnitusSoundGenerator : BlackboardComponent
    {
        /// <summary>
        /// The listed names match the method parameters by position, so their order must stay in
        /// step with the signature.
        /// </summary>
        [PropertyEncoder("Calibrations", "Tsg.NoiseLevel", "Tsg.NSLowGain", "Tsg.NSMiddleGain", "Tsg.NSHighGain", "TsgNoiseLevelCommandId", "TsgMaximumOutputLevel", "CustomListId", "Tsg.Enabled")]
        public static DspCommand TsgNoiseLevelEncoder(Calibration calibrations, short tsg_NoiseLevel, short tsg_NSLowGain, short tsg_NSMiddleGain, short tsg_NSHighGain, short tsgNoiseLevelCommandId, short tsgMaximumOutputLevel, string[] customListId, bool tsg_Enabled)
        {
            // With invalid calibration no command is built at all. When disabled, a command is
            // still returned, but with empty custom data.
            if (!calibrations.IsValid())
                return null;

            List<short> customData = new List<short>();

            if (tsg_Enabled)
            {
                short volumeShift = (short)calibrations.ActiveSet["TinnitusSoundGenerator.NoiseLevelOffset"].Value;

                // gain to reach max output level with max 6 dB resolution (needed to compensate for the esl instability)
                short digitalGainDecibels = 0;
                // Each left shift doubles the gain, about 6 dB. The shift count is the number of 6
                // dB steps needed to bring a negative sum back up. For example, offset -85 and
                // maximum 50 give a sum of -35 and floor(-35 / -6) = 5 shifts. A sum of 0 or more
                // gives no shift.
                if (volumeShift + tsgMaximumOutputLevel < 0)
                    digitalGainDecibels = (short)Math.Floor((volumeShift + (double)tsgMaximumOutputLevel) / -6);

                // Converts dB to a linear amplitude on a 32767 full scale. For example, offset -85
                // and noise level 50 give 10^(-35/20) * 32767 ≈ 582, and 5 shifts then give 18624.
                int gainLevel = (int)(Math.Pow(10, (volumeShift + tsg_NoiseLevel) / 20d) * 32767d);
                int gainLevelMax = (int)(Math.Pow(10, (volumeShift + tsgMaximumOutputLevel) / 20d) * 32767d);
                gainLevel <<= digitalGainDecibels;
                gainLevelMax <<= digitalGainDecibels;
                if (gainLevel > 32767) gainLevel = 32767; // limit to 16 bit for 16 bit audio output
                if (gainLevelMax > 32767) gainLevelMax = 32767; // limit to 16 bit for 16 bit audio output
                // The value sent is one less than the shift applied above. With no shift it is
                // sent as -1.
                digitalGainDecibels--;

                // Converts each band gain from dB (-30..0) to a linear factor between about 0.0316
                // and 1.0 before the fixed-point conversion.
                double naturalSoundLowGain = Math.Pow(10, tsg_NSLowGain / 20d);
                double naturalSoundMiddleGain = Math.Pow(10, tsg_NSMiddleGain / 20d);
                double naturalSoundHighGain = Math.Pow(10, tsg_NSHighGain / 20d);

                short[] naturalSoundGain = new short[3];
                naturalSoundGain[0] = Conversions.Single2SFix16((float)naturalSoundLowGain);
                naturalSoundGain[1] = Conversions.Single2SFix16((float)naturalSoundMiddleGain);
                naturalSoundGain[2] = Conversions.Single2SFix16((float)naturalSoundHighGain);

                // IndexOf returns -1 when "tsg_levelList" is not in the list, and that -1 is sent
                // as is.
                customData = new List<short>{(short)customListId.ToList().IndexOf("tsg_levelList"), // index of the level list
                                             (short)gainLevel,
                                             (short)digitalGainDecibels}; // Digital output gain shift

                // Fills positions 3, 4 and 5 with the low, middle and high gains, which the
                // band-gain decoders read back.
                customData.AddRange(naturalSoundGain);
                customData.Add((short)gainLevelMax); // Limited output level
                // Position 7, the last entry of the eight.
                customData.Add(tsg_NoiseLevel); // only added to report set settings in the fitting interface

            }

            return new DspCommand(tsgNoiseLevelCommandId, false, customData.ToArray());
        }

        [PropertyDecoder("Tsg.NoiseLevel")]
        [PropertyDecoderDependencies("TsgNoiseLevelCommandId", "TsgMaximumOutputLevel")]
        public static short? TsgNoiseLevelDecoder(ReadOnlyCollection<DspCommand> commands, short tsgNoiseLevelCommandId, short tsgMaximumOutputLevel)
        {
            // Uses the first custom command with a matching id. Any later duplicate is ignored.
            DspCommand command = commands.FirstOrDefault(cmd => cmd.Id == tsgNoiseLevelCommandId && cmd.IsCustom);
            if (command == null)
                return null;

            // The empty custom data written for a disabled generator makes this return null.
            if (!command.CustomData.Any())
                return null;

            // the last entry IS equal to 'tsg_NoiseLevel'!
            return command.CustomData[7];
        }

        [PropertyDecoder("Tsg.NSLowGain")]
        [PropertyDecoderDependencies("TsgNoiseLevelCommandId")]
        public static short? TsgNaturalSoundLowGainPerBandDecoder(ReadOnlyCollection<DspCommand> commands, short tsgNoiseLevelCommandId)
        {
            DspCommand command = commands.FirstOrDefault(cmd => cmd.Id == tsgNoiseLevelCommandId && cmd.IsCustom);
            if (command == null)
                return null;

            if (!command.CustomData.Any())
                return null;

            // Converts fixed point back to linear and then to dB. For example, a stored -6 dB
            // becomes a factor of about 0.501, and rounding gives back -6 despite the fixed-point
            // quantization.
            return (short)Math.Round(20 * Math.Log10(command.CustomData[3].FromFix16()));
        }

        [PropertyDecoder("Tsg.NSMiddleGain")]
        [PropertyDecoderDependencies("TsgNoiseLevelCommandId")]
        public static short? TsgNaturalSoundMidGainPerBandDecoder(ReadOnlyCollection<DspCommand> commands, short tsgNoiseLevelCommandId)
        {
            DspCommand command = commands.FirstOrDefault(cmd => cmd.Id == tsgNoiseLevelCommandId && cmd.IsCustom);
            if (command == null)
                return null;

            if (!command.CustomData.Any())
                return null;

            return (short)Math.Round(20 * Math.Log10(command.CustomData[4].FromFix16()));
        }

        [PropertyDecoder("Tsg.NSHighGain")]
        [PropertyDecoderDependencies("TsgNoiseLevelCommandId")]
        public static short? TsgNaturalSoundHighGainPerBandDecoder(ReadOnlyCollection<DspCommand> commands, short tsgNoiseLevelCommandId)
        {
            DspCommand command = commands.FirstOrDefault(cmd => cmd.Id == tsgNoiseLevelCommandId && cmd.IsCustom);
            if (command == null)
                return null;

            if (!command.CustomData.Any())
                return null;

            return (short)Math.Round(20 * Math.Log10(command.CustomData[5].FromFix16()));
        }

        [PropertyTransformation]
        public static void CalculateOutputCurve(bool tsg_Enabled, string tsg_LowpassCutoffFrequency, string tsg_HighpassCutoffFrequency, short tsg_NoiseLevel, short tsgLowestCurveMagnitude, int sampleRate, out Curve tsg_OutputCurve)
        {
            // SortedList keeps the points in frequency order. Its Add throws on a duplicate key,
            // so two points that truncate to the same frequency would throw.
            SortedList<double, double> frequencyGains = new SortedList<double, double>();                       // output the gain as a function of frequency

            double gainAtZeroOffset = Convert.ToDouble(tsg_NoiseLevel) - 0;                                     // gain query point (tnnMaskingLevel) guarantees minimum 0 dB added to signal

            // when disabled, output a flat curve at the lowest magnitude
            if (!tsg_Enabled)
            {
                // Twelve points spread evenly up to Nyquist. For example, at 22050 Hz the step is
                // about 1002.3 Hz, giving floor values 0, 1002, 2004 and so on, ending at 11025.
                for (int i = 0; i < 12; i++)
                    frequencyGains.Add(Math.Floor(i / 11d * (sampleRate / 2d)), tsgLowestCurveMagnitude);

                tsg_OutputCurve = new Curve(frequencyGains);
                return;
            }

            // evaluate frequency response on positive unit circle
            int N = (int)Math.Round(sampleRate / 20d);                                                          // to achieve an accurate estimate of the 3dB bandwidth of the bandpass filter, the frequency response must be evaluated at high resolution
            // Sample points run from 0 up to, but not including, pi. For example, at 16000 Hz N is
            // 800, so each bin is 10 Hz wide.
            double[] freqs = new double[N];
            for (int i = 0; i < N; i++)
                freqs[i] = i * (Math.PI / N);

            // evaluate highpass filter frequency response
            double[] numer_hp = new double[4];
            double[] denom_hp = new double[4];

            double[] k;

            // When the highpass is switched off, a 50 Hz highpass stands in, so the cascade always
            // keeps the same order.
            if (!tsg_HighpassCutoffFrequency.ToLower().StartsWith("off"))
            {
                k = BandSplitLambdaCoefficients(tsg_HighpassCutoffFrequency, sampleRate);
            }
            else
            {
                k = BandSplitLambdaCoefficients("50Hz", sampleRate);
            }

            double k1 = k[0];
            double k2 = k[1];
            double k3 = k[2];

            // Third-order highpass with four coefficients. Its numerator uses the differences of
            // the lambda terms, while the lowpass numerator below uses their sums.
            numer_hp[0] = 1d / 2 * (k1 - k3);
            numer_hp[1] = 1d / 2 * (1 - k2 + k2 * k1 - k1 * k3);
            numer_hp[2] = 1d / 2 * (-1 + k1 * k3 + k2 - k1 * k2);
            numer_hp[3] = 1d / 2 * (-k1 + k3);

            denom_hp[0] = 1;
            denom_hp[1] = k1 + k2;
            denom_hp[2] = k3 + k1 * k2;
            denom_hp[3] = k1 * k3;

            // evaluate lowpass filter frequency response
            double[] numer_lp = new double[4];
            double[] denom_lp = new double[4];

            if (!tsg_LowpassCutoffFrequency.ToLower().StartsWith("off"))
            {
                k = BandSplitLambdaCoefficients(tsg_LowpassCutoffFrequency, sampleRate);
            }
            else
            {
                // An off lowpass is placed 50 Hz below Nyquist, for example 7950 at 16000 Hz. The
                // value has no "Hz" suffix, which the coefficient parser accepts.
                k = BandSplitLambdaCoefficients(((int)Math.Round(sampleRate / 2d - 50d)).ToString(CultureInfo.InvariantCulture), sampleRate);
            }

            double k1_lp = k[0];
            double k2_lp = k[1];
            double k3_lp = k[2];

            numer_lp[0] = 1d / 2 * (k1_lp + k3_lp);
            numer_lp[1] = 1d / 2 * (1 + k2_lp + k2_lp * k1_lp + k1_lp * k3_lp);
            numer_lp[2] = 1d / 2 * (1 + k1_lp * k3_lp + k2_lp + k1_lp * k2_lp);
            numer_lp[3] = 1d / 2 * (k1_lp + k3_lp);

            denom_lp[0] = 1;
            denom_lp[1] = k1_lp + k2_lp;
            denom_lp[2] = k3_lp + k1_lp * k2_lp;
            denom_lp[3] = k1_lp * k3_lp;

            // Multiplying the polynomials (conv) gives the sixth-order cascade, seven coefficients
            // each. Its complex response is then taken at every point in freqs.
            MathNet.Numerics.LinearAlgebra.ComplexVector H = new MathNet.Numerics.LinearAlgebra.ComplexVector((MathNet.Numerics.Complex[])Matlab.freqz(Matlab.conv(numer_lp, numer_hp), Matlab.conv(denom_lp, denom_hp), freqs));

            // convert to output gain value
            Vector output = 20 * Matlab.log10(Matlab.abs(H)) + gainAtZeroOffset;

            // evaluate the corner frequencies as the function of magnitude response
            double Ts = sampleRate / (2 * (double)N);                                                   // frequency sampling resolution (when N increases, Ts decreases, we want Ts to be as small as possible for visually pleasing stair-step frequency response curve
            // Rising bins mark the highpass skirt and falling bins the lowpass skirt. Both index
            // arrays must be non-empty, because the indexing below throws on an empty one.
            Vector diffOutput = Matlab.diff(output);
            int[] upperCornerFrequencies = Matlab.find(diffOutput > Math.Log(1.02020202020202));        // find corner frequencies
            int upperCornerFrequencyElementsCount = upperCornerFrequencies.Length;
            int[] lowerCornerFrequencies = Matlab.find(diffOutput < Math.Log(0.9801980198019802));      // same here
            int lowerCornerFrequenceElementsCount = lowerCornerFrequencies.Length;

            // determine appropriate output magnitude for the filter corner frequencies
            frequencyGains.Add(0, Math.Max(output[0], tsgLowestCurveMagnitude));

            // The factors 0.1, 0.35, 0.6 and 0.85 pick four spread-out bins from each skirt. For
            // example, with 40 rising bins the picks are entries 4, 14, 24 and 34.
            double factor = 0.1;
            for (int i = 0; i < 4; i++)
            {
                // Multiplying a bin index by Ts and truncating gives the frequency in Hz that
                // serves as the curve key.
                int idx = upperCornerFrequencies[(int)Math.Floor(upperCornerFrequencyElementsCount * factor)];
                frequencyGains.Add((int)(idx * Ts), Math.Max(output[idx], tsgLowestCurveMagnitude));

                idx = lowerCornerFrequencies[(int)Math.Floor(lowerCornerFrequenceElementsCount * factor)];
                frequencyGains.Add((int)(idx * Ts), Math.Max(output[idx], tsgLowestCurveMagnitude));

                factor += 0.25;
            }

            // add bounding frequencies for frequency resolution.
            int upperExtraIdx = upperCornerFrequencies[upperCornerFrequencyElementsCount - 1] + 1;
            // These start one bin past the last rising bin and one bin before the first falling
            // bin, which brackets the passband.
            int lowerExtraIdx = lowerCornerFrequencies[0] - 1;
            int diffExtraIdx = lowerExtraIdx - upperExtraIdx;

            // For a wide passband, each edge moves inward by a sixth of the gap. For example, 101
            // and 499 give a gap of 398 and a move of 66, so the new edges are 167 and 433.
            if (diffExtraIdx > 5)
            {
                upperExtraIdx = upperExtraIdx + (int)Math.Floor((double)diffExtraIdx / 6);
                lowerExtraIdx = lowerExtraIdx - (int)Math.Floor((double)diffExtraIdx / 6);
            }

            frequencyGains.Add((int)(upperExtraIdx * Ts), Math.Max(output[upperExtraIdx], tsgLowestCurveMagnitude));
            frequencyGains.Add((int)(lowerExtraIdx * Ts), Math.Max(output[lowerExtraIdx], tsgLowestCurveMagnitude));

            // add plot point at the boundary frequency (sampleRate)/2
            int endPoint = (int)Math.Floor(sampleRate / 2d);

            // The last computed bin lies just below Nyquist, and its value is used for the Nyquist
            // point itself.
            frequencyGains.Add(endPoint, Math.Max(output[output.Length - 1], tsgLowestCurveMagnitude));

            tsg_OutputCurve = new Curve(frequencyGains);
        }
        /// <summary>
        /// Returns the three lambda terms for a cutoff given as a number with an optional Hz
        /// suffix. Trim strips any leading or trailing 'H' and 'z' characters, and Convert.ToInt16
        /// then parses what is left.
        /// </summary>
        private static double[] BandSplitLambdaCoefficients(string cutoffFrequency, int sampleRate)
        {
            double[] coeff = new double[3];
            // tan(fc * pi / fs) is the bilinear prewarped cutoff. For example, 4000 Hz at 16000 Hz
            // gives tan(pi/4) = 1, which makes k1 = 0, k2 = 0 and k3 = 1/3.
            double k = Math.Tan(Convert.ToInt16(cutoffFrequency.Trim("Hz".ToCharArray())) * Math.PI / sampleRate);
            double k1 = (k - 1) / (k + 1);
            double k2 = (2 * Math.Pow(k, 2) - 2) / (Math.Pow(k, 2) + k + 1);
            double k3 = (Math.Pow(k, 2) - k + 1) / (Math.Pow(k, 2) + k + 1);

            coeff[0] = k1;
            coeff[1] = k2;
            coeff[2] = k3;

            return coeff;
        }
    }
}
