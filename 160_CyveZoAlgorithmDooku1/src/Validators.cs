/*
 * Range and length checks on vectors that throw PropertyValidationException for out-of-range
 * input.
 */
using System.Globalization;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    public static class Validators
    {
        public static void Validate(this Vector v, double minValue, double maxValue)
        {
            // Bounds are inclusive: elements equal to minValue or maxValue pass.
            if (v.Max() > maxValue || v.Min() < minValue)
            {
                throw new PropertyValidationException(
                    string.Format(CultureInfo.InvariantCulture, "Number is out of range [{0}:{1}]", minValue, maxValue));
            }
        }
        public static void Validate(this Vector v, double minValue, double maxValue, int length)
        {
            // Length is checked before range, so a wrong-length vector reports its length even if
            // its values are also out of range.
            if (v.Length != length)
            {
                throw new PropertyValidationException("There shall be " + length +" elements in the vector");
            }
            Validate(v, minValue, maxValue);
        }
    }
}
