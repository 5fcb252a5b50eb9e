/*
 * Holds an integer scaling value and a vector of FIR coefficients, and converts them to and from
 * text. ToString writes the scaling, a semicolon, and then the coefficients serialized as a double
 * array. Parse reads the scaling from the text before the first semicolon and the coefficients
 * from the first {...} group.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// Feedback FIR and scaling coefficients at filtering layer
    /// </summary>
    [Serializable]
    public class FirCoefficients
    {
        public int Scaling;
        /// <summary>
        /// Starts as a zero-length vector, so ToString on an instance built with the parameterless
        /// constructor still has a vector to read.
        /// </summary>
        public Vector Coefficients = new Vector(0);

        public FirCoefficients()
        {
            
        }
        public FirCoefficients(int scale, Vector coeff)
        {
            this.Scaling = scale;
            this.Coefficients = coeff;
        }

        public override string ToString()
        {
            var serializer = ValueSerializer.CreateSerializer(typeof(double[]));
            var firCoefficients = serializer.Serialize(Coefficients.ToArray());
            var scaling = Scaling.ToString();
            return $"{scaling};{firCoefficients}";
        }

        public static FirCoefficients Parse(string value)
        {
            var serializer = ValueSerializer.CreateSerializer(typeof(double[]));
            var regex = new Regex("{(.*?)}");
            var v = regex.Matches(value);
            var firScaling = value.Split(new[] {';'}).First();
            var fc = new FirCoefficients();
            // int.Parse throws if the text before the first semicolon is not an integer. This
            // happens, for example, when the text has no semicolon and starts with the array.
            fc.Scaling = int.Parse(firScaling);
            fc.Coefficients = (double[]) serializer.Deserialize(v[0].Value);
            return fc;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            FirCoefficients other = obj as FirCoefficients;
            return 
                other != null 
                && (Equals(Scaling, other.Scaling)
                    && Equals(Coefficients, other.Coefficients));
        }

        /// <summary>
        /// A constant hash, as in FilterCoefficients: it agrees with Equals, but every instance
        /// shares one bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return 1;
        }
    }
}
