/*
 * Appends items from collection that the list does not yet hold; duplicates inside collection are
 * added only once.
 */
using System.Collections.Generic;

namespace CyveZo.Ratatosk
{
    public static class ExList
    {
        public static void AddRangeWithCheck<T>(this List<T> list, IEnumerable<T> collection)
        {
            foreach (T item in collection)
            {
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }
        }
    }
}
