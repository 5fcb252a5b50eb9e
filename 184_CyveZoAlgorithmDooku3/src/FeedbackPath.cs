/*
 * Recovers a feedback-path impulse response by circularly cross-correlating an accumulated signal
 * with a maximum length sequence of length nMls. The sequence is created once in the constructor.
 * The correlation result is then scaled, and its mean is removed.
 */
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core.Filter;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Produces a feedback path signal.
    /// </summary>
    public class FeedbackPath
    {
        private readonly int _nMls;
        private readonly Vector _mls;

        public FeedbackPath(int nMls)
        {
            _nMls = nMls;
            _mls = MaximumLengthSequence.GetMaximumLengthSequence(nMls); 
        }

        /// <summary>
        ///  Gets feedback path signal
        /// </summary>
        public Vector ExtractResponse(Vector xsum, long nseg, double qpow)
        {
            return Al_resp3(xsum, nseg, _mls, _nMls, qpow);
        }


        /// <summary>
        ///  Converts xsum to fb impulse response
        /// </summary>
        private static Vector Al_resp3(Vector xsum, long nseg, Vector mls, int nmls, double qpow)
        {
            var fbPathResponse = new Vector(nmls);            
            // Placing xsum next to a copy of itself lets each window starting at i run past the
            // end of xsum into its beginning. This turns each dot product into one lag of a
            // circular correlation.
            var repXsum = Matlab.valcat(xsum, xsum);

            for (var i = 0; i < nmls; ++i)
            {
                fbPathResponse[i] = Matlab.sum(mls*repXsum[slice.init(i, nmls, 1)]);
            }

            // Normalises by power, segment count and length. For example, qpow 0.5, nseg 4 and
            // nmls 255 give a scale of 1/510.
            var scale = 1 / (qpow * nseg * nmls);

            fbPathResponse *= scale;

            // Subtracting the mean makes the returned response sum to zero.
            var offset = Matlab.sum(fbPathResponse) / nmls;

            fbPathResponse -= offset;

            return fbPathResponse;
        }
    }
}
