/*
 * Builds the firmware variables that describe the fixed loop gain for AFGC at a set of frequency
 * bands, plus the direction gains, scales and beta minimums taken from the DFS calibration. Each
 * filter stage's magnitude response is computed in dB on a 256-point grid from 0 to π, or at the
 * band frequencies directly, and then read at the band frequencies. The per-stage dB values are
 * then summed. One encoder covers the calibrated BTE and MIE paths, and the other covers the
 * init-free path, which uses a fixed bulk filter and a front scaling term.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

using CyveZo.Algorithm.Core;
using CyveZo.Algorithm.Core.Filter;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// This value matches the literal name used in AfgcFixedDfsInitfreeParamEncoder.
    /// </summary>
    public static class AfgcFixedFeedbackGainSymbols
    {
        public const string LoopGainInitFree = "afgc_fixed_loop_gain_dfs_initfree";
    }

    /// <summary>
    /// The default band list has 22 entries, and every loop-gain vector takes its length from this
    /// list.
    /// </summary>
    [ModelDataProperties("AudioBandwidth", "AfxdfsCoefficientsRecipe")]
    [Property("EmptyModelData.AfgcFixedFeedbackGainRecipe", typeof(int), DefaultValue = 0)]
    [Property("AfgcFrequencyBands", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), FromConfiguration = true,
        DefaultValue = "{326,488,732,895,1139,1383,1709,2034,2441,3011,3337,3662,4150,4639,5127,5615,6266,6836,7405,7975,8789,9603}",
        Description = "Modulo indexes in cos- sin table, used to choose the AFGC frequency bins")]
    public class AfgcFixedFeedbackGainRecipe : BlackboardComponent
    {
        [PropertyEncoder("AfxdfsCoefficientsRecipe", "SampleRate", "AfgcFrequencyBands", "ShapingFilterCoefficients", "DfsInitData")]
        [NotForPreset]
        public static IEnumerable<FirmwareVariable> AfgcFixedDfsParamEncoder(
            string afxdfsCoefficientsRecipe,
            int sampleRate,
            Vector afgcFrequencyBands,
            ShapingCoefficients[] shapingFilterCoefficients,
            DfsCalibration dfsInitData)
        {
            // A "Disable" recipe returns null, so no variables are produced at all, not even
            // zeros.
            if (afxdfsCoefficientsRecipe == "Disable")
                return null;

            List<FirmwareVariable> titaniumProperties = new List<FirmwareVariable>();

            Vector dbAaFilterAfgcBands = null;
            Vector dbDcFilterAfgcBands = null;
            Vector dbFixedFeedbackCorrectionFilterBte = null;
            // Until overwritten, the loop gains are zero vectors sized to the band count and the
            // direction gains are 102 zeros, so a TypeEmpty calibration encodes all zeros here.
            Vector afgcFixedLoopGainBte = new Vector(afgcFrequencyBands.Length);
            Vector afgcFixedLoopGainMie = new Vector(afgcFrequencyBands.Length);
            Vector dirGainBte = new Vector(102);
            Vector dirGainMie = new Vector(102);
            double dirGainScaleBte = 0;
            double dirGainScaleMie = 0;
            // Beta minimums are read before the mode check, so they come from the calibration even
            // when the mode is TypeEmpty.
            double betaMinBte = dfsInitData.BetaMinBte;
            double betaMinMie = dfsInitData.BetaMinMie;

            if (dfsInitData.Mode != DfsInitProp.DfsType.TypeEmpty)
            {
                // 256 evenly spaced points from 0 to π form the grid used for interpolation.
                var f = Matlab.linspace(0, Math.PI, (int)Math.Pow(2, 8));
                // This converts the bands to radians per sample; for example, a band of 326 at a
                // sample rate of 20000 gives about 0.1024.
                var w = afgcFrequencyBands * 2 * Math.PI / sampleRate;

                // The three responses are independent, and each lambda writes its own local
                // variable; Parallel.Invoke returns only after all three finish, so the sum below
                // sees complete vectors.
                Parallel.Invoke(
                    () => dbAaFilterAfgcBands = AaFilterResponse(shapingFilterCoefficients, BandwidthConvert.CalculateAudioBandwidth(dfsInitData.Bandwidth), f, w),
                    () => dbDcFilterAfgcBands = DcFilterResponse(sampleRate, f, w),
                    () => dbFixedFeedbackCorrectionFilterBte = StaticFilterResponse(dfsInitData, w)
                );

                // Adding the dB values is the same as multiplying the stage magnitudes.
                afgcFixedLoopGainBte = dbAaFilterAfgcBands + dbDcFilterAfgcBands + dbFixedFeedbackCorrectionFilterBte;
                // The MIE loop gain stays all zeros unless the calibration is Hybrid.
                if (dfsInitData.Mode == DfsInitProp.DfsType.Hybrid)
                {
                    var dbFixedFeedbackCorrectionFilterMie = StaticFilterResponseMie(dfsInitData, w);
                    afgcFixedLoopGainMie = dbAaFilterAfgcBands + dbDcFilterAfgcBands + dbFixedFeedbackCorrectionFilterMie;
                }

                dirGainBte = dfsInitData.DirGainBte;
                dirGainMie = dfsInitData.DirGainMie;
                dirGainScaleBte = dfsInitData.DirGainScaleBte;
                dirGainScaleMie = dfsInitData.DirGainScaleMie;
            }

            // All eight variables are always emitted in this fixed order, each with the encoding
            // that suits its kind.
            titaniumProperties.Add(new FirmwareVariable(AfgcFbRefGainStaticSymbol.AfgcFixedLoopGainDfsBte, afgcFixedLoopGainBte.ToDSPdB24()));
            titaniumProperties.Add(new FirmwareVariable(AfgcFbRefGainStaticSymbol.AfgcFixedLoopGainDfsMie, afgcFixedLoopGainMie.ToDSPdB24()));
            titaniumProperties.Add(new FirmwareVariable(AfgcFbRefGainStaticSymbol.AfgcDirGainBte, dirGainBte.ToFix24()));
            titaniumProperties.Add(new FirmwareVariable(AfgcFbRefGainStaticSymbol.AfgcDirGainMie, dirGainMie.ToFix24()));
            titaniumProperties.Add(new FirmwareVariable(AfgcFbRefGainStaticSymbol.AfgcSteeringScaleBte, dirGainScaleBte.ToInt24()));
            titaniumProperties.Add(new FirmwareVariable(AfgcFbRefGainStaticSymbol.AfgcSteeringScaleMie, dirGainScaleMie.ToInt24()));
            titaniumProperties.Add(new FirmwareVariable(AfgcFbRefGainStaticSymbol.AfgcBetaFreMinBte, betaMinBte.ToDSPdB()));
            titaniumProperties.Add(new FirmwareVariable(AfgcFbRefGainStaticSymbol.AfgcBetaFreMinMie, betaMinMie.ToDSPdB()));

            return titaniumProperties;
        }

        [PropertyEncoder("AudioBandwidth", "ShapingFilterCoefficients", "SampleRate", "AfgcFrequencyBands", "AfxdfsInitFreeFrontScale")]
        [NotForPreset]
        public static FirmwareVariable AfgcFixedDfsInitfreeParamEncoder(
            string audioBandwidth,
            ShapingCoefficients[] shapingFilterCoefficients,
            int sampleRate,
            Vector afgcFrequencyBands,
            int afxdfsInitFreeFrontScale)
        {
            // Math.Log(x, 10) is log base 10, so this is about 3.01 dB per scale step; for
            // example, a scale of 2 gives 6.02 dB.
            double firstStageScaling = 10 * Math.Log(Math.Pow(2, afxdfsInitFreeFrontScale), 10);

            var f = Matlab.linspace(0, Math.PI, (int)Math.Pow(2, 8));
            var w = afgcFrequencyBands * 2 * Math.PI / sampleRate;

            Vector dbAaFilterAfgcBands = null;
            Vector dbDcFilterAfgcBands = null;
            Vector dbBulkFilterAfgcBands = null;

            Parallel.Invoke(
                () => dbAaFilterAfgcBands = AaFilterResponse(shapingFilterCoefficients, audioBandwidth, f, w),
                () => dbDcFilterAfgcBands = DcFilterResponse(sampleRate, f, w),
                () => dbBulkFilterAfgcBands = BulkFilterResponse(f, w)
            );

            // The front scaling is a scalar, so it raises every band by the same number of dB.
            var afgcFixedLoopGainBte = (dbAaFilterAfgcBands + dbDcFilterAfgcBands + dbBulkFilterAfgcBands + firstStageScaling).ToDSPdB24();
            return new FirmwareVariable("afgc_fixed_loop_gain_dfs_initfree", afgcFixedLoopGainBte);
        }

        private static Vector AaFilterResponse(IEnumerable<ShapingCoefficients> antiAliasingCoefficients, string audioBandwidth, Vector f, Vector w)
        {
            // Single throws unless exactly one shaper matches the bandwidth string.
            var shaper = antiAliasingCoefficients.Single(s => s.Bandwidth == audioBandwidth);

            var a = shaper.A.Coefficients;
            var b = shaper.B.Coefficients;
            var scalingOut = shaper.ScalingOut;
            // The 2^scalingOut factor shifts the response by about 6.02 dB per step of scalingOut.
            var aaFilter = Matlab.abs(Math.Pow(2, scalingOut) * Matlab.freqz(b, a, f));
            var dbAaFilter = 20 * Matlab.log10(aaFilter);

            // Linear interpolation from the grid gives the values at the band frequencies.
            return Matlab.interp1(f, dbAaFilter, w);
        }

        private static Vector DcFilterResponse(int sampleRate, Vector f, Vector w)
        {
            // A higher sample rate gives a smaller lambdaBulk.
            var lambdaBulk = 157.07963267948966 / sampleRate;

            // sqrt(1 - cos²x) equals |sin x|, so this is 1 - (1 - |sin x|)/cos x; for x = 0.01 the
            // result is about 0.00995.
            var lambdaDcr = 1 - ((1 - Math.Pow((1 - Math.Pow(Math.Cos(lambdaBulk), 2)), 0.5)) / Math.Cos(lambdaBulk));

            // Only the 256-sample impulse response is kept, so the response at DC is small but not
            // exactly zero.
            var impulse = Vector.Zeros((int)Math.Pow(2, 8));
            impulse[0] = 1;

            var dcrResponse = Matlab.freqz(RunDcr(impulse, lambdaDcr), 1, f);

            var dcrFilter = Matlab.abs(dcrResponse);

            var dbDcrFilter = 20 * Matlab.log10(dcrFilter);
            return Matlab.interp1(f, dbDcrFilter, w);
        }

        private static Vector BulkFilterResponse(Vector f, Vector w)
        {
            // The magnitude of this difference filter is |sin(ω/2)|, which is 0 at DC and 1 (0 dB)
            // at π.
            var b = (Vector)new double[] { 0.5, -0.5 };
            var a = (Vector)new double[] { 1 };

            var bulk = Matlab.abs(Matlab.freqz(b, a, f));
            var dbBulk = 20 * Matlab.log10(bulk);

            return Matlab.interp1(f, dbBulk, w);
        }

        private static Vector StaticFilterResponse(DfsCalibration dfsInitData, Vector w)
        {
            // A leading 1 is prepended to the scaled denominator coefficients.
            var a = Matlab.valcat(1, dfsInitData.CoefficientsA * dfsInitData.ScaleA);
            var b = dfsInitData.ScaleOut * dfsInitData.ScaleB * dfsInitData.CoefficientsB;

            // This response is evaluated directly at the band frequencies, with no grid
            // interpolation.
            return 20 * Matlab.log10(Matlab.abs(Matlab.freqz(b, a, w)));
        }

        /// <summary>
        /// Mirrors StaticFilterResponse, but uses the MIE coefficients and scales with the shared
        /// ScaleOut.
        /// </summary>
        private static Vector StaticFilterResponseMie(DfsCalibration dfsInitData, Vector w)
        {
            var a = Matlab.valcat(1, dfsInitData.CoefficientsAMie * dfsInitData.ScaleAMie);
            var b = dfsInitData.ScaleOut * dfsInitData.ScaleBMie * dfsInitData.CoefficientsBMie;

            return 20 * Matlab.log10(Matlab.abs(Matlab.freqz(b, a, w)));
        }

        /// <summary>
        /// Each output is the input minus a running estimate u, which then moves λ toward the
        /// output. For an impulse the outputs are 1, -λ, -λ(1-λ) and so on, and their sum tends to
        /// zero.
        /// </summary>
        private static Vector RunDcr(IVector<double> inputSignal, double lambda)
        {
            double u = 0.0;
            Vector y = Vector.Zeros(inputSignal.Length);

            for (int i = 0; i < inputSignal.Length; i++)
            {
                y[i] = inputSignal[i] - u;
                u += lambda * y[i];
            }
            return y;
        }
    }
}
