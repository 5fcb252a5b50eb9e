/*
 * Declares the Mie blending transformations and encoder. Each static method hides the
 * MieBlendingBase method of the same name with new and passes its arguments through unchanged. By
 * property name, MaximumStableGainCorrection feeds MieBlendingFactor, which writes this channel's
 * factor and a warning. SyncMieBlending merges that factor with the other channel's into
 * MieBlendingFactor, which drives both the blended gain curve and the encoded coefficients.
 * MaximumStableGainMieBlended is the curve AfxdfsMaximumStableGain uses for the default
 * triple-input choice.
 */
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

using VectorSerializer = CyveZo.Algorithm.Dooku2.VectorSerializer;

namespace CyveZo.Algorithm.Dooku3
{
    // MieBlendingFactorOwn names MieBlendingFactorOther as its BinauralSynchronizeTo target, and
    // SyncMieBlending takes both. The margin and the warning threshold come from configuration,
    // range from 0 to 20, and default to 8 and 14 dB. The default factor ranges from 0 to 1 and
    // defaults to 0.3.
    [ModelDataProperties("DeviceCalibrationSetup", "MieBlendingEnable")]
    [Property(nameof(MaximumStableGainCorrection), typeof(Vector), CustomSerializerType = typeof(VectorSerializer))]
    [Property("MieWarning", typeof(string), IsVisibleOn = "SoundProcessing", Description = "Warning when the benefit of Mie is too low, so change to a two mic directionality mode")]
    [Property("MieBlendingFactorOwn", typeof(Vector), IsVisibleOn = "SoundProcessing", CustomSerializerType = typeof(VectorSerializer), BinauralSynchronizeTo = "MieBlendingFactorOther", Description = "Mie Blending Factor for current channel")]
    [Property("MieBlendingFactorOther", typeof(Vector), IsVisibleOn = "SoundProcessing", CustomSerializerType = typeof(VectorSerializer), Description = "Mie Blending Factor for other channel")]
    [Property("MieBlendingMaximumStableGainMargin", typeof(double), FromConfiguration = true, DefaultValue = 8.0, MinValue = 0.0, MaxValue = 20.0)]
    [Property("MieBlendingFactorDefault", typeof(double), MinValue = 0.0, MaxValue = 1.0, DefaultValue = 0.3, Description = "Default blending when there is no DFS for the third channel")]
    [Property(nameof(MieBlendingFactor), typeof(Vector), CustomSerializerType = typeof(VectorSerializer), Description = "The synchronized Mie Blending factor")]
    [Property("MaximumStableGainMieBlended", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), Description = "Resulting Mie Blending of Maximum Stable Gain per band")]
    [Property("MieWarningThreshold", typeof(double), FromConfiguration = true, MinValue = 0.0, MaxValue = 20.0, DefaultValue = 14.0, Description = "Mie warning threshold in dB")]
    [Property(nameof(MieBlendingCoefficients), typeof(List<MieBlendingCoefficients>))]
    public class MieBlending: MieBlendingBase
    {
        // Its output vector is the maximumStableGainCorrection input of MieBlendingFactor.
        [PropertyTransformation]
        static new public void MaximumStableGainCorrection(double outputCalibrationProductionOffset, double rieOutputProductionOffset, Curve filterResponseTotalGain, int[] bandCenterFrequencies, out Vector maximumStableGainCorrection)
        {
            MieBlendingBase.MaximumStableGainCorrection(outputCalibrationProductionOffset, rieOutputProductionOffset, filterResponseTotalGain, bandCenterFrequencies, out maximumStableGainCorrection);
        }

        // Writes two outputs, mieWarning and mieBlendingFactorOwn, from the target gains, the
        // calibration in use, the margin and the correction above.
        [PropertyTransformation]
        static new public void MieBlendingFactor(Matrix targetGainValues, DfsCalibration dfsInitDataInUse, double mieBlendingMaximumStableGainMargin, Vector maximumStableGainCorrection, double mieInputProductionOffset, int[] bandCrossFrequencies, string inputMode, int maximumStableGainLowFrequency, double mieBlendingFactorDefault, double mieWarningThreshold, out string mieWarning, out Vector mieBlendingFactorOwn)
        {
            MieBlendingBase.MieBlendingFactor(targetGainValues, dfsInitDataInUse, mieBlendingMaximumStableGainMargin, maximumStableGainCorrection, mieInputProductionOffset, bandCrossFrequencies, inputMode, maximumStableGainLowFrequency, mieBlendingFactorDefault, mieWarningThreshold, out mieWarning, out mieBlendingFactorOwn);
        }

        // Produces MieBlendingFactor, the single value that both the curve calculation and the
        // encoder read.
        [PropertyTransformation]
        static new public void SyncMieBlending(Vector mieBlendingFactorOwn, Vector mieBlendingFactorOther, out Vector mieBlendingFactor)
        {
            MieBlendingBase.SyncMieBlending(mieBlendingFactorOwn, mieBlendingFactorOther, out mieBlendingFactor);
        }

        // Builds MaximumStableGainMieBlended from the synchronized factor, the band cross
        // frequencies and the Mie offset, taking dfsInitData as its calibration input.
        [PropertyTransformation]
        static new public void CalculateResultingMieBlendingMaximumStableGain(Vector mieBlendingFactor, DfsCalibration dfsInitData, int[] bandCrossFrequencies, double mieInputProductionOffset, out Curve maximumStableGainMieBlended)
        {
            MieBlendingBase.CalculateResultingMieBlendingMaximumStableGain(mieBlendingFactor, dfsInitData, bandCrossFrequencies, mieInputProductionOffset, out maximumStableGainMieBlended);
        }

        // Its coefficient list, sized by the number of compressor bands, is an input of
        // BlendingCoefficientsEncoder.
        [PropertyTransformation]
        new static public void MieBlendingFilter(int numberOfCompressorBands, out List<MieBlendingCoefficients> mieBlendingCoefficients)
        {
            MieBlendingBase.MieBlendingFilter(numberOfCompressorBands, out mieBlendingCoefficients);
        }

        [PropertyTransformation]
        new static public void CalculateMieBlendingEnable(string inputMode, out bool mieBlendingEnable)
        {
            MieBlendingBase.CalculateMieBlendingEnable(inputMode, out mieBlendingEnable);
        }

        // The attribute names, in parameter order, the five properties that the base encoder turns
        // into a DspCommand.
        [PropertyEncoder(nameof(MieBlendingFactor), "NumberOfCompressorBands", nameof(MieBlendingCoefficients), "MieBlendingCommandId", "CustomListId")]
        static new public DspCommand BlendingCoefficientsEncoder(Vector mieBlendingFactor, int numberOfCompressorBands, List<MieBlendingCoefficients> mieBlendingCoefficients, short mieBlendingCommandId, string[] customListId)
        {
            return MieBlendingBase.BlendingCoefficientsEncoder(mieBlendingFactor, numberOfCompressorBands, mieBlendingCoefficients, mieBlendingCommandId, customListId);
        }
    }
}
