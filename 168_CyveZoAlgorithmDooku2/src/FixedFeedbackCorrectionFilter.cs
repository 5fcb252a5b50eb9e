using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// The fixed feedback-correction filter the DFS modelling yields: scaled A, B and C
    /// coefficients for the BTE path and A, B for the Mie path.
    /// </summary>
    public class FixedFeedbackCorrectionFilter
    {
        public double OutScale { get; set; }

        public Vector A { get; set; }
        public double AScale { get; set; }

        public Vector B { get; set; }
        public double BScale { get; set; }

        public Vector C { get; set; }
        public double CScale { get; set; }

        public Vector AMie { get; set; }
        public double AScaleMie { get; set; }

        public Vector BMie { get; set; }
        public double BScaleMie { get; set; }

        public FixedFeedbackCorrectionFilter()
        {
            A = new Vector(0);
            B = new Vector(0);
            C = new Vector(0);
            AMie = new Vector(0);
            BMie = new Vector(0);
        }
    }
}
