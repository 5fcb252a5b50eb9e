/*
 * Range of a signed 24-bit integer: -2^23 to 2^23 - 1.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using System.Diagnostics.CodeAnalysis;

    public static class Int24
    {
        public const int MinValue = -8388608;
        public const int MaxValue = 8388607;
    }
}
