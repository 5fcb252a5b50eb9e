/*
 * Range of a signed 48-bit fraction: -1 up to 1 minus 2^-47.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public static class Fix48
    {
        public const double MinValue = -1;
        public const double MaxValue = 0.9999999999999929;
    }
}
