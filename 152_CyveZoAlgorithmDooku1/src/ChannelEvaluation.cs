/*
 * Carries one channel evaluation's results as scalar error and gain figures plus vector
 * properties, with no logic, defaults or checks of its own.
 */
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1 {
    public class ChannelEvaluation {
        public double OutputError {get;set;}
        public double ReducedOutputError {get;set;}
        public double MaximumStableGain {get;set;}
        public double AddedStableGain {get;set;}
        /// <summary>
        /// Each vector is set independently of its scalar counterpart, so nothing here keeps the
        /// two consistent.
        /// </summary>
        public Vector MaximumStableGainVector {get;set;}
        public Vector AddedStableGainVector {get;set;}
        public Vector BaselineMaximumStableGainVector {get;set;}
        public Vector ModeledResponseInDb {get;set;}
    }
}
