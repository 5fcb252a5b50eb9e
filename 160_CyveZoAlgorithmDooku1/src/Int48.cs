/*
 * Range of signed 48-bit integers: -2^47 to 2^47 - 1.
 */
namespace CyveZo.Algorithm.Dooku1
{
    public static class Int48
    {
        public const long MinValue = -0x800000000000;
        public const long MaxValue = 0x7FFFFFFFFFFF;
    }
}
