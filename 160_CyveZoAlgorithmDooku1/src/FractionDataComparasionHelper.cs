using System;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1
{
    public static class FractionDataComparasionHelper
    {
        public static bool AlmostEqual(this double a, double b)
        {
            return MaxUnitsAllowedEqual(a, b, DefaultMaxAllowedUnit);
        }

        public static BoolVector AlmostEqual(this Vector a, double b)
        {
            bool[] temp = new bool[a.Length];
            for (int i = 0; i < temp.Length; i++)
                temp[i] = (MaxUnitsAllowedEqual(a[i], b, DefaultMaxAllowedUnit));

            return new BoolVector(temp);
        }

        /// <summary>
        /// Compares two double precision floating point numbers with a maximum number of units difference.
        /// </summary>
        /// <param name="a">Left-hand number in comparsion.</param>
        /// <param name="b">Right-hand number in comparsion.</param>
        /// <param name="maxUnitsAllowed">Maximum unit allowed difference for the two numbers.</param>
        /// <returns><c>True</c>, if the unit difference is within the allowed range. Otherwise <c>False</c>.</returns>
        public static bool MaxUnitsAllowedEqual(double a, double b, Int64 maxUnitsAllowed)
        {
            // The default tolerance is 1, so the smallest value this check accepts is 1.
            if (maxUnitsAllowed <= 0) throw new ArgumentOutOfRangeException(nameof(maxUnitsAllowed), maxUnitsAllowed, "Must be positive.");

            if (double.IsNaN(a) || double.IsNaN(b))
                return false;

            if (double.IsInfinity(a) || double.IsInfinity(b))
                return a.Equals(b);

            Int64 aInt = BitConverter.DoubleToInt64Bits(a);
            if (aInt < 0)
                aInt = Int64.MinValue - aInt;

            Int64 bInt = BitConverter.DoubleToInt64Bits(b);
            if (bInt < 0)
                bInt = Int64.MinValue - bInt;

            // The difference is taken as an unsigned magnitude, since it can exceed
            // Int64.MaxValue for operands far apart with opposite signs.
            ulong diff = unchecked(aInt >= bInt ? (ulong)(aInt - bInt) : (ulong)(bInt - aInt));
            if (diff <= (ulong)maxUnitsAllowed)
                return true;

            return false;

        }

        /// <summary>
        /// This is a mutable static, so changing it alters every AlmostEqual call in the process.
        /// </summary>
        public static Int64 DefaultMaxAllowedUnit = 1;
    }
}
