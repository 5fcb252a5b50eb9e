using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A read-only dictionary of symbols by key, that enumerates its values; handed on as an IDictionary it is read-only.
    /// </summary>
    public class ReadOnlyDictionary<TKey, TValue> : IEnumerable<TValue>, IDictionary<TKey, TValue>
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

        TValue IDictionary<TKey, TValue>.this[TKey key] { get => _items[key]; set => throw new NotSupportedException(); }

        ICollection<TKey> IDictionary<TKey, TValue>.Keys => _items.Keys;

        ICollection<TValue> IDictionary<TKey, TValue>.Values => _items.Values;

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly => true;

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) => _items.Contains(item);

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => _items.GetEnumerator();

        void IDictionary<TKey, TValue>.Add(TKey key, TValue value) => throw new NotSupportedException();

        bool IDictionary<TKey, TValue>.Remove(TKey key) => throw new NotSupportedException();

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) => throw new NotSupportedException();

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) => throw new NotSupportedException();

        void ICollection<KeyValuePair<TKey, TValue>>.Clear() => throw new NotSupportedException();
    }
}
