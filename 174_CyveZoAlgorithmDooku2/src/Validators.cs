using System.Linq;
using System.Globalization;

using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Product;

// ReSharper disable CheckNamespace
namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Provides method for validating vector values.
    /// </summary>
    public static class Validators
    {
        /// <summary>
        /// Validates the range of a vector.
        /// </summary>
        /// <param name="v">The vector.</param>
        /// <param name="minValue">Min. value of the allowed range.</param>
        /// <param name="maxValue">Max. value of the allowed range.</param>
        /// <exception cref="PropertyValidationException">The number in vector is out of the given range.</exception>
        public static void Validate(this Vector v, double minValue, double maxValue)
        {
            // The bounds are inclusive. A vector with no elements may make Max or Min throw before
            // any range check is done.
            if (v.Max() > maxValue || v.Min() < minValue)
                throw new PropertyValidationException(string.Format(CultureInfo.InvariantCulture,
                    "Number is out of range [{0}:{1}]", minValue, maxValue));
        }

        /// <summary>
        /// Validates the elements of vector.
        /// </summary>
        /// <param name="v">The vector.</param>
        /// <param name="minValue">Min. value of the allowed range.</param>
        /// <param name="maxValue">Max. value of the allowed range.</param>
        /// <param name="length">The number of elements.</param>
        /// <exception cref="PropertyValidationException">There are less/more elements in vector than expected or the number in vector is out of the given range.</exception>
        public static void Validate(this Vector v, double minValue, double maxValue, int length)
        {
            // The length is checked before the range, so a vector of the wrong size reports the
            // length error even when its values are out of range.
            if (v.Length != length)
                throw new PropertyValidationException("There shall be " + length + " elements in the vector");

            v.Validate(minValue, maxValue);
        }
    }
}
