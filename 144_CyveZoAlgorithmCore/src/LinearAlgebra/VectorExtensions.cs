/*
 * Copies list or sequence items into a double array and wraps it as a MathNet Vector.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Core.LinearAlgebra
{
    public static class VectorExtensions
    {
        public static Vector ToVector<T>(this IList<T> value)
        {
            var values = new double[value.Count];
            for (var i = 0; i < value.Count; i++)
            {
                values[i] = System.Convert.ToDouble(value[i]);
            }
            return Vector.Create(values);
        }

        public static Vector ToVector(this ICollection<int> value)
        {
            var values = new double[value.Count];
            for (var i = 0; i < value.Count; i++)
            {
                values[i] = value.ElementAt(i);
            }
            return Vector.Create(values);
        }

        public static Vector ToVector<T>(this IEnumerable<T> value)
        {
            // The array binds to the IList<T> overload, so this does not call itself.
            return value.ToArray().ToVector();
        }
    }
}
