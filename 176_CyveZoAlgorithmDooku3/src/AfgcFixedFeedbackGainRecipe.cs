using System.Collections.Generic;
using CyveZo.Algorithm.Core.Filter;
using CyveZo.Ratatosk.Product;
using MathNet.Numerics.LinearAlgebra;
using System.Linq;
using System;
using System.Threading.Tasks;
using MathNet.Numerics;

using VectorSerializer = CyveZo.Algorithm.Dooku2.VectorSerializer;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    ///     The fields of the AFGC module
    /// </summary>
    [Property("AfgcFrequencyBands", typeof(Vector),
         CustomSerializerType = typeof(VectorSerializer),
         FromConfiguration = true,
         DefaultValue = "{326,488,732,895,1139,1383,1709,2034,2441,3011,3337,3662,4150,4639,5127,5615,6266,6836,7405,7975,8789,9603}",
         Description = "Modulo indexes in cos- sin table, used to choose the AFGC frequency bins")]
    [Property("EmptyModelData.AfgcFixedFeedbackGainRecipe", typeof(int), DefaultValue = 0)]
    public class AfgcFixedFeedbackGainRecipe : BlackboardComponent
    {
        #region Methods

        /// <summary>
        /// Output returned to FW/Mips
        /// </summary>
        /// <param name="afxdfsCoefficientsRecipe">Afxdfs shaping filter selector</param>
        /// <param name="afgcFrequencyBands">Vector containing the frequencies for analysis of the adjusted loop gain (Hz)</param>
        /// <param name="shapingFilterCoefficients">Shaping filter coefficients per bandwidth</param>
        /// <param name="dfsInitData">Configuration data for the adaptive filters</param>
        /// <returns>all dsp maps etc.</returns>
        [PropertyEncoder("AfxdfsCoefficientsRecipe", "AfgcFrequencyBands", "ShapingFilterCoefficients", "DfsInitData")]
        [NotForPreset]
        public static IEnumerable<FirmwareVariable> AfgcFixedDfsParamEncoder(string afxdfsCoefficientsRecipe, Vector afgcFrequencyBands, ShapingCoefficients[] shapingFilterCoefficients, DfsCalibration dfsInitData)
        {
            // A disabled setup returns null rather than an empty list, so no AFGC variables are
            // written.
            if (afxdfsCoefficientsRecipe == DfsSetupType.Disable.ToString())
            {
                return null;
            }

            var dfsFixedLoopGainBte = new Vector(afgcFrequencyBands.Length);
            var dfsFixedLoopGainMie = new Vector(afgcFrequencyBands.Length);
            // 136 words is the fixed firmware length of the BTE direction gain table; without DFS
            // it stays all zeros.
            var fwDirGainBte = new int[136];
            var dfsBetaMinBte = dfsInitData.BetaMinBte;
            var dfsBetaMinMie = dfsInitData.BetaMinMie;
            var dfsDirGainScaleBte = 0.0;
            var dfsDirGainScaleMie = 0.0;

            // With DFS off, loop gains, direction gain scales and the BTE table keep their zero
            // defaults, but beta minimums and the MIE table still come from the calibration.
            if (dfsInitData.Mode != DfsType.TypeEmpty)
            {
                // vectors for active dfs static filter response
                var fvec = Matlab.linspace(0, Math.PI, (int)Math.Pow(2, 8));
                // Turns Hz into rad/sample at 20833 Hz; for example, 326 Hz becomes about 0.0983
                // rad.
                var calcAfgcFrequencyBandsVect = afgcFrequencyBands * 2 * Math.PI / 20833;

                Vector dbAaFilterAfgcBands = null;
                Vector dbDcFilterAfgcBands = null;
                var dbFixedFeedbackCorrectionFilterBte = Vector.Zeros(afgcFrequencyBands.Length);

                // The three responses are independent, so they run in parallel; each branch writes
                // only its own variable.
                Parallel.Invoke(
                    () =>
                    {
                        dbAaFilterAfgcBands = AaFilterResponse(shapingFilterCoefficients,
                            BandwidthConvert.CalculateAudioBandwidth(dfsInitData.Bandwidth), fvec, calcAfgcFrequencyBandsVect);
                    },
                    () => { dbDcFilterAfgcBands = DcFilterResponse(20833, fvec, calcAfgcFrequencyBandsVect); },
                    () =>
                    {
                        dbFixedFeedbackCorrectionFilterBte = StaticFilterResponse(dfsInitData, calcAfgcFrequencyBandsVect);
                    });

                // Loop gain in dB is the sum of the anti-aliasing, DC and static filter responses
                // per band.
                dfsFixedLoopGainBte = dbAaFilterAfgcBands + dbDcFilterAfgcBands + dbFixedFeedbackCorrectionFilterBte;

                // The MIE loop gain is computed only for coil DFS; otherwise it stays zero.
                if (dfsInitData.Mode == DfsType.CoilDfs)
                {
                    var dbFixedFeedbackCorrectionFilterMie = StaticFilterResponseMie(dfsInitData, calcAfgcFrequencyBandsVect);
                    dfsFixedLoopGainMie = dbAaFilterAfgcBands + dbDcFilterAfgcBands + dbFixedFeedbackCorrectionFilterMie;
                }

                if (dfsInitData.DnnDetectedPackAfgcDirGains)
                {
                    // A zero column is appended to the BTE gains, which makes the column count a
                    // multiple of three for packing into two words.
                    var data = PackData3To2Words(Matlab.horzcat(dfsInitData.DirGainBte, Matrix.Zeros(10, 1)));
                    // Pads the table to 136 words with the fix24 value of -1.
                    data.AddRange(Enumerable.Repeat(-(((double)1.0).ToFix24()), 136 - data.Count));
                    fwDirGainBte = data.ToArray();
                }
                else
                {
                    fwDirGainBte = DfsCalibration.AfgcConvertMatrixToVectorOld(dfsInitData.DirGainBte).ToFix24();
                }

                dfsDirGainScaleBte = dfsInitData.DirGainScaleBte;
                dfsDirGainScaleMie = dfsInitData.DirGainScaleMie;
            }

            // Converted whether or not DFS is active, so DirGainMie must be present even when the
            // mode is None.
            var fwDirGainMie = DfsCalibration.AfgcConvertMatrixToVectorOld(dfsInitData.DirGainMie);

            return new List<FirmwareVariable>
            {
                new FirmwareVariable("afgc_fixed_loop_gain_dfs_bte", dfsFixedLoopGainBte.ToDSPdB24()),
                new FirmwareVariable("afgc_fixed_loop_gain_dfs_mie", dfsFixedLoopGainMie.ToDSPdB24()),
                new FirmwareVariable("afgc_dir_gain_bte", fwDirGainBte),
                new FirmwareVariable("afgc_dir_gain_mie", fwDirGainMie.ToFix24()),
                new FirmwareVariable("afgc_dir_gain_scale_bte", dfsDirGainScaleBte.ToInt24()),
                new FirmwareVariable("afgc_dir_gain_scale_mie", dfsDirGainScaleMie.ToInt24()),
                new FirmwareVariable("afgc_beta_min_bte", dfsBetaMinBte.ToDSPdB()),
                new FirmwareVariable("afgc_beta_min_mie", dfsBetaMinMie.ToDSPdB())
            };
        }

        /// <summary>
        ///     Prepares array to be serialized for FW, according to format described in 'AFGC Parameter binary definition, Mixed Gain/Phase'
        /// </summary>
        private static List<int> PackData3To2Words(Matrix dataColumnMod3)
        {
            // Every three values in a row become two words; each word holds a 16-bit value shifted
            // up 8 bits, and its low byte carries one half of the third value.
            var dataArray = new List<int>();

            for (var row = 0; row < dataColumnMod3.RowCount; row++)
            {
                // Assumes ColumnCount is a multiple of three; otherwise colData3 + 2 indexes past
                // the last column.
                for (var colData3 = 0; colData3 < dataColumnMod3.ColumnCount; colData3 += 3)
                {
                    var highByte = dataColumnMod3[row, colData3].ToFix16() << 8;
                    var lowByte = dataColumnMod3[row, colData3 + 1].ToFix16() << 8;
                    var get3ColByte = dataColumnMod3[row, colData3 + 2].ToFix16();
                    var upper = (get3ColByte & 0xFF00) >> 8; // low 8 bit contains upper byte of data
                    var lower = get3ColByte & 0x00FF; // high 8 bit contains lower byte of data
                    highByte |= upper;
                    lowByte |= lower;
                    dataArray.Add(highByte);
                    dataArray.Add(lowByte);
                }
            }

            return dataArray;
        }

        /// <summary>
        /// AaFilterResponse function
        /// </summary>
        /// <returns>Anti-Aliasing filter response in audio bands in dB (20log10 db) returned in column vector.</returns>
        /// <remarks>All parameters are expected column vectors.</remarks>
        public static Vector AaFilterResponse(IEnumerable<ShapingCoefficients> antiAliasingCoefficients, string audioBandwidth, Vector f, Vector w)
        {
            // Exactly one coefficient set must match the audio bandwidth, or Single throws.
            var filterCoeff = antiAliasingCoefficients.Single(s => s.Bandwidth == audioBandwidth);
            var aCoeff = filterCoeff.A.Coefficients;
            var bCoeff = filterCoeff.B.Coefficients;
            var scalingOut = filterCoeff.ScalingOut;
            // Scales the magnitude by 2^ScalingOut; for example, ScalingOut 1 doubles it, which
            // adds about 6 dB.
            var aaResponse = Matlab.abs(Math.Pow(2, scalingOut) * Matlab.freqz(bCoeff, aCoeff, f));
            var aaResponseDb = 20 * Matlab.log10(aaResponse);
            // Interpolates the dB response from the 256-point grid onto the band frequencies, so w
            // must lie within 0 to pi.
            var aaResponseAfgcBands = Matlab.interp1(f, aaResponseDb, w);
            return aaResponseAfgcBands;
        }

        /// <summary>
        /// DC filter response for AFGC band frequencies.
        /// </summary>
        /// <param name="sampleRate">Signal sample rate.</param>
        /// <param name="f">Frequency in rad/s where DFF response is calculated.</param>
        /// <param name="w">Frequency in rad/s for vector containing the frequencies for analysis of the adjusted loop gain where DFF response is returned.</param>
        /// <returns>DC filter response in AFGC bands frequency in dB (20log10 db) returned in column vector.</returns>
        /// <remarks>All parameters are expected column vectors.</remarks>
        public static Vector DcFilterResponse(int sampleRate, Vector f, Vector w)
        {
            // 25 Hz cutoff in rad/sample; at 20833 Hz this is about 0.00754 rad.
            var fc = 25.0 * 2 * System.Math.PI / sampleRate;
            // Works out the pole term from the cutoff with sin(fc) = sqrt(1 - cos^2(fc)).
            var lambda = 1 - ((1 - System.Math.Pow(1 - System.Math.Pow(System.Math.Cos(fc), 2), 0.5)) / System.Math.Cos(fc));
            // Runs the recursion on a 256-sample unit impulse to get a truncated impulse response,
            // then evaluates it as an FIR.
            var inputSignal = Vector.Zeros((int)Math.Pow(2, 8));
            inputSignal[0] = 1;
            var dcOutputSignal = RunDcr(inputSignal, lambda);
            var dcrFftResponse = Matlab.abs(Matlab.freqz(dcOutputSignal, 1, f));
            var dcrFftResponseDb = 20 * Matlab.log10(dcrFftResponse);
            var dcrFftResponseAfgcBands = Matlab.interp1(f, dcrFftResponseDb, w);
            return dcrFftResponseAfgcBands;
        }

        /// <summary>
        ///     Static feedback correction filter response
        /// </summary>
        /// <param name="dfsInitData">Feedback data used by the DFS system</param>
        /// <param name="w">The frequencies where the filters are evaluated</param>
        /// <returns>Static filter response in dB (20log10 db) returned in column vector.</returns>
        /// <remarks>All parameters are expected column vectors.</remarks>
        private static Vector StaticFilterResponse(DfsCalibration dfsInitData, Vector w)
        {
            // Puts the leading 1 in front of the scaled denominator coefficients, as freqz
            // expects.
            var a = Matlab.valcat(1, dfsInitData.CoefficientsA * dfsInitData.ScaleA);
            var b = dfsInitData.ScaleOut * dfsInitData.ScaleB * dfsInitData.CoefficientsB;
            var staticResponse = Matlab.freqz(b, a, w);
            var staticResponseDb = 20 * Matlab.log10(Matlab.abs(staticResponse));
            return staticResponseDb;
        }

        /// <summary>
        ///     Static feedback correction filter response for MIE
        /// </summary>
        /// <param name="dfsInitData">Feedback data used by the DFS system</param>
        /// <param name="w">The frequencies where the filters are evaluated</param>
        /// <returns>Static filter response in dB (20log10 db) returned in column vector.</returns>
        /// <remarks>All parameters are expected column vectors.</remarks>
        private static Vector StaticFilterResponseMie(DfsCalibration dfsInitData, Vector w)
        {
            // Same as the BTE response, but with the MIE coefficients and scales; ScaleOut is
            // shared.
            var a = Matlab.valcat(1, dfsInitData.CoefficientsAMie * dfsInitData.ScaleAMie);
            var b = dfsInitData.ScaleOut * dfsInitData.ScaleBMie * dfsInitData.CoefficientsBMie;
            var staticResponse = Matlab.freqz(b, a, w);
            var staticResponseDb = 20 * Matlab.log10(Matlab.abs(staticResponse));
            return staticResponseDb;
        }

        /// <summary>
        ///     RunDcr function
        /// </summary>
        /// <returns>DC-blocker response</returns>
        private static Vector RunDcr(IVector<double> inputSignal, double lambda)
        {
            var y = 0.0;
            var out1 = Vector.Zeros(inputSignal.Length);
            for (var ii = 0; ii < inputSignal.Length; ii++)
            {
                // Output is the input minus the running DC estimate; the estimate then moves by
                // lambda times that output.
                out1[ii] = inputSignal[ii] - y;
                y = y + lambda * out1[ii];
            }

            return out1;
        }
        #endregion
    }
}
