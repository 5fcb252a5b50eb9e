using System;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Floating-point comparison by units in the last place (ULPs) instead of by absolute
    /// difference.
    /// </summary>
    public static class FractionDataComparasionHelper
    {
        public static long DefaultMaxAllowedUnit = 0X01;

        /// <summary>
        /// Check if data identical to the Defined Max Allow Units
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <returns></returns>
        public static bool AlmostEqual(this double A, double B)
        {
            // A default of one ULP accepts only neighbouring doubles; DefaultMaxAllowedUnit is a
            // mutable static, so changing it affects every caller.
            return MaxUnitsAllowedEqual(A, B, DefaultMaxAllowedUnit);
        }

        /// <summary>
        /// Check if data is equal, with a max diferrence.
        /// Sample Below 
        /// http://stackoverflow.com/questions/7612258/understanding-unit-in-last-place-and-max-ulps-for-a-sanity-test-on-floating-p
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="MaxUnitsAllowed"></param>
        /// <returns></returns>
        static public bool MaxUnitsAllowedEqual(double A, double B, long MaxUnitsAllowed)
        {
            // Zero or a negative tolerance throws instead of falling back to exact equality.
            if (MaxUnitsAllowed <= 00) throw new ArgumentOutOfRangeException("MaxUnitsAllowed", MaxUnitsAllowed, "Must be positive.");
            if (double.IsNaN(A) || double.IsNaN(B))
            {
                // NaN is never equal to anything, itself included.
                return false;
            }

            if(double.IsInfinity(A) || double.IsInfinity(B))
            {
                // Infinities match only an infinity of the same sign.
                return A.Equals(B);
            }

            long IntA = BitConverter.DoubleToInt64Bits(A);
            // Maps negative doubles onto a lexicographic integer order, so the integer distance
            // counts ULPs across zero, and +0 and -0 compare as equal.
            if (IntA < 0) IntA = Int64.MinValue - IntA;
            long IntB = BitConverter.DoubleToInt64Bits(B);
            if (IntB < 0) IntB = Int64.MinValue - IntB;

            // The distance is kept unsigned so operands far apart with opposite signs cannot overflow it.
            ulong Distance = unchecked(IntA >= IntB ? (ulong)(IntA - IntB) : (ulong)(IntB - IntA));
            if (Distance <= (ulong)MaxUnitsAllowed)
            {
                return true;
            }

            return false;
            }
        }
}
