/*
 * Detects whether a sequence repeats an element, using the default equality comparer unless one is
 * supplied; null arguments throw ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku2
{
    public static class EnumerableExtensions
    {
        public static bool HasDuplicates<T>(this IEnumerable<T> subjects)
        {
            return subjects.HasDuplicates(EqualityComparer<T>.Default);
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

            var hashSet = new HashSet<T>(comparer);
            // Any stops at the first element the set refuses to add, so enumeration ends at the
            // first duplicate; an empty sequence returns false.
            return subjects.Any(s => !hashSet.Add(s));
        }
    }
}
