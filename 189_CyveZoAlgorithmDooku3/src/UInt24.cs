/*
 * Range of an unsigned 24-bit integer: 0 to 2^24 - 1.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using System.Diagnostics.CodeAnalysis;

    public static class UInt24
    {
        public const uint MinValue = 0;
        public const uint MaxValue = 16777215;
    }
}
