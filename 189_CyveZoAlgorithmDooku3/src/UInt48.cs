/*
 * Range of an unsigned 48-bit integer: 0 to 2^48 - 1.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using System.Diagnostics.CodeAnalysis;

    public static class UInt48
    {
        public const ulong MinValue = 0;
        public const ulong MaxValue = 281474976710655;
    }
}
