/*
 * Holds four double values and four MathNet vectors as settable properties, with no logic linking
 * them; callers fill it in after construction.
 */
namespace CyveZo.Algorithm.Dooku2
{
    public class ChannelEvaluation
    {
        public double OutputError { get; set; }

        public double ReducedOutputError { get; set; }

        public double MaximumStableGain { get; set; }

        public double AddedStableGain { get; set; }

        public MathNet.Numerics.LinearAlgebra.Vector MaximumStableGainVector { get; set; }

        public MathNet.Numerics.LinearAlgebra.Vector AddedStableGainVector { get; set; }

        public MathNet.Numerics.LinearAlgebra.Vector BaselineMaximumStableGainVector { get; set; }

        public MathNet.Numerics.LinearAlgebra.Vector ModeledResponseInDb { get; set; }

        /// <summary>
        /// Sets nothing, so the doubles start at zero and the four vector properties stay null
        /// until assigned.
        /// </summary>
        public ChannelEvaluation()
        {
        }
    }
}
