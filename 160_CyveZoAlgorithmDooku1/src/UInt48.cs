/*
 * Range of unsigned 48-bit integers: 0 to 2^48 - 1.
 */
namespace CyveZo.Algorithm.Dooku1
{
    public static class UInt48
    {
        public const ulong MinValue = 0;
        public const ulong MaxValue = 0xFFFFFFFFFFFF;
    }
}
