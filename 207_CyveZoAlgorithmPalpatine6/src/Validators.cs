/*
 * Extension methods for MathNet vectors that check every element lies within an inclusive range.
 * The second overload checks the vector length first. Any failure throws
 * PropertyValidationException.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    public static class Validators
    {
        public static void Validate( this Vector v, double minValue, double maxValue )
        {
            // Only the largest and smallest elements are compared, so the bounds are inclusive;
            // for example, a range of [0:10] accepts 10 but rejects 10.5.
            if (((IEnumerable<double>)v).Max() > maxValue || ((IEnumerable<double>)v).Min() < minValue)
            {
                throw new PropertyValidationException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "Number is out of range [{0}:{1}]", minValue, maxValue ) );
            }
        }

        public static void Validate( this Vector v, double minValue, double maxValue, int length )
        {
            // Length is checked first, so a vector of the wrong size fails on size even when its
            // values are in range.
            if (v.Length != length)
            {
                throw new PropertyValidationException( "There shall be " + length + " elements in the vector" );
            }

            v.Validate( minValue, maxValue );
        }
    }
}
