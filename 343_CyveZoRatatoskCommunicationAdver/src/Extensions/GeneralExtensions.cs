/*
 * Tells whether a sequence holds a repeated element. It stops at the first repeat, because
 * HashSet.Add returns false for a value already present; an empty sequence gives false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Communication.Advertisement.Extensions
{
    internal static class GeneralExtensions
    {
        public static bool ContainsDuplicates<T>(this IEnumerable<T> sequence)
        {
            if (sequence == null)
            {
                throw new ArgumentNullException(nameof(sequence));
            }

            var keys = new HashSet<T>();
            return sequence.Any(it => !keys.Add(it));
        }
    }
}
