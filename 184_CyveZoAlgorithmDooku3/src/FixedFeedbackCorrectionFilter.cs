using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Filter that fixes that channels, this filter is used while modelling the fwd.
    /// It is a filter whith two inputs, one fixed, one modelled and an output fixed but scaled 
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
            // Coefficient vectors start empty rather than null, so an unset channel has zero
            // length.
            A = new Vector(0);
            B = new Vector(0);
            C = new Vector(0);
            AMie = new Vector(0);
            BMie = new Vector(0);
        }        
    }
}
