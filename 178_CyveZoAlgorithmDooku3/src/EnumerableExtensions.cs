/*
 * Adds HasDuplicates to any sequence, either with the default equality or with a given comparer
 * such as DfsModeComparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku3
{
    public static class EnumerableExtensions
    {
        public static bool HasDuplicates<T>(this IEnumerable<T> subjects)
        {
            return HasDuplicates(subjects, EqualityComparer<T>.Default);
        }
        public static bool HasDuplicates<T>(this IEnumerable<T> subjects, IEqualityComparer<T> comparer)
        {
            if (subjects == null)
            {
                throw new ArgumentNullException("subjects");
            }
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            var set = new HashSet<T>(comparer);
            // Add returns false for an element already in the set, and Any stops at the first such
            // element. So A, B, A, C is read only up to the second A, and an empty sequence gives
            // false.
            return subjects.Any(s => !set.Add(s));
        }
    }
}
