using System;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku2
{
    public static class FractionDataComparasionHelper
    {
        /// <summary>
        /// Default tolerance measured in "units" between two doubles for
        /// the two doubles to still be considered equal
        /// </summary>
        public static Int64 DefaultMaxAllowedUnit = 1; //1 unit is too small in most cases 
        
        /// <summary>
        /// Determines whether or not two double values are equal within a default tolerance
        /// </summary>
        /// <remarks>
        /// By default equal is defined as within 1 IEEE 754 unit of each other.
        /// </remarks>
        public static bool AlmostEqual(this Double a, Double b)
        {
            return MaxUnitsAllowedEqual(a, b, DefaultMaxAllowedUnit);
        }

        /// <summary>
        /// Determines whether or not a double value is equal to every item in another vector within a default tolerance
        /// </summary>
        ///<returns>Vector of booleans</returns>
        /// <remarks>
        /// By default equal is defined as within 1 IEEE 754 unit of each other.
        /// </remarks>
        public static BoolVector AlmostEqual(this Vector a, Double b)
        {
            var returnBoolArray = new bool[a.Length];
            for (int i = 0; i < returnBoolArray.Length; i++)
                returnBoolArray[i] = MaxUnitsAllowedEqual(a[i], b, DefaultMaxAllowedUnit);
            return new BoolVector(returnBoolArray);
        }

        /// <summary>
        /// Determines if two doubles are equal to each other
        /// </summary>
        /// <remarks>http://www.extremeoptimization.com/resources/Articles/Comparing_floating_point_numbers_2012.aspx</remarks>
        public static bool MaxUnitsAllowedEqual(Double a, Double b, Int64 maxUnitsAllowed)
        {
            // A tolerance of zero or less is rejected, so exact bit equality cannot be requested
            // this way.
            if (maxUnitsAllowed <= 0) throw new ArgumentOutOfRangeException("maxUnitsAllowed", maxUnitsAllowed, "Must be positive.");
            // NaN is unordered: It is not equal to anything, including NaN.
            if (Double.IsNaN(a) || Double.IsNaN(b))
                return false;

            // Positive and negative infinity are symmetrical
            if (Double.IsInfinity(a) || Double.IsInfinity(b))
                return a.Equals(b);

            // Convert the doubles to long, preserving sort order by changing negative
            // bit patterns to negative longs
            Int64 aLongBits = BitConverter.DoubleToInt64Bits(a);
            // Maps negative doubles so that integer order matches numeric order; +0 and -0 both
            // map to 0.
            if (aLongBits < 0)
                aLongBits = Int64.MinValue - aLongBits;
            Int64 bLongBits = BitConverter.DoubleToInt64Bits(b);
            if (bLongBits < 0)
                bLongBits = Int64.MinValue - bLongBits;

            // The distance is kept unsigned so operands far apart with opposite signs cannot overflow it.
            UInt64 distance = unchecked(aLongBits >= bLongBits ? (UInt64)(aLongBits - bLongBits) : (UInt64)(bLongBits - aLongBits));
            if (distance <= (UInt64)maxUnitsAllowed) return true;
            return false;

        }
    }
}
