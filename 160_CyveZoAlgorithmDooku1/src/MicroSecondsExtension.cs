/*
 * Scales a value by one million for microsecond units, so 0.002 becomes 2000.
 */
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1
{
    public static class MicroSecondsExtension
    {
        private static double MICROSECONDS = 1e6;

        public static double ToMicroSeconds(this double value)
        {
            return value*MICROSECONDS;
        }
    }
}
