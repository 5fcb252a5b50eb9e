/*
 * Declares configurable tuning and warp-window properties with range checks, and builds a warp
 * conversion matrix once initialization has started. PrepareAfgcModeler reads the warp window,
 * warp factor and compressor band count from the blackboard properties. It passes them, with a
 * 128-point frequency grid, to AfgcModeler. It then stores the resulting matrix back on the
 * blackboard and writes the warp factor through the script writer.
 */
namespace CyveZo.Algorithm.Dooku2
{
    using System;
    using MathNet.Numerics.LinearAlgebra;
    using CyveZo.Ratatosk.Product;

    /// <summary>
    /// Both tuning vector defaults hold two coefficients inside -1 and 1, the same bounds their
    /// validators below pass.
    /// </summary>
    [Property(
        "AfgcTuningCoeffsWTuneA",
        typeof(Vector),
        CustomSerializerType = typeof(VectorSerializer),
        FromConfiguration = true,
        DefaultValue = "{1,-0.9}",
        Description = "Assume some dc-removal and some additional attenuation in the low frequenciesto compensate for MLS artifacts")]

    [Property(
        "AfgcTuningCoeffsWTuneB",
        typeof(Vector),
        CustomSerializerType = typeof(VectorSerializer),
        FromConfiguration = true,
        DefaultValue = "{0.95,-0.95}",
        Description = "Assume some dc-removal and some additional attenuation in the low frequenciesto compensate for MLS artifacts")]

    [Property(
        "WarpWindow",
        typeof(MathNet.Numerics.LinearAlgebra.Vector),
        FromConfiguration = true,
        CustomSerializerType = typeof(VectorSerializer),
        DefaultValue = "{0.0033,0.0131,0.0297,0.0537,0.0858,0.1269,0.1784,0.2416,0.3180,0.4083,0.5123,0.6274,0.7470,0.8597,0.9496,1.0000,1.0000,0.9496,0.8597,0.7470,0.6274,0.5123,0.4083,0.3180,0.2416,0.1784,0.1269,0.0858,0.0537,0.0297,0.0131,0.0033}",
        Description = "Window for the Warp Conversion Matrix calculation")]

    [Property("WarpConversionMatrixCalculation", typeof(MathNet.Numerics.LinearAlgebra.Matrix))]
    public class AfgcInitialization : BlackboardComponent
    {
        [PropertyValidator("AfgcTuningCoeffsWTuneA")]
        public static void TuningCoeffsWTuneAValidate(Vector afgcTuningCoeffsWTuneA)
        {
            Validators.Validate(afgcTuningCoeffsWTuneA, -1, 1, 2);
        }

        [PropertyValidator("AfgcTuningCoeffsWTuneB")]
        public static void TuningCoeffsWTuneBValidate(Vector afgcTuningCoeffsWTuneB)
        {
            Validators.Validate(afgcTuningCoeffsWTuneB, -1, 1, 2);
        }

        /// <summary>
        /// The default window has 32 values rising from 0.0033 to 1.0 and falling back
        /// symmetrically, which fits the 0, 1 and 32 passed here.
        /// </summary>
        [PropertyValidator("WarpWindow")]
        public static void WarpWindowValidate(Vector warpWindow)
        {
            Validators.Validate(warpWindow, 0, 1, 32);
        }

        [Hidden, RunAfter("DfsInitialization.StartInitialization")]
        public void PrepareAfgcModeler()
        {
            // The grid is 128 evenly spaced points from 0 to π, so neighbouring frequencies differ
            // by π/127, about 0.0247 rad.
            Vector currentFrequency =
                MathNet.Numerics.LinearAlgebra.Matlab.linspace(0, 1, 128) * Math.PI;
            Vector warpWindow = this.Blackboard.Properties.GetWarpWindow();

            double warpFactor = this.Blackboard.Properties.GetWarpFactor();

            int numberOfCompressorBands = this.Blackboard.Properties.GetNumberOfCompressorBands();
            Matrix warpConversionMatrixCalculation = AfgcModeler.WarpConversionMatrixCalculate(currentFrequency, warpWindow, warpFactor, numberOfCompressorBands);

            // The matrix is published under the WarpConversionMatrixCalculation property that this
            // class declares, so later components read it from the blackboard.
            this.Blackboard.Properties.SetWarpConversionMatrixCalculation(warpConversionMatrixCalculation);

            ((MatlabScriptWriter)DfsModellerScriptWriter.GetInstance).Write("WarpFactor", warpFactor);
        }
    }
}
