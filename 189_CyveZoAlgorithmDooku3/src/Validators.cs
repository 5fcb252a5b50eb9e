/*
 * Extension methods that throw PropertyValidationException when a vector has an element outside an
 * inclusive range or, in the second overload, the wrong number of elements.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using System.Globalization;
    using System.Linq;
    using MathNet.Numerics.LinearAlgebra;
    using CyveZo.Ratatosk.Product;

    public static class Validators
    {
        public static void Validate(this Vector v, double minValue, double maxValue)
        {
            // Bounds are inclusive, so an element equal to minValue or maxValue passes.
            if (v.Max() > maxValue || v.Min() < minValue)
            {
                throw new PropertyValidationException(string.Format(CultureInfo.InvariantCulture, "Number is out of range [{0}:{1}]", minValue, maxValue));
            }
        }

        public static void Validate(this Vector v, double minValue, double maxValue, int length)
        {
            // Length is checked first, so a vector that is both the wrong length and out of range
            // reports the length.
            if (v.Length != length)
            {
                throw new PropertyValidationException("There shall be " + length + " elements in the vector");
            }

            v.Validate(minValue, maxValue);
        }
    }
}
