/*
 * Range of unsigned 24-bit integers: 0 to 16777215.
 */
namespace CyveZo.Algorithm.Dooku1
{
    public static class UInt24
    {
        public const uint MinValue = 0x000000;
        public const uint MaxValue = 0xFFFFFF;
    }
}
