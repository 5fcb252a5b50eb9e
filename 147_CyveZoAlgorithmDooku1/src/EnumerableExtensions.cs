/*
 * Reports whether a sequence has a repeated element. Each item is added to a HashSet built with
 * the given comparer, and Any stops at the first Add that fails. An empty sequence gives false,
 * and a null argument throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku1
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
                throw new ArgumentNullException("subjects");

            if (comparer == null)
                throw new ArgumentNullException("comparer");
            
            var lookup = new HashSet<T>(comparer);
            return subjects.Any(x => !lookup.Add(x));
        }
    } 
}
