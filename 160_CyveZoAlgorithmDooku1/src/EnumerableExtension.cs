/*
 * Pairs each element with its zero-based position, lazily, through the indexed Select overload.
 */
namespace CyveZo.Algorithm.Dooku1
{
    using System.Collections.Generic;
    using System.Linq;

    public static class EnumerableExtension
    {
        public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> self) => self.Select((item, index) => (item, index));
    }
}
