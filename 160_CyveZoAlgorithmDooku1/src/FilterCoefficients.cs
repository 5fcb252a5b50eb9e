/*
 * Holds two coefficient vectors, A and B, and turns them into one line of text and back. ToString
 * writes B, then a comma, then A, each as a serialized double array. Parse reads the first two
 * {...} groups in the text and assigns them to B and A in that same order, so the two methods must
 * keep the same order.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyveZo.Algorithm.Dooku1 {
    /// <summary>
    /// Feedback filter (b) and feed-forward (a) coefficients at filtering layer
    /// </summary>
    [Serializable]
    public class FilterCoefficients {
        public Vector A;

        public Vector B;

        public override string ToString() {
            var serializer = ValueSerializer.CreateSerializer(typeof(double[]));
            string a = serializer.Serialize(A.ToArray());
            string b = serializer.Serialize(B.ToArray());
            return $"{b},{a}";
        }

        public static FilterCoefficients Parse(string value) {
            var serializer = ValueSerializer.CreateSerializer(typeof(double[]));
            var regex = new Regex("{(.*?)}");
            var v = regex.Matches(value);
            var fc = new FilterCoefficients();
            fc.B = (double[])serializer.Deserialize(v[0].Value);
            fc.A = (double[])serializer.Deserialize(v[1].Value);
            return fc;
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            FilterCoefficients other = obj as FilterCoefficients;
            return other != null && (Equals(A, other.A) && Equals(B, other.B));
        }

        /// <summary>
        /// The constant hash code agrees with Equals whatever Vector's own hashing does, but every
        /// instance lands in the same hash bucket.
        /// </summary>
        public override int GetHashCode() {
            return 1;
        }
    }
}
