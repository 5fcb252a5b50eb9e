using System;
using System.Linq;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

// ReSharper disable CheckNamespace
namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Extension methods for make a vector.
    /// </summary>
    public static class VectorExtensions
    {
        /// <summary>
        /// Resize a list into a vector.
        /// </summary>
        /// <typeparam name="T">The type of the list.</typeparam>
        /// <param name="value">The list.</param>
        /// <returns>A vector with the sam size as the list, initialized with the values from the list.</returns>
        public static Vector ToVector<T>(this IList<T> value)
        {
            var vector = new double[value.Count];
            for (int i = 0; i < value.Count; i++)
            {
                vector[i] = Convert.ToDouble(value[i]);
            }
            return Vector.Create(vector);
        }

        /// <summary>
        /// Resize a collection into a vector.
        /// </summary>
        /// <param name="value">The collection.</param>
        /// <returns>A vector with the sam size as the collection, initialized with the values from the collection.</returns>
        public static Vector ToVector(this ICollection<int> value)
        {
            var vector = new double[value.Count];
            for (int i = 0; i < value.Count; i++)
            {
                // ElementAt on a collection that is not a list walks the sequence each time, so
                // this loop costs quadratic time.
                vector[i] = value.ElementAt(i);
            }
            return Vector.Create(vector);
        }

        /// <summary>
        /// Resize an enumerable into a vector.
        /// </summary>
        /// <typeparam name="T">The type of the enumerable.</typeparam>
        /// <param name="value">The enumerable.</param>
        /// <returns>A vector with the sam size as the enumerable, initialized with the values from the enumerable.</returns>
        public static Vector ToVector<T>(this IEnumerable<T> value)
        {
            // ToArray gives a T[], which resolves to the IList<T> overload. This avoids calling
            // this method again.
            return value.ToArray().ToVector();
        }
    }
}
