using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// The fixed feedback correction filter the DFS initialization reads and the modeller uses: two
    /// fixed IIR parts (A, B), the channel 2 FIR part (C) and the output scale.
    /// </summary>
    public class FixedFeedbackCorrectionFilter
    {
        public FixedFeedbackCorrectionFilter()
        {
            A = new Vector(0);
            B = new Vector(0);
            C = new Vector(0);
        }

        public double OutScale { get; set; }

        public Vector A { get; set; }
        public double AScale { get; set; }

        public Vector B { get; set; }
        public double BScale { get; set; }

        public Vector C { get; set; }
        public double CScale { get; set; }
    }
}
