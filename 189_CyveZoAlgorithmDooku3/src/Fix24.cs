/*
 * Range of a signed 24-bit fraction: -1 up to 1 minus 2^-23.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public static class Fix24
    {
        public const double MinValue = -1;
        public const double MaxValue = 0.99999988079071;
    }
}
