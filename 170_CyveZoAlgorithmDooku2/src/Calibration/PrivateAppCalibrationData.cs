/*
 * Holds calibration values copied to and from the instrument's layout item: two offsets, a filter
 * mode and rear filter coefficients that start from a fixed default.
 */
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku2.Calibration
{
    public class PrivateAppCalibrationData
    {
        public double OutputCalProdOffset;
        public double InputCalProdOffset;
        public FrmFilterMode FrmFilterMode;
        public FilterCoefficients MicRearFilterCoefficients = new FilterCoefficients(new double[]{0, 0, 0, 1, 0, 0, 0, 0}, new Vector(1, 0));
    }
}
