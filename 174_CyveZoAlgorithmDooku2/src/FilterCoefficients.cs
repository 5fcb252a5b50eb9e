/*
 * Holds an IIR numerator B and denominator A and converts them to and from text. The text form is
 * produced by a Ratatosk double-array serializer. ToString writes B then A, and Parse reads the
 * first two brace groups back in that same order, so the two methods must keep that order in step.
 * When no denominator is given, the two-argument constructor substitutes a one-element
 * denominator.
 */
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Dooku2.TypesAndConverters;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Container to hold filter coefficients.
    /// </summary>
    [Serializable]
    public class FilterCoefficients
    {
        /// <summary>
        /// Denominator of IIR filter.
        /// </summary>
        public readonly Vector A;

        /// <summary>
        /// Numerator of IIR filter.
        /// </summary>
        public readonly Vector B;

        /// <summary>
        /// Constructor
        /// </summary>
        public FilterCoefficients()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="b">Numerator.</param>
        /// <param name="a">Denominator.</param>
        public FilterCoefficients(Vector b, Vector a = null)
        {
            if (a == null)
            {
                // Default to unit denominator (no feedback)
                a = new Vector(1, 1);
            }

            A = a;
            B = b;
        }

        public override string ToString()
        {
            var cs = CyveZo.Ratatosk.ValueSerializer.CreateSerializer(typeof(Double[]));
            var sa =  cs.Serialize(A.ToArray());
            // B comes first in the text, which is the order Parse relies on.
            return cs.Serialize(B.ToArray()) + "," + sa;
        }

        public static FilterCoefficients Parse(string value)
        {
            var s = CyveZo.Ratatosk.ValueSerializer.CreateSerializer(typeof(Double[]));
            // The non-greedy pattern matches each brace-delimited array on its own. A string with
            // fewer than two groups makes matches[1] throw.
            var regex = new System.Text.RegularExpressions.Regex(@"{(.*?)}");
            var matches = regex.Matches(value);
            return new FilterCoefficients((Double[])s.Deserialize(matches[0].Value), (Double[]) s.Deserialize(matches[1].Value));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            var fc = obj as FilterCoefficients;
            // The static Equals handles null fields on either side before comparing the vectors.
            return fc != null && (Equals(A, fc.A) && Equals(B, fc.B));
        }

        public override int GetHashCode()
        {
            // A and B are dereferenced here, so an instance built with the parameterless
            // constructor, whose fields are null, throws.
            return EqualsHelper.ShiftAndWrap(A.GetHashCode(), 2) ^ B.GetHashCode();
        }
    }
}
