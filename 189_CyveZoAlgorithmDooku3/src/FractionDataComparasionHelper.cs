using System;

namespace CyveZo.Algorithm.Dooku3
{
    public static class FractionDataComparasionHelper
    {
        /// <summary>
        /// True when the two doubles lie within one IEEE 754 unit of each other.
        /// </summary>
        public static bool AlmostEqual(this double a, double b)
        {
            if (double.IsNaN(a) || double.IsNaN(b))
            {
                return false;
            }

            if (double.IsInfinity(a) || double.IsInfinity(b))
            {
                return a.Equals(b);
            }

            // Negative bit patterns are mapped so that integer order follows numeric order.
            var aBits = BitConverter.DoubleToInt64Bits(a);
            if (aBits < 0)
            {
                aBits = long.MinValue - aBits;
            }

            var bBits = BitConverter.DoubleToInt64Bits(b);
            if (bBits < 0)
            {
                bBits = long.MinValue - bBits;
            }

            return Math.Abs(aBits - bBits) <= 1;
        }
    }
}
