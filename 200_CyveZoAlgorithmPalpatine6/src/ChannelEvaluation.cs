using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    ///Used to hold the evaluation of a channel gain.
    /// </summary>
    public class ChannelEvaluation
    {
   

        /// <summary>
        /// Gets or sets the output error.
        /// </summary>
        public double OutputError { get; set; }

        /// <summary>
        /// Gets or sets the reduced output error.
        /// </summary>
        public double ReducedOutputError { get; set; }

        /// <summary>
        /// Gets or sets the maximum stable gain.
        /// </summary>
        public double MaximumStableGain { get; set; }

        /// <summary>
        /// Gets or sets the added stable gain.
        /// </summary>
        public double AddedStableGain { get; set; }


        /// <summary>
        /// Gets or sets the maximum stable gain vector.
        /// </summary>
        public Vector MaximumStableGainVector { get; set; }

        /// <summary>
        /// Gets or sets the added stable gain vector.
        /// </summary>
        public Vector AddedStableGainVector { get; set; }

        /// <summary>
        /// Gets or sets the baseline maximum stable gain vector.
        /// </summary>
        public Vector BaselineMaximumStableGainVector { get; set; }

        

    }
}
