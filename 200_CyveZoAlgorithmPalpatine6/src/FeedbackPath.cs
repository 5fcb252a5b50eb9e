/*
 * Builds a ±1 maximum-length sequence from a shift register at construction, then circularly
 * correlates a summed input against it to estimate a feedback path response. ExtractResponse
 * depends on the _mls vector that the constructor fills, and only lengths listed in MlsXorTable
 * are accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Palpatine6
{
    public class FeedbackPath
    {
        private readonly int _nmls;
        private Vector _mls;

        /// <summary>
        /// Each entry maps a sequence length to its register count followed by four tap indices.
        /// </summary>
        private static readonly Dictionary<int, int[]> MlsXorTable = new Dictionary<int, int[]>()
        {
            {255, new int[] {8, 7, 3, 2, 1}}
        };

        public static int[] PossibleMlsSeucence => MlsXorTable.Keys.ToArray();

        public FeedbackPath(int nmls)
        {
            _nmls = nmls;

            Al_mls(nmls);
        }

        public Vector ExtractResponse(Vector xsum, long nseg, double qpow)
        {
            return Al_resp3(xsum, nseg, _mls, _nmls, qpow);
        }

        private void Al_mls(int nmls)
        {
            // Single throws when nmls has no entry, so unsupported lengths fail here.
            var mls = MlsXorTable.Single(entry => entry.Key == nmls).Value;

            var nreg = mls[0];
            // For 8 registers, 2^8 - 1 = 255, which must equal nmls.
            if (((int)Math.Pow(2.0, nreg) - 1) != nmls) throw new ArgumentException("The nmls length does not fit the algorithm");

            // Registers start at all ones, because an all-zero register would only ever output
            // zeros.
            var regs = Enumerable.Repeat((short)1, nreg).ToArray();
            _mls = new Vector(nmls);
            for (var j = 0; j < nmls; j++)
            {
                var feedbackBit = Xor(regs[mls[1]], regs[mls[2]]);
                feedbackBit = Xor(feedbackBit, regs[mls[3]]);
                feedbackBit = Xor(feedbackBit, regs[mls[4]]);

                // The shift runs from the top down so each value is moved before it is
                // overwritten.
                for (var i = nreg - 2; i >= 0; i--)
                {
                    regs[i + 1] = regs[i];
                }

                regs[0] = feedbackBit;

                // Maps bit 0 to -1 and bit 1 to +1.
                _mls[j] = 2 * feedbackBit - 1;
            }
        }

        private static short Xor(short a, short b)
        {
            return (short)(a ^ b);
        }


        private static Vector Al_resp3(Vector xsum, long nseg, Vector mls, int nmls, double qpow)
        {
            var feedback_path = new Vector(nmls);

            // Holding xsum twice lets every offset n read a full window without wrapping indices,
            // which makes the correlation circular.
            var xsum2 = Matlab.valcat(xsum, xsum);
            for (var n = 0; n < nmls; n++)
            {
                feedback_path[n] = Matlab.sum(mls * xsum2[slice.init(n, nmls, 1)]);
            }

            // For example, qpow 2, nseg 10 and nmls 255 give 1/5100.
            var factor = 1.0 / (qpow * nseg * nmls);
            feedback_path *= factor;

            var mean = (Matlab.sum(feedback_path) / nmls);
            feedback_path -= mean;

            return feedback_path;
        }
    }
}
