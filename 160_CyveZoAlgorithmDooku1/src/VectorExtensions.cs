/*
 * Turns lists, integer collections and sequences into vectors of doubles.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1
{
    public static class VectorExtensions
    {
        public static Vector ToVector<T>(this IList<T> value)
        {
            var array = new double[value.Count];
            for (var i = 0; i < value.Count; i++)
            {
                array[i] = System.Convert.ToDouble(value[i]);
            }
            return Vector.Create(array);
        }

        public static Vector ToVector(this ICollection<int> value)
        {
            var array = new double[value.Count];
            for (var i = 0; i < value.Count; i++)
            {
                // ElementAt walks non-indexed collections from the start on each call.
                array[i] = value.ElementAt(i);
            }
            return Vector.Create(array);
        }

        public static Vector ToVector<T>(this IEnumerable<T> value)
        {
            // The array is an IList<T>, so this call selects the IList overload, which does the
            // conversion.
            return value.ToArray().ToVector();
        }
    }
}
