using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A read-only dictionary of symbols by key, that enumerates its values.
    /// </summary>
    public class ReadOnlyDictionary<TKey, TValue> : IEnumerable<TValue>
    {
        private readonly IDictionary<TKey, TValue> _items;

        public ReadOnlyDictionary(IDictionary<TKey, TValue> items)
        {
            // A view of the given dictionary: later changes to it show through.
            _items = items ?? throw new ArgumentNullException(nameof(items));
        }

        public ReadOnlyDictionary(ReadOnlyDictionary<TKey, TValue> items)
        {
            _items = new Dictionary<TKey, TValue>(items._items);
        }

        public ReadOnlyDictionary(IEnumerable<TValue> items, Func<TValue, TKey> keySelector)
        {
            _items = items.ToDictionary(keySelector);
        }

        public TValue this[TKey key] => _items[key];

        public IEnumerable<TKey> Keys => _items.Keys;

        public IEnumerable<TValue> Values => _items.Values;

        public int Count => _items.Count;

        public Dictionary<TKey, TValue> ToDictionary() => new Dictionary<TKey, TValue>(_items);

        public bool ContainsKey(TKey key) => _items.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);

        public IEnumerator<TValue> GetEnumerator() => _items.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
