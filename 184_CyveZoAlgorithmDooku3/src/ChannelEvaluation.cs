/*
 * Plain data holder with settable properties and no logic or validation, pairing scalar double
 * results with MathNet vectors.
 */
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku3
{
    public class ChannelEvaluation
    {
        public double OutputError { get; set; }
        public double ReducedOutputError { get; set; }
        public double MaximumStableGain { get; set; }
        public double AddedStableGain { get; set; }
        /// <summary>
        /// Vector properties start as null until a caller assigns them, so readers must check
        /// before use.
        /// </summary>
        public Vector MaximumStableGainVector { get; set; }
        public Vector AddedStableGainVector { get; set; }
        public Vector BaselineMaximumStableGainVector { get; set; }

        public Vector ModeledResponseInDb { get; set; }
    }
}
