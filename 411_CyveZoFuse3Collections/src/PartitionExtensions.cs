using System.Collections.Generic;

namespace CyveZo.Fuse3.Collections
{
    /// <summary>
    /// Splits a sequence into consecutive parts, so each part can be worked on by its own task.
    /// </summary>
    public static class PartitionExtensions
    {
        /// <summary>
        /// Parts of the given size, in order; the last part holds what is left.
        /// </summary>
        public static IEnumerable<IList<T>> Partition<T>(this IEnumerable<T> source, int size)
        {
            var part = new List<T>(size);
            foreach (var item in source)
            {
                part.Add(item);
                if (part.Count == size)
                {
                    yield return part;
                    part = new List<T>(size);
                }
            }

            if (part.Count > 0)
            {
                yield return part;
            }
        }
    }
}
