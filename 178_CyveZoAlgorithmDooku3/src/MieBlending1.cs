/*
 * Exposes MIE blending as a blackboard component. The class attributes declare its properties with
 * defaults, ranges and serializers, and each static method marked as a transformation, encoder or
 * decoder turns named inputs into outputs, with parameter names mirroring those properties. Apart
 * from the hearing-loss margin mapping and the persistence of HearingLossAverage, each method
 * forwards unchanged to MieBlendingBase. The chain runs from hearing loss to a gain margin, then
 * to this side's per-band factor, which is merged with the other side's factor and then encoded
 * and applied to the maximum stable gain curve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

using VectorSerializer = CyveZo.Algorithm.Dooku2.VectorSerializer;

namespace CyveZo.Algorithm.Dooku3
{    
    // The Int16 bounds on HearingLossAverage match the 16-bit short it is persisted as.
    // MieBlendingFactorOwn is paired binaurally with MieBlendingFactorOther, and SyncMieBlending
    // combines the two.
    [PropertyAttribute("HearingLossAverage", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", IsShared = true, DefaultValue = 0, MinValue = Int16.MinValue, MaxValue = Int16.MaxValue, Description = "Scalar used to make a hearing loss dependent MIE margin. This is interface to JALLERIX and ALT")]
    [PropertyAttribute("MieWarning", typeof(string), IsVisibleOn = "SoundProcessing", Description = "Warning when the benefit of Mie is too low, so change to a two mic directionality mode")]
    [PropertyAttribute("MieBlendingFactorOwn", typeof(Vector), IsVisibleOn = "SoundProcessing", CustomSerializerType = typeof(VectorSerializer), BinauralSynchronizeTo = "MieBlendingFactorOther", Description = "Mie Blending Factor for current channel")]
    [PropertyAttribute("MieBlendingFactorOther", typeof(Vector), IsVisibleOn = "SoundProcessing", CustomSerializerType = typeof(VectorSerializer), Description = "Mie Blending Factor for other channel")]
    [PropertyAttribute("MieBlendingMarginHigh", typeof(int), FromConfiguration = true, DefaultValue = 8, Description = "High knee point for blending margin for the mapping between hearing loss and blending margin")]
    [PropertyAttribute("HearingLossAverageHigh", typeof(int), FromConfiguration = true, DefaultValue = 50, Description = "High knee point for Hearing loss single number for the mapping between hearing loss and blending margin")]
    [PropertyAttribute("HearingLossAverageLow", typeof(int), FromConfiguration = true, DefaultValue = 20, Description = "Low knee point for Hearing loss single number for the mapping between hearing loss and blending margin")]
    [PropertyAttribute("MieBlendingMaximumStableGainMargin", typeof(double), FromConfiguration = true, DefaultValue = 8.0, MinValue = 0.0, MaxValue = 20.0)]
    [PropertyAttribute("MaximumStableGainCorrection", typeof(Vector), CustomSerializerType = typeof(VectorSerializer))]
    [PropertyAttribute("MieBlendingFactorDefault", typeof(double), MinValue = 0.0, MaxValue = 1.0, DefaultValue = 0.3, Description = "Default blending when there is no DFS for the third channel")]
    [PropertyAttribute("MieBlendingFactor", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), Description = "The synchronized Mie Blending factor")]
    [PropertyAttribute("MaximumStableGainMieBlended", typeof(Ratatosk.Numeric.Curve), CustomSerializerType = typeof(Ratatosk.Numeric.CurveSerializer), Description = "Resulting Mie Blending of Maximum Stable Gain per band")]
    [PropertyAttribute("MieWarningThreshold", typeof(double), FromConfiguration = true, MinValue = 0.0, MaxValue = 20.0, DefaultValue = 14.0, Description = "Mie warning threshold in dB")]
    [PropertyAttribute("MieBlendingCoefficients", typeof(List<MieBlendingCoefficients>))]
    [ModelDataProperties("DeviceCalibrationSetup", "MieBlendingEnable")]
    public class MieBlending1 : MieBlendingBase
    {
        // Maps hearing loss to a margin piecewise linearly: flat at the low margin up to the low
        // knee, a straight line between the knees, and flat at the high margin from the high knee
        // on. With a high margin of 12 and knees at 20 and 50, the slope is (12-8)/30 ≈ 0.133, and
        // a loss of 35 gives 0.133·(35-50)+12 = 10. With the declared defaults both margins are 8,
        // so the result is 8. Equal knees make the slope non-finite, but then the middle branch
        // cannot be reached.
        [PropertyTransformation]
        public static void HearingLossToMieBlendingMargin(int hearingLossAverage, int mieBlendingMarginHigh, int hearingLossAverageHigh, int hearingLossAverageLow, out double mieBlendingMaximumStableGainMargin)
        {
            // The low margin is not an input. It is the declared default of
            // MieBlendingMaximumStableGainMargin (8.0), so changing that default also moves the
            // low end of this mapping.
            var mieBlendingMarginLow = typeof(MieBlending1).GetPropertyAttributeDefaultValue<double>("MieBlendingMaximumStableGainMargin");
            var slope = (mieBlendingMarginHigh - mieBlendingMarginLow) / (double)(hearingLossAverageHigh - hearingLossAverageLow);
            if (hearingLossAverage <= hearingLossAverageLow)
            {
                mieBlendingMaximumStableGainMargin = mieBlendingMarginLow;
            }
            else if (hearingLossAverage < hearingLossAverageHigh)
            {
                // The line passes through (high knee, high margin). Because the slope is built
                // from the low point, the line also meets the low margin at the low knee, which
                // keeps the mapping continuous.
                mieBlendingMaximumStableGainMargin = (slope * (hearingLossAverage - hearingLossAverageHigh)) + mieBlendingMarginHigh;
            }
            else
            {
                mieBlendingMaximumStableGainMargin = mieBlendingMarginHigh;
            }
        }

        // Forwards to the base, which samples the total filter gain at each band center and adds
        // both production offsets. A null gain curve gives a null correction.
        [PropertyTransformation]
        public static void MaximumStableGainCorrection(double outputCalibrationProductionOffset, double rieOutputProductionOffset, Ratatosk.Numeric.Curve filterResponseTotalGain, int[] bandCenterFrequencies, out Vector maximumStableGainCorrection)
        {
            MieBlendingBase.MaximumStableGainCorrection(outputCalibrationProductionOffset, rieOutputProductionOffset, filterResponseTotalGain, bandCenterFrequencies, out maximumStableGainCorrection);
        }

        // Forwards to the base. Outside the triple-input, three-microphone case, it returns the
        // default factor in every band and the warning "None".
        [PropertyTransformation]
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
            MieBlendingBase.MieBlendingFactor(targetGainValues, dfsInitDataInUse, mieBlendingMaximumStableGainMargin, maximumStableGainCorrection, mieInputProductionOffset, bandCrossFrequencies, inputMode, maximumStableGainLowFrequency, mieBlendingFactorDefault, mieWarningThreshold, out mieWarning, out mieBlendingFactorOwn);
        }

        // Forwards to the base, which merges both sides' factors into one step-limited value over
        // a contiguous band range and leaves the other bands at 1.
        [PropertyTransformation]
        public static void SyncMieBlending(Vector mieBlendingFactorOwn, Vector mieBlendingFactorOther, out Vector mieBlendingFactor)
        {
            MieBlendingBase.SyncMieBlending(mieBlendingFactorOwn, mieBlendingFactorOther, out mieBlendingFactor);
        }

        [PropertyTransformation]
        public static void CalculateResultingMieBlendingMaximumStableGain(
            Vector mieBlendingFactor,
            DfsCalibration dfsInitData,
            int[] bandCrossFrequencies,
            double mieInputProductionOffset,
            out Ratatosk.Numeric.Curve maximumStableGainMieBlended)
        {
            MieBlendingBase.CalculateResultingMieBlendingMaximumStableGain(mieBlendingFactor, dfsInitData, bandCrossFrequencies, mieInputProductionOffset, out maximumStableGainMieBlended);
        }

        [PropertyTransformation]
        public static void MieBlendingFilter(int numberOfCompressorBands, out List<MieBlendingCoefficients> mieBlendingCoefficients)
        {
            MieBlendingBase.MieBlendingFilter(numberOfCompressorBands, out mieBlendingCoefficients);
        }

        [PropertyTransformation]
        public static void CalculateMieBlendingEnable(string inputMode, out bool mieBlendingEnable)
        {
            MieBlendingBase.CalculateMieBlendingEnable(inputMode, out mieBlendingEnable);
        }

        // The attribute names the properties that feed the parameters, in order. The base builds
        // the command from the first and last band whose factor is below 1.
        [PropertyEncoder("MieBlendingFactor", "NumberOfCompressorBands", "MieBlendingCoefficients", "MieBlendingCommandId", "CustomListId")]
        public static DspCommand BlendingCoefficientsEncoder(Vector mieBlendingFactor, int numberOfCompressorBands, List<MieBlendingCoefficients> mieBlendingCoefficients, short mieBlendingCommandId, string[] customListId)
        {
            return MieBlendingBase.BlendingCoefficientsEncoder(mieBlendingFactor, numberOfCompressorBands, mieBlendingCoefficients, mieBlendingCommandId, customListId);
        }

        [PropertyEncoder("HearingLossAverage")]
        public static PersistentVariable HearingLossAverageEncoder(int hearingLossAverage)
        {
            // The value is stored as a 16-bit short, and the property range keeps the cast from
            // truncating. The name comes from the current method through a helper, and the decoder
            // must resolve the same name to read the value back.
            return PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(short), (short)hearingLossAverage);
        }

        [PropertyDecoder("HearingLossAverage")]
        public static int HearingLossAverageDecoder(Stream streamPersistentVariable)
        {
            // Reads one short from the stream and widens it to int, mirroring the encoder's type.
            var variableProperties = PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(short));
            variableProperties.Read(streamPersistentVariable);
            return (short) variableProperties.Value;
        }
    }
}
