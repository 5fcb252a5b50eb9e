/*
 * Derives per-band blending between the Dual and Mie maximum stable gain (MSG) curves and turns it
 * into DSP settings. Every method is static and no state is shared. MieBlendingFactor subtracts
 * the per-band correction from MaximumStableGainCorrection, compares the target gain with band
 * minima of smoothed MSG curves and yields factors in [0.01, 1]. SyncMieBlending reduces own and
 * other factors to one quantized value over a band range. That vector then drives both the blended
 * MSG curve and BlendingCoefficientsEncoder, which picks filters loaded by MieBlendingFilter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Product;
using Vector = MathNet.Numerics.LinearAlgebra.Vector;
using MatlabScriptReader = CyveZo.Algorithm.Core.LinearAlgebra.MatlabScriptReader;

namespace CyveZo.Algorithm.Dooku3
{
    public class MieBlendingBase : BlackboardComponent
    {
        /// <summary>
        /// Builds one entry per band by reading the total filter gain at that band's center
        /// frequency, then adds both offsets to every entry. A null gain curve returns null, which
        /// makes MieBlendingFactor fall back to default factors.
        /// </summary>
        public static void MaximumStableGainCorrection(double outputCalibrationProductionOffset, double rieOutputProductionOffset,
            Ratatosk.Numeric.Curve filterResponseTotalGain, int[] bandCenterFrequencies, out Vector maximumStableGainCorrection)
        {
            if (filterResponseTotalGain == null)
            {
                maximumStableGainCorrection = null;
                return;
            }

            var correction = new Vector(bandCenterFrequencies.Length);
            for (int i = 0; i < bandCenterFrequencies.Length; i++)
            {
                correction[i] = filterResponseTotalGain[bandCenterFrequencies[i]];
            }
            
            maximumStableGainCorrection = correction + outputCalibrationProductionOffset + rieOutputProductionOffset;
        }

        /// <summary>
        /// The factor a solves T = (1-a)·D + a·M per band, where T, D and M are the target, Dual
        /// and Mie gains mapped to 10^(-dB/20). The Mie term below already has D subtracted, so a =
        /// (T-D)/(M-D). For T=0.5, D=0.2 and M=0.8 this gives 0.3/0.6 = 0.5. The element-wise steps
        /// assume that the cross count + 1, the target gain columns and the correction length all
        /// agree.
        /// </summary>
        public static void MieBlendingFactor(
            Matrix targetGainValues,
            DfsCalibration dfsInitDataInUse,
            double mieBlendingMaximumStableGainMargin,
            Vector maximumStableGainCorrection,
            double mieInputProductionOffset,
            int[] bandCrossFrequencies,
            string inputMode,
            int maximumStableGainLowFrequency,
            double mieBlendingFactorDefault,
            double mieWarningThreshold,
            out string mieWarning,
            out Vector mieBlendingFactorOwn)
        {
            // Only a three-microphone calibration with a triple input type gets computed factors;
            // otherwise every band uses the default and no warning is raised.
            if (dfsInitDataInUse.Mode != DfsType.TypeOmniAndDualAndTriple || maximumStableGainCorrection == null || DfsEnableMode.CheckInputMode(inputMode) != DfsInputType.Triple)
            {
                mieBlendingFactorOwn = new Vector(targetGainValues.ColumnCount, mieBlendingFactorDefault);
                mieWarning = "None";
                return;
            }

            // Reduces the Dual MSG to one smoothed minimum per band. The Mie counterpart below
            // also adds the input offset and the margin, and subtracts the correction.
            var retio = MaximumStableGainConvert2Band(bandCrossFrequencies, dfsInitDataInUse.MaximumStableGainDual);
            var mieMsg = MaximumStableGainConvert2Band(bandCrossFrequencies, dfsInitDataInUse.MaximumStableGainMie) + mieInputProductionOffset + mieBlendingMaximumStableGainMargin
                - maximumStableGainCorrection;

            // Raises "Full" when, in any band of the first target-gain row, the target exceeds the
            // adjusted Mie MSG by more than the threshold.
            mieWarning = (Matlab.max(targetGainValues.GetRowVector(0) - mieMsg) > mieWarningThreshold) ? "Full" : "None";

            var targetGainLinearDomain = Matlab.pow(10, -targetGainValues.GetRowVector(0) / 20.0);
            var dualGainLinearDomain = Matlab.pow(10, -(retio + mieBlendingMaximumStableGainMargin - maximumStableGainCorrection) / 20.0);
            var mieGainLinearDomain = Matlab.pow(10, -mieMsg / 20.0) - dualGainLinearDomain;

            var mieBlendingFactorRaw = (targetGainLinearDomain - dualGainLinearDomain) / (mieGainLinearDomain);
            // Forces the leading bands to 1, one for each cross frequency under the low-frequency
            // limit. With crosses at 500, 1000 and 2000 and a limit of 1200, bands 0 and 1 are
            // set.
            for (int i = 0; i < bandCrossFrequencies.Count(s => s < maximumStableGainLowFrequency); i++)
            {
                mieBlendingFactorRaw[i] = 1;
            }

            // Where M-D is zero or negative the ratio has no meaning, so those bands are also set
            // to 1.
            mieBlendingFactorRaw[mieGainLinearDomain <= 0] = 1.0;

            // Clamps to [0.01, 1], so a negative raw factor becomes 0.01.
            mieBlendingFactorOwn = Matlab.max(Math.Pow(10, -2), mieBlendingFactorRaw);
            mieBlendingFactorOwn = Matlab.min(1, mieBlendingFactorOwn);
        }

        private static Vector MaximumStableGainConvert2Band(IReadOnlyList<int> bandCrossFrequencies, Ratatosk.Numeric.Curve maximumStableGain)
        {
            var smooth = SmoothCurveMin(maximumStableGain);
            return FindMinBand(smooth, bandCrossFrequencies);
        }

        /// <summary>
        /// Smooths in two passes over windows of roughly ±5 %, where each edge is the point closest
        /// to 0.95·f or 1.05·f (the lowest index on ties). Pass one sets each point from index 1 on
        /// to the mean of the minimum dB below it and the minimum dB above it. Pass two averages
        /// those values over the whole window. For points at 1000, 1050 and 1100 Hz, point 1 uses
        /// indices 0–1 and 1–2. The curve needs at least two points.
        /// </summary>
        private static Ratatosk.Numeric.Curve SmoothCurveMin(Ratatosk.Numeric.Curve maximumStableGain)
        {
            var curveFrequencies = new Vector(maximumStableGain.Frequencies.ToList());
            var curveDecibels = new Vector(maximumStableGain.Decibels.ToList());

            var low = curveFrequencies * 0.95;
            var high = curveFrequencies * 1.05;
            var curve2D = new Vector(curveFrequencies.Length);

            for (int n = 1; n < curveFrequencies.Length; n++)
            {
                var lowDist = Matlab.abs(curveFrequencies - low[n]);
                var hiDist = Matlab.abs(curveFrequencies - high[n]);
                var first = Matlab.find(lowDist == Matlab.min(lowDist)).First();
                var last = Matlab.find(hiDist == Matlab.min(hiDist)).First();
                var firstIndex = Matlab.colon(first, n).ToInt24();
                var lastIndex = Matlab.colon(n, last).ToInt24();
                curve2D[n] = Matlab.mean(new[] { Matlab.min(curveDecibels[firstIndex]), Matlab.min(curveDecibels[lastIndex]) });
            }

            // Pass one skipped index 0, so it copies index 1.
            curve2D[0] = curve2D[1];
            var curve = new double[curveFrequencies.Length];

            for (int m = 0; m < curveFrequencies.Length; m++)
            {
                var lowDist = Matlab.abs(curveFrequencies - low[m]);
                var hiDist = Matlab.abs(curveFrequencies - high[m]);
                var firstLow = Matlab.find(lowDist == Matlab.min(lowDist)).First();
                var lastHigh = Matlab.find(hiDist == Matlab.min(hiDist)).First();
                var index = Matlab.colon(firstLow, lastHigh).ToInt24();
                curve[m] = Matlab.mean(curve2D[index]);
            }

            return CurveHelper.CreateCurve(curveFrequencies, curve);
        }

        /// <summary>
        /// Splits the curve into cross.Count + 1 bands, [0, c0), [c0, c1) and so on, plus one band
        /// from the last cross upward, and takes the minimum dB in each. Crosses at 1000 and 2000
        /// give three bands. An empty band takes the curve's first dB value, or its last value for
        /// the top band. The cross list must not be empty.
        /// </summary>
        private static Vector FindMinBand(Ratatosk.Numeric.Curve maximumStableGain, IReadOnlyList<int> cross)
        {
            var curveFrequencies = new Vector(maximumStableGain.Frequencies.ToList());
            var curveDecibels = new Vector(maximumStableGain.Decibels.ToList());

            var newBandSetup = new double[cross.Count + 1];

            var in1 = 0;
            for (int n = 0; n < cross.Count; n++)
            {
                var ind = Matlab.find(curveFrequencies >= in1 & curveFrequencies < cross[n]);
                newBandSetup[n] = ind.Length == 0 ? curveDecibels.First() : Matlab.min(curveDecibels[ind]);
                in1 = cross[n];
            }

            var index = Matlab.find(curveFrequencies >= cross.Last());
            newBandSetup[newBandSetup.Length - 1] = index.Length == 0 ? curveDecibels.Last() : Matlab.min(curveDecibels[index]);
            return newBandSetup;
        }

        /// <summary>
        /// Uses the element-wise minimum of both sides when the other side has the same length, and
        /// otherwise only this side's factors.
        /// </summary>
        public static void SyncMieBlending(Vector mieBlendingFactorOwn, Vector mieBlendingFactorOther, out Vector mieBlendingFactor)
        {
            Vector commonSection;
            if (mieBlendingFactorOther == null || mieBlendingFactorOther.Length != mieBlendingFactorOwn.Length)
            {
                commonSection = mieBlendingFactorOwn.Clone();
            }
            else
            {
                commonSection = Matlab.min(mieBlendingFactorOwn, mieBlendingFactorOther);
            }

            var minCommon = Matlab.min(commonSection);
            // Example: a minimum of 0.3 is -10.46 dB, which floors to -11 dB and gives 0.2818.
            // Flooring always moves toward the smaller factor.
            var minCommonLimited = Math.Pow(10, Math.Floor(20 * Math.Log10(minCommon)) / 20); // limit mie blend to 1 dB steps

            // minimize computations for scaling by rescaling the mieBlendingFactor to be 1 in all bands where
            // this is possible. This means that all bands with (commonSection-1) == 0 won't be computed. This should give the
            // same result but do less computations.
            var ind = Matlab.find(commonSection - 1);

            // Every band starts at 1, and only the widened range of bands below 1 gets the
            // quantized value. With [1,1,0.5,0.7,1,1], bands 1 to 4 get it.
            mieBlendingFactor = Vector.Ones(commonSection.Length);
            if (ind.Any())
            {
                var firstInd = ind.First();
                var lastInd = ind.Last();

                // Ensure first and last computed indices ensures no DC-KINKS in the band setup curve
                if (firstInd > 0) firstInd--;
                if (lastInd >= 0) lastInd = Math.Min(lastInd + 1, commonSection.Length - 1);

                // A one-band vector widens only to 0..0, so it stays all ones.
                if (lastInd > firstInd)
                {
                    ind = Matlab.colon(firstInd, lastInd).ToInt24();
                    mieBlendingFactor[ind] = new Vector(ind.Length, minCommonLimited);
                }
            }
        }

        /// <summary>
        /// Spreads the per-band factors over the Dual curve's points, then blends in the linear
        /// domain as -20·log10(10^(-Dual/20)·(1-a) + 10^(-Mie/20)·a). With a=0.5, Dual at 20 dB and
        /// Mie at 40 dB, this gives 0.05 + 0.005 = 0.055, about 25.2 dB. Both curves are combined
        /// point by point, so they must share a frequency grid.
        /// </summary>
        public static void CalculateResultingMieBlendingMaximumStableGain(
            Vector mieBlendingFactor,
            DfsCalibration dfsInitData,
            int[] bandCrossFrequencies,
            double mieInputProductionOffset,
            out Ratatosk.Numeric.Curve maximumStableGainMieBlended)
        {
            if (dfsInitData.MaximumStableGainDual == null || dfsInitData.MaximumStableGainMie == null)
            {
                maximumStableGainMieBlended = null;
                return;
            }

            int index = 0;

            var upsampledALCurve = new Vector(
                dfsInitData.MaximumStableGainDual.Frequencies.Select(frequency =>
                {
                    // The lambda advances the captured band index when a point reaches the current
                    // cross frequency, so that point already takes the next band's factor. Both
                    // lookups are capped at the last entry. This relies on ascending frequencies
                    // and on ToList evaluating in order.
                    if (frequency >= bandCrossFrequencies[Math.Min(bandCrossFrequencies.Length - 1, index)])
                    {
                        return mieBlendingFactor[Math.Min(mieBlendingFactor.Length - 1, ++index)];
                    }

                    return mieBlendingFactor[index];
                }).ToList());

            var beamformerMSG = new Vector(dfsInitData.MaximumStableGainMie.Decibels.ToList()) + mieInputProductionOffset;

            var alLin = Matlab.pow(10, -new Vector(dfsInitData.MaximumStableGainDual.Decibels.ToList()) / 20) * (1 - upsampledALCurve);
            var bfLin = Matlab.pow(10, -beamformerMSG / 20) * upsampledALCurve;

            var alBlended = -20 * Matlab.log10(alLin + bfLin);
            maximumStableGainMieBlended = CurveHelper.CreateCurve(dfsInitData.MaximumStableGainMie.Frequencies, alBlended);
        }

        /// <summary>
        /// Reads four filters per band from an embedded script resource, using 1-based names for
        /// bands 1 to numberOfCompressorBands. A count of zero or less yields an empty list.
        /// </summary>
        public static void MieBlendingFilter(int numberOfCompressorBands, out List<MieBlendingCoefficients> mieBlendingCoefficients)
        {
            mieBlendingCoefficients = new List<MieBlendingCoefficients>();
            var reader = new MatlabScriptReader(new MemoryStream(Properties.Resources.MieBlendingFilters));
            for (int i = 1; i < numberOfCompressorBands + 1; i++)
            {
                var coefficients = new MieBlendingCoefficients
                {
                    BeamAttack = new FilterCoefficients(reader.ReadArray($"Filter_a1({i}).b"), reader.ReadArray($"Filter_a1({i}).a")),
                    BeamRelease = new FilterCoefficients(reader.ReadArray($"Filter_a2({i}).b"), reader.ReadArray($"Filter_a2({i}).a")),
                    MieAttack = new FilterCoefficients(reader.ReadArray($"Filter_b1({i}).b"), reader.ReadArray($"Filter_b1({i}).a")),
                    MieRelease = new FilterCoefficients(reader.ReadArray($"Filter_b2({i}).b"), reader.ReadArray($"Filter_b2({i}).a"))
                };
                mieBlendingCoefficients.Add(coefficients);
            }
        }

        /// <summary>
        /// Takes the attack filters from the first band whose factor is below 1 and the release
        /// filters from the last. When no band is below 1, band 0 and the final band are used. The
        /// coefficient list must contain both indices.
        /// </summary>
        public static DspCommand BlendingCoefficientsEncoder(Vector mieBlendingFactor, int numberOfCompressorBands, List<MieBlendingCoefficients> mieBlendingCoefficients, short mieBlendingCommandId, string[] customListId)
        {
            var notAlphaOne = Matlab.find(mieBlendingFactor < 1);
            var firstBand = notAlphaOne.Any() ? notAlphaOne.First() : 0;
            var lastBand = notAlphaOne.Any() ? notAlphaOne.Last() : mieBlendingFactor.Length - 1;

            var mieAttackCoefficients   = mieBlendingCoefficients.ElementAt(firstBand).MieAttack;
            var beamAttackCoefficients  = mieBlendingCoefficients.ElementAt(firstBand).BeamAttack;
            var mieReleaseCoefficients  = mieBlendingCoefficients.ElementAt(lastBand).MieRelease;
            var beamReleaseCoefficients = mieBlendingCoefficients.ElementAt(lastBand).BeamRelease;

            // Starts the message with the position of "mie_blending_list" in the custom list ids,
            // which is -1 when that id is absent.
            var dspMessage = new List<short>
            {
                (short)customListId.ToList().IndexOf("mie_blending_list")
            };

            dspMessage.AddRange(GenerateFilterSetup(mieAttackCoefficients));
            dspMessage.AddRange(GenerateFilterSetup(beamAttackCoefficients));
            dspMessage.AddRange(GenerateFilterSetup(mieReleaseCoefficients));
            dspMessage.AddRange(GenerateFilterSetup(beamReleaseCoefficients));

            // Packs the band range: bit 15 when the last band is the final compressor band, bit 14
            // when the first band is 0, the last band from bit 8 up and the first band in the low
            // bits. A first band of 2 and a last band of 5 out of 8 give 0x0502.
            var firstBit = firstBand == 0 ? 1 << 14 : 0x0000;
            var secondBit = lastBand == numberOfCompressorBands - 1 ? 1 << 15 : 0x0000;
            dspMessage.Add((short)(secondBit | firstBit | lastBand << 8 | firstBand));

            // Sends 1 minus the smallest factor, so all-ones factors send 0.
            dspMessage.Add(ConversionsExtensions.ToFix16(1 - Matlab.min(mieBlendingFactor)));
            return new DspCommand(mieBlendingCommandId, false, dspMessage.ToArray());
        }

        /// <summary>
        /// Scales B by 1/4 and A by -1/4, then interleaves b0, a1, b1, a2, b2, plus a3 and b3 when
        /// B has four coefficients. a0 is never sent, so three coefficients give five values and
        /// four give seven.
        /// </summary>
        private static IEnumerable<short> GenerateFilterSetup(FilterCoefficients filterCoefficients)
        {
            var fix16List = new List<short>();

            var convertedB = ConversionsExtensions.ToFix16(filterCoefficients.B / 4);
            var convertedA = ConversionsExtensions.ToFix16(-filterCoefficients.A / 4);

            fix16List.Add(convertedB[0]);
            fix16List.Add(convertedA[1]);
            fix16List.Add(convertedB[1]);
            fix16List.Add(convertedA[2]);
            fix16List.Add(convertedB[2]);
            if (convertedB.Length == 4)
            {
                fix16List.Add(convertedA[3]);
                fix16List.Add(convertedB[3]);
            }

            return fix16List;
        }

        /// <summary>
        /// True only when the input mode maps to the Triple DFS input type. MieBlendingFactor
        /// checks that type through a different helper.
        /// </summary>
        public static void CalculateMieBlendingEnable(string inputMode, out bool mieBlendingEnable)
        {
            var inputModeValue = InputModeTypeConverter.ConvertToInputMode(inputMode);
            mieBlendingEnable = InputModeSetups.GetDfsInputType(inputModeValue) == DfsInputType.Triple;
        }
    }
}
