/*
 * Range limits for signed 24-bit fractions: -1 up to 1 minus 2^-23.
 */
using Num = System.Numerics;

namespace CyveZo.Algorithm.Dooku1
{
    public static class Fix24
    {
        public const double MinValue = -1; //sign range
        public const double MaxValue = (8388607f / 8388608);
    }
}
