/*
 * Turns lists, int collections and other sequences into a Vector by copying each element,
 * converted to double, into a new array.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using MathNet.Numerics.LinearAlgebra;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class VectorExtensions
    {
        public static Vector ToVector<T>(this IList<T> value)
        {
            var doubleArray = new double[value.Count];
            for (var i = 0; i < value.Count; i++)
            {
                doubleArray[i] = Convert.ToDouble(value[i]);
            }

            return Vector.Create(doubleArray);
        }

        public static Vector ToVector(this ICollection<int> value)
        {
            var doubleArray = new double[value.Count];
            for (var i = 0; i < value.Count; i++)
            {
                // ElementAt uses the index when the collection is a list but otherwise walks the
                // sequence from the start each time, so this loop takes quadratic time for
                // non-list collections.
                doubleArray[i] = value.ElementAt(i);
            }

            return Vector.Create(doubleArray);
        }

        public static Vector ToVector<T>(this IEnumerable<T> value)
        {
            // Inside this generic method the T[] from ToArray binds to the IList<T> overload, the
            // most specific one that applies.
            return value.ToArray().ToVector();
        }
    }
}
