using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1.Calibration
{
    public class PrivateAppCalibrationData
    {
        // FD
        public double ProdSystemCalOffset; // MicRef (IC3)
        public double ProdInputCalOffset; //MicFr (IC2)

        /// <summary>
        /// Default rear-mic filter: eight taps with the single 1 at index 3, so the output is the
        /// input delayed by three samples.
        /// </summary>
        public FilterCoefficients MicRearFilterCoefficients = new FilterCoefficients
        {
            B = (Vector)new double[] { 0, 0, 0, 1, 0, 0, 0, 0 }, // that one miserable sample delay
            A = new Vector(1, 0)
        };

        /// <summary>
        /// Starts with the same values as the unswapped default. It is a separate instance, so
        /// changing one does not change the other.
        /// </summary>
        public FilterCoefficients SwappedMicRearFilterCoefficients = new FilterCoefficients
        {
            B = (Vector)new double[] { 0, 0, 0, 1, 0, 0, 0, 0 }, // that one miserable sample delay
            A = new Vector(1, 0)
        };
    }
}
