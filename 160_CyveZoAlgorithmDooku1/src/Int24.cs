/*
 * Range of signed 24-bit integers: -8388608 to 8388607.
 */
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1
{
    public static class Int24
    {
        public const int MinValue = -0x800000;
        public const int MaxValue = 0x7fffff;
    }
}
