/*
 * Declares configurable tuning coefficients, a warp window and three fixed-directionality vectors,
 * with validators for the configurable ones. PrepareAfgcModeler then runs after
 * DfsInitialization.StartInitialization, reads the warp window, warp factor and compressor band
 * count from the blackboard, and computes a warp conversion matrix. It stores that matrix as a
 * blackboard property and writes the warp factor to the shared script writer.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using static CyveZo.Algorithm.Dooku3.DfsInitialization;
using MathNet.Numerics;
using CyveZo.Ratatosk.Product;

using VectorSerializer = CyveZo.Algorithm.Dooku2.VectorSerializer;

namespace CyveZo.Algorithm.Dooku3
{
    // WarpConversionMatrixCalculation has no default or configuration source here, and its value
    // is set only by PrepareAfgcModeler.
    [Property("AfgcTuningCoeffsWTuneA", typeof (Vector), CustomSerializerType = typeof (VectorSerializer),
         FromConfiguration = true, DefaultValue = "{1,-0.9}",
         Description =
             "Assume some dc-removal and some additional attenuation in the low frequenciesto compensate for MLS artifacts")]
    [Property("AfgcTuningCoeffsWTuneB", typeof (Vector), CustomSerializerType = typeof (VectorSerializer),
         FromConfiguration = true, DefaultValue = "{0.95,-0.95}",
         Description =
             "Assume some dc-removal and some additional attenuation in the low frequenciesto compensate for MLS artifacts")]
    [Property("WarpWindow", typeof (Vector), FromConfiguration = true, CustomSerializerType = typeof (VectorSerializer),
        DefaultValue =
            "{0.0033,0.0131,0.0297,0.0537,0.0858,0.1269,0.1784,0.2416,0.3180,0.4083,0.5123,0.6274,0.7470,0.8597,0.9496,1.0000,1.0000,0.9496,0.8597,0.7470,0.6274,0.5123,0.4083,0.3180,0.2416,0.1784,0.1269,0.0858,0.0537,0.0297,0.0131,0.0033}",
        Description = "Window for the Warp Conversion Matrix calculation")]
    [Property("FixedDirectionalityFrontRespMie", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), IsVisibleOn = "", FromConfiguration = false, DefaultValue = "{0}") ]
    [Property("FixedDirectionalityRearRespMie", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), IsVisibleOn = "", FromConfiguration = false, DefaultValue = "{0}")]
    [Property("FixedDirectionalityMieRespMie", typeof(Vector), CustomSerializerType = typeof(VectorSerializer), IsVisibleOn = "", FromConfiguration = false, DefaultValue = "{1}")]

    [Property("WarpConversionMatrixCalculation", typeof (Matrix))]
    public class AfgcInitialization : BlackboardComponent
    {
        [PropertyValidator("AfgcTuningCoeffsWTuneA")]
        public static void TuningCoeffsWTuneAValidate(Vector afgcTuningCoeffsWTuneA)
        {
            // Passes -1, 1 and 2, which the two-entry default {1,-0.9} fits, since both values lie
            // within -1 and 1.
            Validators.Validate(afgcTuningCoeffsWTuneA, -1, 1, 2);
        }

        [PropertyValidator("AfgcTuningCoeffsWTuneB")]
        public static void TuningCoeffsWTuneBValidate(Vector afgcTuningCoeffsWTuneB)
        {
            Validators.Validate(afgcTuningCoeffsWTuneB, -1, 1, 2);
        }

        [PropertyValidator("WarpWindow")]
        public static void WarpWindowValidate(Vector warpWindow)
        {
            // Passes 0, 1 and 32, which the default window fits: it has 32 entries, all between
            // 0.0033 and 1.0000, and is symmetric around its two central 1.0000 values.
            Validators.Validate(warpWindow, 0, 1, 32);
        }

        // The RunAfter ordering places this after DfsInitialization.StartInitialization, so the
        // property reads below happen once that step has run.
        [Hidden]
        [RunAfter("DfsInitialization.StartInitialization")]
        public void PrepareAfgcModeler()
        {
            // Gives 128 evenly spaced angles from 0 to pi, each pi/127 apart, so the second entry
            // is about 0.0247.
            var frequencyVector = Matlab.linspace(0.0, 1.0, 128) * Math.PI;
            var warpWindow = Blackboard.Properties.GetWarpWindow();
            var warpFactor = Blackboard.Properties.GetWarpFactor();
            var numberOfBands = Blackboard.Properties.GetNumberOfCompressorBands();

            var warpConversionMatrixCalculation = AfgcModeler.WarpConversionMatrixCalculate(frequencyVector, warpWindow, warpFactor, numberOfBands);
            // Stores the result so that later blackboard readers see the matrix built from the
            // current window, warp factor and band count.
            Blackboard.Properties.SetWarpConversionMatrixCalculation(warpConversionMatrixCalculation);
            ((CyveZo.Algorithm.Core.LinearAlgebra.MatlabScriptWriter)DfsModellerScriptWriter.GetInstance).Write("WarpFactor", warpFactor);
        }
    }
}
