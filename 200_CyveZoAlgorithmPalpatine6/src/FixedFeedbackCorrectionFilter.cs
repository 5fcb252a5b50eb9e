/*
 * Stores three coefficient vectors a, b and c, each with its own scale, plus an output scale. The
 * vectors start empty, and the scales start at zero.
 */
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Palpatine6
{
    public class FixedFeedbackCorrectionFilter
    {
        public FixedFeedbackCorrectionFilter()
        {
            a = new Vector(0);
            b = new Vector(0);
            c = new Vector(0);
        }

        public double out_scale { get; set; }

        public Vector a { get; set; }

        public double a_scale { get; set; }

        public Vector b { get; set; }

        public double b_scale { get; set; }

        public Vector c { get; set; }

        public double c_scale { get; set; }
    }
}
