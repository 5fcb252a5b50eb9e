/*
 * Range of a signed 48-bit integer, held in a long: -2^47 to 2^47 - 1.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using System.Diagnostics.CodeAnalysis;

    public static class Int48
    {
        public const long MinValue = -140737488355328;
        public const long MaxValue = 140737488355327;
    }
}
