/*
 * Turns generator settings into one DSP command, reads some of those settings back from commands,
 * and builds a frequency-response curve for display. The encoder turns noise level, output limit,
 * volume limits, rate and three band gains into a fixed-layout array of shorts. Each decoder finds
 * the custom command with the same command id and reads one slot back, so slot positions must stay
 * in step with the encoder. TsgOutputCurve cascades a highpass and a lowpass built by
 * BandSplitLambdaCoeffients, evaluates the response in dB, and samples a few points into a Curve.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics;

namespace CyveZo.Algorithm.Palpatine6
{
    // The property names declared here are the ones the encoder and decoder attributes below list
    // as their inputs; NoiseLevel (0..100) is later added in dB to the calibration offset.
    [PropertyAttribute("Tsg.NoiseLevel", typeof(short), IsVisibleOn = "*", FromConfiguration = false, MinValue = (short)0, MaxValue = (short)100)]
    [CalibrationItem("NoiseLevelOffset", typeof(short), "{-90, -85, -85, -85, -85, -85, -85, -85}", FromConfiguration = true, MinValue = (short)-160, MaxValue = (short)0)]
    [PropertyAttribute("Tsg.MaximumOutputLevel", typeof(short), IsVisibleOn = "", FromConfiguration = true, DefaultValue = (short)100, MinValue = (short)0, MaxValue = (short)100)]
    [PropertyAttribute("Tsg.LowestCurveMagnitude", typeof(short), MinValue = (short)-20, MaxValue = (short)-5, DefaultValue = (short)-5)]
    // Defined the default curve according to what AT and HA Analyst understand as the default curve
    [PropertyAttribute("Tsg.OutputCurve", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "SoundProcessing", DefaultValue = "[(125;-5):(126;-5):(127;-5):(128;-5):(129;-5):(130;-5):(7995;-5):(7996;-5):(7997;-5):(7998;-5):(7999;-5):(8000;-5)]")]
    [PropertyAttribute("Tsg.MaximumVolumeIncrease", typeof(short), DefaultValue = (short)6, MinValue = (short)0, MaxValue = (short)12, IsVisibleOn = "*")]
    [PropertyAttribute("Tsg.MaximumVolumeDecrease", typeof(short), DefaultValue = (short)-12, MinValue = (short)-18, MaxValue = (short)0, IsVisibleOn = "*")]
    [PropertyAttribute("Tsg.VolumeRate", typeof(double), FromConfiguration = true, DefaultValue = 13.0, MinValue = 10.0, MaxValue = 20.0, IsVisibleOn = "")]
    [PropertyAttribute("Tsg.NSLowGain", typeof(short), DefaultValue = (short)0, MinValue = (short)-30, MaxValue = (short)0, IsVisibleOn = "*")]
    [PropertyAttribute("Tsg.NSMiddleGain", typeof(short), DefaultValue = (short)0, MinValue = (short)-30, MaxValue = (short)0, IsVisibleOn = "*")]
    [PropertyAttribute("Tsg.NSHighGain", typeof(short), DefaultValue = (short)0, MinValue = (short)-30, MaxValue = (short)0, IsVisibleOn = "*")]
    public class TinnitusSoundGenerator : BlackboardComponent
    {
        // Written as the first slot of the command data; the noise level decoder also uses it to
        // find the slot after the header.
        private static readonly short VARIABLE_NUMBER_TO_CONFIGURE = 13;

        // Any string other than exactly "Off" (case-sensitive), including null, maps to "On".
        public static void TsgNSInitTransform(string tsg_NaturalSound, out string tsg_NaturalSoundInit)
        {
            if (String.Compare(tsg_NaturalSound, "Off") == 0)
            {
                tsg_NaturalSoundInit = "Off";
                return;
            }
            tsg_NaturalSoundInit = "On";
        }

        [PropertyEncoder("Calibrations", "Tsg.NoiseLevel", "Tsg.NoiseLevelCommandId", "Tsg.MaximumOutputLevel", "Tsg.MaximumVolumeIncrease", "Tsg.MaximumVolumeDecrease", "Tsg.VolumeRate", "Tsg.NSLowGain", "Tsg.NSMiddleGain", "Tsg.NSHighGain", "Tsg.Enabled")]
        public static DspCommand TsgNoiseLevelEncoder(Calibration calibrations, short tsg_noiseLevel, short tsg_NoiseLevelCommandId, short tsg_MaximumOutputLevel, short tsg_MaximumVolumeIncrease, short tsg_MaximumVolumeDecrease, double tsg_VolumeRate, short tsg_NSLowGain, short tsg_NSMiddleGain, short tsg_NSHighGain, bool tsg_Enabled)
        {
            // With no calibration data no command is produced at all, unlike the disabled case
            // below, which still sends an empty command.
            if (calibrations == null || calibrations.Sets == null || calibrations.ActiveSet.Keys.Count() == 0)
            {
                return null;
            }
            // Stays empty when the generator is disabled, so the command is sent with its id and
            // no data.
            short[] commandData = new short[0];
            if (tsg_Enabled)
            {
                // Calibration offset in dB, ranging -160..0; it shifts the 0..100 level scale down
                // to the output scale.
                short noiseLevelOffset = (short)calibrations.ActiveSet["TinnitusSoundGenerator.NoiseLevelOffset"].Value;
                short inputAmplification = 0;

                // When offset plus maximum level is negative, the linear values are too small, so
                // they are shifted left later; each shift adds about 6 dB.
                if (noiseLevelOffset + tsg_MaximumOutputLevel < 0)
                {
                    // Example: offset -160 and maximum 100 give -60, floor(-60 / -6) = 10 shifts;
                    // with offset -90 and maximum 100 the sum is 10, so no shift.
                    inputAmplification = (short)Math.Floor((noiseLevelOffset + (double)tsg_MaximumOutputLevel) / -6);
                }

                // dB to linear Q15 amplitude: offset -90 and level 70 give -20 dB, 0.1 * 32767 =
                // 3276.
                int noiseLevelValue = (int)(Math.Pow(10, (noiseLevelOffset + (int) tsg_noiseLevel) / 20.0)  * 32767);

                noiseLevelValue <<= inputAmplification;
                // Clamped so the later cast to short stays in range; offset -90 and level 100 give
                // +10 dB, about 103618, clamped to 32767.
                if (noiseLevelValue > 32767)
                    noiseLevelValue = 32767;

                // Same conversion, shift and clamp as the noise level, applied to the configured
                // maximum output level.
                int maxPossibleOutputlevelValue = (int)(Math.Pow(10, (noiseLevelOffset + (int)tsg_MaximumOutputLevel) / 20.0) * 32767);
                maxPossibleOutputlevelValue <<= inputAmplification;
                if (maxPossibleOutputlevelValue > 32767)
                    maxPossibleOutputlevelValue = 32767;

                // dB scaled by 128/3 per dB: 6 gives 256 + 0.5 = 256.5, which Math.Round rounds to
                // the even value 256; the decoder maps 256 back to 6.
                short maxVolumeIncreaseValue = (short)Math.Round(tsg_MaximumVolumeIncrease * 128.0 / 3.0 + 0.5);
                // -12 gives exactly -512; floor keeps other values rounded toward more decrease.
                short maxVolumeDecreaseValue = (short)Math.Floor(tsg_MaximumVolumeDecrease * 128.0 / 3.0);
                // Span of the volume range divided by the rate and truncated: (256 - (-512)) / 13
                // = 59.
                short adaptationSpeedValue = (short)((maxVolumeIncreaseValue - maxVolumeDecreaseValue) / tsg_VolumeRate);
                // With the default rate of 13, floor(255 / 13) = 19.
                short trackingSpeedValue = (short)Math.Floor(255.0 / tsg_VolumeRate);

                // dB per step when the volume range is split into 255 steps: (6 - (-12)) / 255 ≈
                // 0.0706.
                double volumeAdaptationValue = (tsg_MaximumVolumeIncrease - tsg_MaximumVolumeDecrease) / 255.0;
                // The step where 0 dB lies within the range: 12 / 0.0706 = 170; when the decrease
                // is 0 the result is at least 1.
                short defaultSoundLevel = (short)Math.Max(1.0, -tsg_MaximumVolumeDecrease / volumeAdaptationValue);

                // Band gains of -30..0 dB become linear factors of about 0.0316..1 before the
                // fixed-point conversion.
                double dBLowGain = Math.Pow(10, tsg_NSLowGain / 20.0);
                double dBMidGain = Math.Pow(10, tsg_NSMiddleGain / 20.0);
                double dBHighGain = Math.Pow(10, tsg_NSHighGain / 20.0);

                short tsg_NSLowGainSFix16 = Conversions.Single2SFix16((float)dBLowGain);
                short tsg_NSMidGainSFix16 = Conversions.Single2SFix16((float)dBMidGain);
                short tsg_NSHighGainSFix16 = Conversions.Single2SFix16((float)dBHighGain);

                // Generator Setting
                commandData = new short[]
                {
                    VARIABLE_NUMBER_TO_CONFIGURE,
                    (short)noiseLevelValue,
                    (short)maxPossibleOutputlevelValue,
                    maxVolumeIncreaseValue,
                    maxVolumeDecreaseValue,
                    adaptationSpeedValue,
                    (short)trackingSpeedValue,
                    inputAmplification,
                    (short)noiseLevelValue,
                    0,
                    defaultSoundLevel,
                    tsg_NSLowGainSFix16,
                    tsg_NSMidGainSFix16,
                    tsg_NSHighGainSFix16,
                    tsg_noiseLevel
                };
            }

            // Data layout: [0] header 13, [1] noise level, [2] maximum output, [3] volume
            // increase, [4] volume decrease, [5] adaptation speed, [6] tracking speed, [7] shift
            // count, [8] noise level again, [9] zero, [10] default sound level, [11..13] low,
            // middle and high gains, [14] the raw 0..100 level.
            return new DspCommand(tsg_NoiseLevelCommandId, false, commandData);
        }

        [PropertyDecoder("Tsg.NoiseLevel")]
        [PropertyDecoderDependencies("Tsg.NoiseLevelCommandId", "Tsg.MaximumOutputLevel")]
        public static short? TsgNoiseLevelDecoder(ReadOnlyCollection<DspCommand> commands, short tsg_NoiseLevelCommandId, short tsg_MaximumOutputLevel)
        {
            // Only the first custom command with the matching id is read; a missing or too short
            // command yields null, as in the other decoders.
            DspCommand cmd = commands.FirstOrDefault(c => c.Id == tsg_NoiseLevelCommandId && c.IsCustom);
            if (cmd != null && cmd.CustomData.Length > VARIABLE_NUMBER_TO_CONFIGURE + 1)
            {
                // Index 14 holds the raw noise level, so it comes back without conversion.
                return cmd.CustomData[VARIABLE_NUMBER_TO_CONFIGURE + 1]; //  + 1 due to size command
            }
            return null;
        }

        [PropertyDecoder("Tsg.MaximumVolumeIncrease")]
        [PropertyDecoderDependencies("Tsg.NoiseLevelCommandId")]
        public static short? TSGMaximumVolumeIncreaseDecoder(ReadOnlyCollection<DspCommand> commands, short tsg_NoiseLevelCommandId)
        {
            DspCommand cmd = commands.FirstOrDefault(c => c.Id == tsg_NoiseLevelCommandId && c.IsCustom);
            if (cmd != null && cmd.CustomData.Length > 3)
            {
                // Reverses the 128/3 scaling and truncates toward zero: 43 gives 1.0078, returned
                // as 1.
                return (short)(cmd.CustomData[3] / 128.0 * 3.0);
            }
            return null;
        }

        [PropertyDecoder("Tsg.MaximumVolumeDecrease")]
        [PropertyDecoderDependencies("Tsg.NoiseLevelCommandId")]
        public static short? TSGMaximumVolumeDecreaseDecoder(ReadOnlyCollection<DspCommand> commands, short tsg_NoiseLevelCommandId)
        {
            DspCommand cmd = commands.FirstOrDefault(c => c.Id == tsg_NoiseLevelCommandId && c.IsCustom);
            if (cmd != null && cmd.CustomData.Length > 4)
            {
                // Slot 4 holds the decrease; -512 gives back -12.
                return (short)(cmd.CustomData[4] / 128.0 * 3.0);
            }
            return null;
        }

        [PropertyDecoder("Tsg.NSLowGain")]
        [PropertyDecoderDependencies("Tsg.NoiseLevelCommandId")]
        public static short? TSGNaturalSoundLowGainPerBandDecoder(ReadOnlyCollection<DspCommand> commands, short tsg_NoiseLevelCommandId)
        {
            DspCommand cmd = commands.FirstOrDefault(c => c.Id == tsg_NoiseLevelCommandId && c.IsCustom);
            if (cmd != null && cmd.CustomData.Length > 11)
            {
                // Slot 11 is converted back from fixed point to a linear factor, then to dB and
                // rounded to a whole dB.
                return (short)(Math.Round(20 * Math.Log10(Conversions.SFix162Single(cmd.CustomData[11]))));
            }
            return null;
        }

        [PropertyDecoder("Tsg.NSMiddleGain")]
        [PropertyDecoderDependencies("Tsg.NoiseLevelCommandId")]
        public static short? TSGNaturalSoundMidGainPerBandDecoder(ReadOnlyCollection<DspCommand> commands, short tsg_NoiseLevelCommandId)
        {
            DspCommand cmd = commands.FirstOrDefault(c => c.Id == tsg_NoiseLevelCommandId && c.IsCustom);
            if (cmd != null && cmd.CustomData.Length > 12)
            {
                // Same conversion as the low band, read from slot 12.
                return (short)(Math.Round(20 * Math.Log10(Conversions.SFix162Single(cmd.CustomData[12]))));
            }
            return null;
        }

        [PropertyDecoder("Tsg.NSHighGain")]
        [PropertyDecoderDependencies("Tsg.NoiseLevelCommandId")]
        public static short? TSGNaturalSoundHighGainPerBandDecoder(ReadOnlyCollection<DspCommand> commands, short tsg_NoiseLevelCommandId)
        {
            DspCommand cmd = commands.FirstOrDefault(c => c.Id == tsg_NoiseLevelCommandId && c.IsCustom);
            if (cmd != null && cmd.CustomData.Length > 13)
            {
                // Same conversion as the low band, read from slot 13.
                return (short)(Math.Round(20 * Math.Log10(Conversions.SFix162Single(cmd.CustomData[13]))));
            }
            return null;
        }


        // Builds the displayed output curve; the Curve keys are frequencies in Hz and each value
        // is the response in dB plus the noise level.
        public static void TsgOutputCurve(bool tsg_Enabled, string tsg_LowpassCutoffFrequency, string tsg_HighpassCutoffFrequency, short tsg_NoiseLevel, short tsg_LowestCurveMagnitude, int sampleRate, out Curve tsg_OutputCurve) 
        {
            // SortedList.Add throws on a repeated key, so every frequency added below must differ
            // from the others.
            SortedList<double, double> tempList = new SortedList<double, double>();

            double tsg_NoiseLevelDouble = Convert.ToDouble(tsg_NoiseLevel);
            
            // When disabled, 12 points spaced evenly from 0 Hz to Nyquist all sit at the lowest
            // magnitude; at 16000 Hz they are 0, 727, 1454, ... 8000.
            if (!tsg_Enabled)
            {
                for (int i = 0; i < 12; i++)
                {
                    tempList.Add(Math.Floor((i / 11.0) * (sampleRate / 2.0)), tsg_LowestCurveMagnitude);
                }

                tsg_OutputCurve = new Curve(tempList);
                return;
            }
                    
                    
            double[] coeffs = new double[3] {0, 0, 0};
            // At 16000 Hz this is 800 points, spaced 10 Hz apart up to one step below Nyquist.
            int numFreqResponseFreqs = (int)Math.Round(sampleRate / 20.0);
            double[] freqs = new double[numFreqResponseFreqs];
            for(int i=0;i<numFreqResponseFreqs;i++)
            {
	            // Radian frequencies from 0 up to π(1 - 1/N), which is the grid that freqz
	            // evaluates.
	            freqs[i] = i*(Math.PI/numFreqResponseFreqs);
            }
            
            double[] coeffsB4 = new double[4]{0, 0, 0, 0};
            double[] coeffsA4 = new double[4]{0, 0, 0, 0};
            
            double l, la, lb;
            
            // Any value starting with "off", in any case, turns off the user highpass; a null
            // string would throw here.
            if (!tsg_HighpassCutoffFrequency.ToLower().StartsWith("off"))
            {
                coeffs = BandSplitLambdaCoeffients(tsg_HighpassCutoffFrequency, sampleRate);

                l = coeffs[0];
                la = coeffs[1];
                lb = coeffs[2];
	            // Third-order highpass built from the lambda coefficients; its numerator
	            // coefficients sum to zero, so the gain at 0 Hz is zero.
	            coeffsB4[0] = 0.5*(l-lb);
	            coeffsB4[1] = 0.5*(1-la+la*l-l*lb);
	            coeffsB4[2] = 0.5*(-1 + l*lb + la - l*la);
	            coeffsB4[3] = 0.5*(-l+lb);
	            coeffsA4[0] = 1; 
	            coeffsA4[1] = l+la; 
	            coeffsA4[2] = lb+l*la; 
	            coeffsA4[3] = l*lb;
            }
            else
            {
                // include a 50 Hz highpass-filter
                coeffs = BandSplitLambdaCoeffients("50Hz", sampleRate);

                l = coeffs[0];
                la = coeffs[1];
                lb = coeffs[2];
	            coeffsB4[0] = 0.5*(l-lb);
	            coeffsB4[1] = 0.5*(1-la+la*l-l*lb);
	            coeffsB4[2] = 0.5*(-1 + l*lb + la - l*la);
	            coeffsB4[3] = 0.5*(-l+lb);
	            coeffsA4[0] = 1; 
	            coeffsA4[1] = l+la; 
	            coeffsA4[2] = lb+l*la; 
	            coeffsA4[3] = l*lb;
            }

            double[] coeffsbL4 = new double[4]{0, 0, 0, 0};
            double[] coeffsaL4 = new double[4]{0, 0, 0, 0};
            // The lowpass shares its denominator form with the highpass, but its numerator uses
            // plus signs.
            if (!tsg_LowpassCutoffFrequency.ToLower().StartsWith("off"))
            {
                coeffs = BandSplitLambdaCoeffients(tsg_LowpassCutoffFrequency, sampleRate);

                l = coeffs[0];
                la = coeffs[1];
                lb = coeffs[2];
	            coeffsbL4[0] = 0.5*(l+lb);
	            coeffsbL4[1] = 0.5*(1+la+la*l+l*lb);
	            coeffsbL4[2] = 0.5*(1 + l*lb + la + l*la);
	            coeffsbL4[3] = 0.5*(l+lb);
	            coeffsaL4[0] = 1; 
	            coeffsaL4[1] = l+la; 
	            coeffsaL4[2] = lb+l*la; 
	            coeffsaL4[3] = l*lb;
            }
            else
            {
                // include a lowpass-filter 50 Hz away from Nyquist
                coeffs = BandSplitLambdaCoeffients(Convert.ToString((int)Math.Round(sampleRate / 2.0 - 50.0)), sampleRate);

	            l = coeffs[0];
	            la = coeffs[1];
	            lb = coeffs[2];
	            coeffsbL4[0] = 0.5*(l+lb);
	            coeffsbL4[1] = 0.5*(1+la+la*l+l*lb);
	            coeffsbL4[2] = 0.5*(1 + l*lb + la + l*la);
	            coeffsbL4[3] = 0.5*(l+lb);
	            coeffsaL4[0] = 1; 
	            coeffsaL4[1] = l+la; 
	            coeffsaL4[2] = lb+l*la; 
	            coeffsaL4[3] = l*lb;
            }

            // Convolving numerators and denominators cascades the two filters into one sixth-order
            // response, evaluated at every grid frequency.
            ComplexVector H_c = new ComplexVector(Matlab.freqz(Matlab.conv(coeffsbL4,coeffsB4),Matlab.conv(coeffsaL4,coeffsA4),freqs));
            double[] H_dB = new double[numFreqResponseFreqs];
	
            for(int i=0;i<numFreqResponseFreqs;i++)
            {
	            // At 0 Hz the highpass gives a magnitude of zero or close to it, so this dB value
	            // is very low; the Max at the first curve point raises it to the lowest magnitude.
	            H_dB[i] = 20*Math.Log10(cabs(H_c[i]))+tsg_NoiseLevelDouble;
            }
            
            // Hz per grid step, used to turn bin indices into curve keys: 16000 / 1600 = 10.
            double freqResp = sampleRate / (2.0 * numFreqResponseFreqs);

            // One element shorter than H_dB; element i is the change from bin i to bin i+1.
            Vector Hdiff = Matlab.diff(H_dB);

            const double maxChangeRatioFall = 1.02020202020202;
            const double maxChangeRatioRise = 0.9801980198019802;
            // max_chageRatio-1 for linear input
            int[] increases = Matlab.find(Hdiff>Math.Log(maxChangeRatioFall));
            int numInCrease = increases.Length;

            int[] decreases = Matlab.find(Hdiff<Math.Log(maxChangeRatioRise));
            int numDeCrease = decreases.Length;

            double percentile = 0.1;

            // Both edge lists must be non-empty, or the indexing below throws
            // IndexOutOfRangeException.
            tempList.Add(0.0, Math.Max(H_dB[0], tsg_LowestCurveMagnitude));

            int xLeftMaxHF   = 0;
            int xRightMaxHF  = 0;
            
            // Samples each edge at the 10%, 35%, 60% and 85% positions: with 40 rising bins the
            // indices used are 4, 14, 24 and 34.
            for (int m = 0; m < 4; m++)
            {
                    xLeftMaxHF = increases[(int)(Math.Floor((double)(numInCrease) * percentile))];
                    tempList.Add((int)(xLeftMaxHF * freqResp), Math.Max(H_dB[xLeftMaxHF], tsg_LowestCurveMagnitude));
                    xRightMaxHF = decreases[(int)(Math.Floor((double)(numDeCrease) * percentile))];
                    tempList.Add((int)(xRightMaxHF * freqResp), Math.Max(H_dB[xRightMaxHF], tsg_LowestCurveMagnitude));
                    percentile += 0.25;
            }

            // One bin past the last rising bin and one before the first falling bin bound the flat
            // passband.
            int xLeftMaxHFARTTHFA  = increases[numInCrease - 1] + 1;
            int xRightMaxHFARTTHFA = decreases[0] - 1;
            int xLeftRightDiff     = xRightMaxHFARTTHFA - xLeftMaxHFARTTHFA;
            // A passband wider than 5 bins is narrowed by a sixth on each side: 40 and 100 become
            // 50 and 90.
            if (xLeftRightDiff > 5)
            {
                xLeftMaxHFARTTHFA += (int)Math.Floor((double)(xLeftRightDiff) / 6.0);
                xRightMaxHFARTTHFA -= (int)Math.Floor((double)(xLeftRightDiff) / 6.0);
            }
            tempList.Add((int)(xLeftMaxHFARTTHFA * freqResp), Math.Max(H_dB[xLeftMaxHFARTTHFA], tsg_LowestCurveMagnitude));
            tempList.Add((int)(xRightMaxHFARTTHFA * freqResp), Math.Max(H_dB[xRightMaxHFARTTHFA], tsg_LowestCurveMagnitude));
            int sampleRateMid = (int)Math.Floor(sampleRate / 2.0);
            // The Nyquist point takes the last computed bin, which lies one grid step below
            // Nyquist.
            tempList.Add(sampleRateMid, Math.Max(H_dB[H_dB.Length - 1], tsg_LowestCurveMagnitude));
             tsg_OutputCurve = new Curve(tempList);
      }

        // Returns [l, la, lb] for the cutoff; the highpass and lowpass formulas above both build
        // their third-order coefficients from these.
        private static double[] BandSplitLambdaCoeffients(string CutoffFrequency, int sampleRate)
        {
            double[] coeffs = new double[3];
            string ind = "Hz";
            // Trim removes any 'H' or 'z' characters from both ends; text that is not a number, or
            // one above 32767, makes Convert.ToInt16 throw. At 16000 Hz, 50 Hz gives wc ≈ 0.0098.
            double wc = Math.Tan(Convert.ToInt16(CutoffFrequency.Trim(ind.ToCharArray())) * Math.PI / sampleRate);
            
            // be aware that this system of equations will only yield a result as long as wc<=3 or a little less than pi/2.
            // when wc gets exceedingly close to pi/2, the calculation begins to loose its precision and possibly ends up with a negative (unstable) value of l, lb, or la.
            double l = (wc-1) / (wc+1);
            double la = (2*Math.Pow(wc,2) - 2) / (Math.Pow(wc,2)+wc+1);
            double lb = (Math.Pow(wc,2)-wc+1) / (Math.Pow(wc,2)+wc+1);
            coeffs[0] = l;
            coeffs[1] = la;
            coeffs[2] = lb;
            
            return(coeffs);
        }

        // Magnitude of a complex value, used to turn the frequency response into dB.
        private static double cabs (MathNet.Numerics.Complex cdouble)
        {
            return (Math.Sqrt(cdouble.Real * cdouble.Real + cdouble.Imag * cdouble.Imag));
        }
        

    }
}
