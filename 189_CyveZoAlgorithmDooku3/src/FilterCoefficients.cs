using System;
using System.Linq;
using System.Text.RegularExpressions;
using CyveZo.Algorithm.Dooku3.TypesAndConverters;
using CyveZo.Ratatosk;
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedMember.Global

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Data container intended for representing and comparing Matlab filter coefficients.
    /// </summary>
    [Serializable]
    public class FilterCoefficients
    {
        /// <summary>
        /// Without a denominator the filter gets a = [1], i.e. a pure numerator (FIR) filter.
        /// </summary>
        public FilterCoefficients(MathNet.Numerics.LinearAlgebra.Vector b, MathNet.Numerics.LinearAlgebra.Vector a = null)
        {
            if (a == null)
                // Default denominator
                a = new MathNet.Numerics.LinearAlgebra.Vector(1, 1d);

            // Numerator
            B = b;
            // Denominator
            A = a;
        }

        public readonly MathNet.Numerics.LinearAlgebra.Vector A;
        public readonly MathNet.Numerics.LinearAlgebra.Vector B;

        // We need the default constructor to support TestRig serialization
        public FilterCoefficients() { }

        /// <summary>
        /// Returns serialized string for use with deserialization from several CyveZo tools.
        /// Serializes the numerator and denominator vectors as CyveZo format.
        /// </summary>
        /// <returns>Serialized coefficients</returns>
        public override string ToString()
        {
            var serializer = ValueSerializer.CreateSerializer(typeof(double[]));
            string aStr = serializer.Serialize(A.ToArray());
            string bStr = serializer.Serialize(B.ToArray());

            // B comes first and A second, matching the order Parse reads them back.
            return bStr + "," + aStr;
        }

        /// <summary>
        /// Create FilterCoefficients from a string.
        /// </summary>
        /// <param name="value">Value to parse.</param>
        /// <returns>Parsed FilterCoefficients object.</returns>
        public static FilterCoefficients Parse(string value)
        {
            var serializer = ValueSerializer.CreateSerializer(typeof(double[]));

            // Takes each {...} group in order; Parse needs two groups, numerator first, or the
            // indexing throws.
            var regEx = new Regex("{(.*?)}");
            var options = regEx.Matches(value);
            var b = (double[])serializer.Deserialize(options[0].Value);
            var a = (double[])serializer.Deserialize(options[1].Value);
            return new FilterCoefficients((MathNet.Numerics.LinearAlgebra.Vector)b, (MathNet.Numerics.LinearAlgebra.Vector)a);
        }

        /// <summary>
        /// Overload required to compare two FilterCoefficient objects to use the Regression methodology.
        /// </summary>
        /// <param name="obj">Other object to compare.</param>
        /// <returns>If objects are equal, returns true.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var coefficients = obj as FilterCoefficients;
            // Uses static object.Equals, so the comparison goes through the vectors' own Equals.
            return coefficients != null && (Equals(A, coefficients.A) && Equals(B, coefficients.B));
        }

        // Hash code consistent with Equals.
        public override int GetHashCode()
        {
            unchecked
            {
                // A is shifted before combining so swapping A and B changes the hash.
                return EqualsHelper.ShiftAndWrap(A.GetHashCode(), 2) ^ B.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Lets filter coefficients be read and written as text through the common value serializer.
    /// </summary>
    public class FilterCoefficientsSerializer : ValueSerializer, IStringSerializer<FilterCoefficients>
    {
        public FilterCoefficients FromString(string text)
        {
            return FilterCoefficients.Parse(text);
        }

        public string ToString(FilterCoefficients instance)
        {
            return instance.ToString();
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((FilterCoefficients)value);
        }
    }
}
