/*
 * Generates sequences of +1 and -1 with lengths 2^n - 1 from 3 to 4095 by running a feedback shift
 * register, with one fixed tap mask per supported length.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1
{
    public class Mls
    {
        /// <summary>
        /// Keys are the supported lengths; values are the tap masks ANDed with the register.
        /// </summary>
        private static readonly Dictionary<int, int> PolyMls = new Dictionary<int, int>
            {
                {3, 3},
                {7, 5},
                {15, 9},
                {31, 18},
                {63, 33},
                {127, 65},
                {255, 177},
                {511, 264},
                {1023, 576},
                {2047, 1026},
                {4095, 2124},
            };

        /// <summary>
        /// Lengths GetMls and PolyMask accept; any other length throws KeyNotFoundException.
        /// </summary>
        public static int[] PossibleMlsSequence => PolyMls.Keys.ToArray();

        public static int PolyMask(int nMask) { return PolyMls[nMask]; }

        public static Vector GetMls(int length)
        {
            int mToBin = PolyMls[length];
            // The register starts all ones, so the first output is the parity of the mask itself.
            var shiftReg = (ushort) 0xFFFF;
            var lMax = (short) length;
            Vector mls = Vector.Zeros(length);
            for (var i = 0; i < length; i++)
            {
                var output = (short) (shiftReg & (short) mToBin);
                // XOR-folding halves reduces the masked bits to their parity in bit 0.
                short result = (short) (output ^ (output >> 8));
                result = (short) (result ^ (result >> 4));
                result = (short) (result ^ (result >> 2));
                result = (short) (result ^ (result >> 1));
                result = (short) (result & 1);
                // ANDing with the length keeps only the low n bits before the shift, so the
                // register stays n + 1 bits at most.
                shiftReg = (ushort) (shiftReg & (ushort) lMax);
                shiftReg = (ushort) (shiftReg << 1);
                shiftReg = (ushort) (shiftReg + result);
                // Parity 0 maps to +1 and parity 1 to -1.
                mls[i] = (-2) * result + 1;
            }
            return mls;
        }
    }
}
