/*
 * Converts seconds to microseconds; for example, 0.000064 s becomes 64.
 */
namespace CyveZo.Algorithm.Palpatine6
{
    public static class MicroSecondsExtension
    {
        static double MICROSECONDS = 1000000.0f;

        public static double ToMicroSeconds(this double value)
        {
            return value * MICROSECONDS;
        }
    }
}
