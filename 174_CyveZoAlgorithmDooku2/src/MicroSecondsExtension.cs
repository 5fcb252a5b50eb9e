/*
 * Multiplies a value by one million to express it in microseconds, for example 0.0025 gives 2500.
 */
namespace CyveZo.Algorithm.Dooku2
{
    public static class MicroSecondsExtension
    {
        const double Microseconds = 1E6;

        public static double ToMicroSeconds(this double value)
        {
            return value * Microseconds;
        }
    }
}
