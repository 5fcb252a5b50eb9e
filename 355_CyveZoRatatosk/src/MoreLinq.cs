using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Ratatosk
{
    public static class MoreLinq
    {
        /// <summary>
        /// Indicates whether the specified sequence is <c>NULL</c> or empty.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> t)
        {
            // ReSharper disable PossibleMultipleEnumeration
            return t == null || !t.Any();
        }

        /// <summary>
        /// Returns all distinct elements of the given source, where "distinctness"
        /// is determined via a projection and the default equality comparer for the projected type.
        /// </summary>
        /// <remarks>
        /// This operator uses deferred execution and streams the results, although
        /// a set of already-seen keys is retained. If a key is seen multiple times,
        /// only the first element with that key is returned.
        /// </remarks>
        /// <typeparam name="TSource">Type of the source sequence</typeparam>
        /// <typeparam name="TKey">Type of the projected element</typeparam>
        /// <param name="source">Source sequence</param>
        /// <param name="keySelector">Projection for determining "distinctness"</param>
        /// <returns>A sequence consisting of distinct elements from the source sequence,
        /// comparing them by the specified key projection.</returns>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Not important here")]
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source,
                                                                             Func<TSource, TKey> keySelector)
        {
            var knownKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                // HashSet.Add returns false for a key already seen, so only the first element for
                // each key is yielded.
                if (knownKeys.Add(keySelector(element)))
                    yield return element;
            }
        }

        /// <summary>
        /// Formats as {k1=v1,k2=v2} with no spaces; a null value throws NullReferenceException.
        /// </summary>
        public static string DictionaryToString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return "{" +
                   string.Join(",",
                               dictionary.Select(kv => kv.Key.ToString() + "=" + kv.Value.ToString()).ToArray())
                   + "}";
        }

        /// <summary>
        /// Returns the only element of a sequence that satisfies the specified condition, and the sequence's default value if no such element exists;
        /// throws an exception with the specified error message if more than one element satisfies the condition.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of the sequence.</typeparam>
        /// <param name="source">An <see cref="IEnumerable{T}"/> to return a single element from.</param>
        /// <param name="predicate">A function to test an element for a condition.</param>
        /// <param name="errorMessage">The exception message to be used if the sequence contains more than one matching element.</param>
        /// <returns>
        /// The single element of the sequence that satisfies the condition, or the sequence's default value if no such element exists.
        /// </returns>
        public static TSource SingleOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate, string errorMessage)
        {
            try
            {
                return source.SingleOrDefault(predicate);
            }
            catch (InvalidOperationException ex)
            {
                throw new InvalidOperationException(errorMessage, ex);
            }
        }
    }
}
