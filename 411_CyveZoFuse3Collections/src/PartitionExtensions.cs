using System.Collections.Generic;
using System.Linq;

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
            return source.Chunk(size);
        }
    }
}
