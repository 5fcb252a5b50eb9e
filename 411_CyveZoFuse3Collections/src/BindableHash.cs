using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CyveZo.Fuse3.Collections
{
    /// <summary>
    /// A dictionary keyed by name whose entries views bind to by key; adding an existing key
    /// replaces its value, and every change is told to the bindings.
    /// </summary>
    public class BindableHash<T> : IBindableHash<T>
    {
        private const string IndexerName = "Item[]";

        private readonly Dictionary<string, T> _Items = new Dictionary<string, T>();

        public event PropertyChangedEventHandler PropertyChanged;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public BindableHash()
        {
        }

        public BindableHash(params Tuple<string, T>[] tuples)
        {
            foreach (var tuple in tuples ?? new Tuple<string, T>[0])
            {
                _Items[tuple.Item1] = tuple.Item2;
            }
        }

        public virtual T this[string key]
        {
            get { return _Items.TryGetValue(key, out var value) ? value : default; }
            set
            {
                _Items[key] = value;
                OnChanged();
            }
        }

        public ICollection<string> Keys => _Items.Keys;

        public ICollection<T> Values => _Items.Values;

        public int Count => _Items.Count;

        public bool IsReadOnly => false;

        public void Add(string key, T value)
        {
            this[key] = value;
        }

        public void Add(KeyValuePair<string, T> item)
        {
            this[item.Key] = item.Value;
        }

        public void AddTuple(Tuple<string, T> tuple)
        {
            this[tuple.Item1] = tuple.Item2;
        }

        public bool Remove(string key)
        {
            if (!_Items.Remove(key))
                return false;
            OnChanged();
            return true;
        }

        public bool Remove(KeyValuePair<string, T> item)
        {
            return ((ICollection<KeyValuePair<string, T>>)_Items).Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            _Items.Clear();
            OnChanged();
        }

        public bool ContainsKey(string key) => _Items.ContainsKey(key);

        public bool Contains(KeyValuePair<string, T> item) => ((ICollection<KeyValuePair<string, T>>)_Items).Contains(item);

        public bool TryGetValue(string key, out T value) => _Items.TryGetValue(key, out value);

        public void CopyTo(KeyValuePair<string, T>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, T>>)_Items).CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<string, T>> GetEnumerator() => _Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IndexerName));
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
