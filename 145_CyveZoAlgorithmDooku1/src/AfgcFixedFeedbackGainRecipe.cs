/*
 * Encodes per-band fixed loop gains, in dB, into firmware variables for the feedback canceler.
 * Each encoder converts the configured band values to radians per sample and computes three filter
 * magnitude responses in parallel: the shaping filter, the DC blocker, and either the calibrated
 * static filter or a fixed bulk filter. The responses are added in dB and converted with
 * ToDSPdB24. The calibrated encoder depends on the loop-gain recipe and the calibration data. The
 * init-free encoder uses the configured audio bandwidth and adds a front-scale shift instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;
using static System.Math;

namespace CyveZo.Algorithm.Dooku1
{
    [Property("AfgcFrequencyBands", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), FromConfiguration = true, DefaultValue = "{326,488,732,895,1139,1383,1709,2034,2441,3011,3337,3662,4150,4639,5127,5615,6266,6836,7405,7975,8789,9603}", Description = "Modulo indexes in cos- sin table, used to choose the AFGC frequency bins")]
    [Property("EmptyModelData.AfgcFixedFeedbackGainRecipe", typeof(int), DefaultValue = 0)]

    [ModelDataProperties(
        "AfgcLoopGainRecipe",
        "AudioBandwidth"
        )]
    public class AfgcFixedFeedbackGainRecipe : BlackboardComponent
    {           
        [PropertyEncoder("AfgcLoopGainRecipe", "SampleRate", "AfgcFrequencyBands", "ShapingFilterCoefficients", "DfsInitData")]
        [NotForPreset]
        public static FirmwareVariable AfgcFixedDfsParamEncoder(string afgcLoopGainRecipe, int sampleRate, Vector afgcFrequencyBands, ShapingCoefficients[] shapingFilterCoefficients, DfsCalibration dfsInitData)
        {
            // The "Disable" recipe, set in Afgc when the shadow mode's AfgcEnable is false, yields
            // no firmware variable at all.
            if (afgcLoopGainRecipe == "Disable")
            {
                return null;
            }

            var fixedLoopGains = new Vector(afgcFrequencyBands.Length);

            // With empty calibration data the gains are left as allocated, with one entry per
            // band, and the variable is still emitted.
            if (dfsInitData.Mode != DfsInitProp.DfsType.TypeEmpty)
            {
                // A grid of 256 evenly spaced points from 0 to π (DC to Nyquist) in radians per
                // sample; the shaping and DC responses are evaluated on it and then interpolated
                // onto the bands.
                var frequencyBins = MathNet.Numerics.LinearAlgebra.Matlab.linspace(0, PI, (int)Math.Pow(2, 8));
                // Band value to radians per sample; for example, 326 at a sample rate of 20000
                // gives 326·2π/20000 ≈ 0.102.
                var frequencies = afgcFrequencyBands*2*PI/sampleRate;

                Vector aaFilterAfgcBands = null;
                Vector dcFilterAfgcBands = null;
                Vector bulkFilterAfgcBands = null;

                // Each lambda writes only its own local, and Parallel.Invoke returns after all
                // three finish, so the sum below sees every response.
                Parallel.Invoke(
                    () => { aaFilterAfgcBands = AaFilterResponse(shapingFilterCoefficients, BandwidthConvert.CalculateAudioBandwidth(dfsInitData.Bandwidth), frequencyBins, frequencies); },
                    () => { dcFilterAfgcBands = DcFilterResponse(sampleRate, frequencyBins, frequencies); },
                    () => { bulkFilterAfgcBands = StaticFilterResponse(dfsInitData, frequencies); });

                // Adding dB values multiplies the magnitudes, giving the gain of the three filters
                // in cascade.
                fixedLoopGains = aaFilterAfgcBands + dcFilterAfgcBands + bulkFilterAfgcBands;
            }

            return new FirmwareVariable("afgc_fixed_loop_gain_dfs", fixedLoopGains.ToDSPdB24());
        }
        [PropertyEncoder("AudioBandwidth", "ShapingFilterCoefficients", "SampleRate", "AfgcFrequencyBands", "AfxdfsInitFreeFrontScale")]
        [NotForPreset]
        public static FirmwareVariable AfgcFixedDfsInitfreeParamEncoder(string audioBandwidth, ShapingCoefficients[] shapingFilterCoefficients, int sampleRate, Vector afgcFrequencyBands, int afxdfsInitFreeFrontScale)
        {
            // 10·log10(2^s) is about 3.01·s dB; for example, s = 2 gives about 6.02 dB, which is
            // added to every band below.
            var frontScaleShift = 10 * Math.Log(Math.Pow(2, afxdfsInitFreeFrontScale), 10);

            var frequencyBins = MathNet.Numerics.LinearAlgebra.Matlab.linspace(0, PI, (int)Math.Pow(2, 8));
            var frequencies = afgcFrequencyBands * 2 * PI / sampleRate;

            Vector aaFilterAfgcBands = null;
            Vector dcFilterAfgcBands = null;
            Vector bulkFilterAfgcBands = null;

            Parallel.Invoke(
                () => { aaFilterAfgcBands = AaFilterResponse(shapingFilterCoefficients, audioBandwidth, frequencyBins, frequencies); },    //Has shaping filter here
                () => { dcFilterAfgcBands = DcFilterResponse(sampleRate, frequencyBins, frequencies); },                                    //Has DC filter here
                () => { bulkFilterAfgcBands = BulkFilterResponse(frequencyBins, frequencies); });

            var fixedLoopGains = aaFilterAfgcBands + dcFilterAfgcBands + bulkFilterAfgcBands + frontScaleShift;
            var fixedLoopGainsConvert = fixedLoopGains.ToDSPdB24();

            return new FirmwareVariable("afgc_fixed_loop_gain_dfs_initfree", fixedLoopGainsConvert);
        }
        private static Vector AaFilterResponse(IEnumerable<ShapingCoefficients> antiAliasingCoefficients, string audioBandwidth, Vector f, Vector w)
        {
            // Single throws unless exactly one coefficient set matches the bandwidth string.
            var coefficients = antiAliasingCoefficients.Single(s => s.Bandwidth == audioBandwidth);
            
            var filterA = coefficients.A.Coefficients;
            var filterB = coefficients.B.Coefficients;
            var scalingOut = coefficients.ScalingOut;

            // freqz evaluates B/A at each grid point; the response is scaled by 2^ScalingOut
            // before taking the magnitude.
            var freqFilter = MathNet.Numerics.LinearAlgebra.Matlab.abs(
                Math.Pow(2, scalingOut) *
                MathNet.Numerics.LinearAlgebra.Matlab.freqz(filterB, filterA, f));

            var decibelRsp = 20 * MathNet.Numerics.LinearAlgebra.Matlab.log10(freqFilter);

            // Maps the grid response onto the band frequencies, which generally fall between grid
            // points.
            return MathNet.Numerics.LinearAlgebra.Matlab.interp1(f, decibelRsp, w);

        }

        private static Vector DcFilterResponse(int sampleRate, Vector f, Vector w)
        {
            // The blocker corner is 25 Hz expressed in radians per sample: 2π·25/sampleRate.
            var dcBlockingAngle = (2 * 25 * PI)/sampleRate;
            // Since sqrt(1 − cos²θ) = sin θ here, λ = 1 − (1 − sin θ)/cos θ, which is close to θ
            // for small angles; at 20000 Hz, θ ≈ 0.00785 and λ ≈ 0.0078.
            var lambda = 1 - (1 - Math.Pow(1 - Math.Pow(Math.Cos(dcBlockingAngle), 2), 0.5)) / Math.Cos(dcBlockingAngle);

            // A 256-sample unit impulse; RunDcr turns it into the blocker's truncated impulse
            // response, which freqz then treats as an FIR filter with denominator 1.
            var signal = Vector.Zeros((int)Math.Pow(2, 8));
            signal[0] = 1;

            var freqFilter = MathNet.Numerics.LinearAlgebra.Matlab.abs(MathNet.Numerics.LinearAlgebra.Matlab.freqz(RunDcr(signal, lambda), 1, f));
            var decibelRsp = 20 * MathNet.Numerics.LinearAlgebra.Matlab.log10(freqFilter);

            return MathNet.Numerics.LinearAlgebra.Matlab.interp1(f, decibelRsp, w);
        }

        private static Vector BulkFilterResponse(Vector f, Vector w)
        {
            // The two-tap FIR 0.5(1 − z⁻¹) has magnitude sin(ω/2); for example, ω = π/2 gives
            // about 0.707, or −3 dB.
            var bulkFilter = (Vector)new[] { 0.5, -0.5 };
            var filter = (Vector)new[] { 1.0 };

            var freqFilter = MathNet.Numerics.LinearAlgebra.Matlab.abs(MathNet.Numerics.LinearAlgebra.Matlab.freqz(bulkFilter, filter, f));
            var decibelRsp = 20 * MathNet.Numerics.LinearAlgebra.Matlab.log10(freqFilter);

            return MathNet.Numerics.LinearAlgebra.Matlab.interp1(f, decibelRsp, w);
        }
        
        private static Vector StaticFilterResponse(DfsCalibration dfsInitData, Vector w)
        {
            // The denominator is a leading 1 followed by the calibration A coefficients scaled by
            // ScaleA; the numerator is B scaled by both ScaleB and ScaleOut.
            var aExpanded = MathNet.Numerics.LinearAlgebra.Matlab.valcat(1, dfsInitData.CoefficientsA * dfsInitData.ScaleA);
            var bExpanded = dfsInitData.ScaleOut * dfsInitData.ScaleB * dfsInitData.CoefficientsB;

            // This response is evaluated directly at the band frequencies, so unlike the other two
            // it needs no grid or interpolation.
            return 20 * MathNet.Numerics.LinearAlgebra.Matlab.log10(MathNet.Numerics.LinearAlgebra.Matlab.abs(MathNet.Numerics.LinearAlgebra.Matlab.freqz(bExpanded, aExpanded, w)));
        }
        private static Vector RunDcr(IVector<double> inputSignal, double lambda)
        {
            var filterState = 0.0;
            var outputSignal = Vector.Zeros(inputSignal.Length);
            for (var ind = 0; ind < inputSignal.Length; ind++)
            {
                // A first-order DC remover, y[n] = x[n] − s with s += λ·y[n]; for a unit impulse,
                // y[0] = 1 and then y[n] = −λ(1−λ)^(n−1).
                outputSignal[ind] = inputSignal[ind] - filterState;
                filterState = filterState + (lambda * outputSignal[ind]);
            }
            return outputSignal;
        }
    }
}
