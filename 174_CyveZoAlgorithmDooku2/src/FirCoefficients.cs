/*
 * Holds a FIR coefficient vector with an integer scaling and converts them to and from text. The
 * text form is the scaling in invariant culture, then ";", then the coefficient array as written
 * by the Ratatosk double-array serializer. Parse reads the scaling from before the first ";" and
 * the coefficients from the first brace group. When the parameterless constructor is used,
 * Coefficients starts as an empty vector.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Algorithm.Dooku2.TypesAndConverters;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Container to hold filter coefficients.
    /// </summary>
    [Serializable]
    public class FirCoefficients
    {
        /// <summary>
        /// Scaling of the FIR filter.
        /// </summary>
        public readonly Int32 Scaling;

        /// <summary>
        /// Coefficients of the FIR filter.
        /// </summary>
        public readonly Vector Coefficients = new Vector(0);

        /// <summary>
        /// Constructor
        /// </summary>
        public FirCoefficients()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scale">Scaling.</param>
        /// <param name="coefficients">Coefficients.</param>
        public FirCoefficients(int scale, Vector coefficients )
        {
            Scaling = scale;
            Coefficients = coefficients;
        }

        public override string ToString()
        {
            var cs = ValueSerializer.CreateSerializer(typeof(Double[]));
            var sa = cs.Serialize(Coefficients.ToArray());
            // Invariant culture keeps the scaling free of culture-specific characters such as
            // group separators, so for example 3 is written as "3;" followed by the array.
            return Scaling.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + sa;
        }

        public static FirCoefficients Parse(string value)
        {
            var s = ValueSerializer.CreateSerializer(typeof(Double[]));
            var regex = new Regex(@"{(.*?)}");
            MatchCollection matches = regex.Matches(value);

            // Int32.Parse uses the current culture and throws if the text before the first ";" is
            // not an integer. A string with no brace group makes matches[0] throw.
            return new FirCoefficients(Int32.Parse(value.Split(';').First()), (Double[]) s.Deserialize(matches[0].Value));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            FirCoefficients fc = obj as FirCoefficients;
            // Equals(Scaling, fc.Scaling) boxes both ints and compares them by value.
            return fc != null && (Equals(Scaling, fc.Scaling) && Equals(Coefficients, fc.Coefficients));
        }

        public override int GetHashCode()
        {
            return EqualsHelper.ShiftAndWrap(Coefficients.GetHashCode(), 2) ^ Scaling.GetHashCode();
        }

    }
}
