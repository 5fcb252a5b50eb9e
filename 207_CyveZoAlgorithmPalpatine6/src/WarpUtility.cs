using System;
using System.Linq;
using MathNet.Numerics.Interpolation;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Gain limits of the warped filter bank, from the gain handles to the bands.
    /// </summary>
    public static class WarpUtility
    {
        /// <summary>
        /// Fills, per band, the maximum soft gain in DSP dB (gChMMaxSoft) and the 32-bit
        /// fixed-point slope of the maximum gain over the input level, from the soft to the loud
        /// power-band level (gChLinFactor). gChLinFactorCorrection is that slope with the loud gain
        /// cut so that the output at the loud level stays at the AGCO knee point. With one power
        /// band there is no level span and both slopes are zero.
        /// </summary>
        public static void CalculateMaximumGainLimitationData(string gainCurveConfiguration, int[] gainHandleFrequencies, int[] bandCenterFrequencies, double[] maximumSoftGain, double[] maximumLoudGain, double[] maximumAGCOKneePoints, short[] gChMMaxSoft, int[] gChLinFactorCorrection, int[] gChLinFactor)
        {
            var powerBandLevels = GainCurveConfigurationConvert.ToArray(gainCurveConfiguration);
            double levelSpan = powerBandLevels.Last() - powerBandLevels.First();

            var soft = LinearSpline.Interpolate(gainHandleFrequencies.Select(f => (double)f), maximumSoftGain);
            var loud = LinearSpline.Interpolate(gainHandleFrequencies.Select(f => (double)f), maximumLoudGain);
            var kneePoint = LinearSpline.Interpolate(gainHandleFrequencies.Select(f => (double)f), maximumAGCOKneePoints);

            for (int band = 0; band < bandCenterFrequencies.Length; band++)
            {
                double softGain = soft.Interpolate(bandCenterFrequencies[band]);
                gChMMaxSoft[band] = softGain.ToDSPdB();
                if (levelSpan == 0)
                {
                    gChLinFactor[band] = 0;
                    gChLinFactorCorrection[band] = 0;
                    continue;
                }

                double loudGain = loud.Interpolate(bandCenterFrequencies[band]);
                double limitedLoudGain = Math.Min(loudGain, kneePoint.Interpolate(bandCenterFrequencies[band]) - powerBandLevels.Last());
                gChLinFactor[band] = ((loudGain - softGain) / levelSpan).ToLFix();
                gChLinFactorCorrection[band] = ((limitedLoudGain - softGain) / levelSpan).ToLFix();
            }
        }
    }
}
