// Stand-in for Prism (Prism.Core / Prism.Wpf): the Prism and Prism.Common helpers the parts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Prism
{
    /// <summary>An object that knows whether it is the active one of its region.</summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}

namespace Prism.Common
{
    /// <summary>A dictionary of lists: each key holds the values added under it, in order.</summary>
    public class ListDictionary<TKey, TValue> : IDictionary<TKey, IList<TValue>>
    {
        private readonly Dictionary<TKey, IList<TValue>> _inner = new Dictionary<TKey, IList<TValue>>();

        public void Add(TKey key)
        {
            if (!_inner.ContainsKey(key))
                _inner.Add(key, new List<TValue>());
        }

        public void Add(TKey key, TValue value)
        {
            Add(key);
            _inner[key].Add(value);
        }

        public bool Remove(TKey key, TValue value) => _inner.TryGetValue(key, out var list) && list.Remove(value);

        public void Remove(TValue value)
        {
            foreach (var list in _inner.Values)
                list.Remove(value);
        }

        public IList<TValue> this[TKey key]
        {
            get
            {
                Add(key);
                return _inner[key];
            }
            set => _inner[key] = value;
        }

        public IList<TValue> Values => _inner.Values.SelectMany(l => l).ToList();
        public ICollection<TKey> Keys => _inner.Keys;
        ICollection<IList<TValue>> IDictionary<TKey, IList<TValue>>.Values => _inner.Values;
        public int Count => _inner.Count;
        public bool IsReadOnly => false;
        public bool ContainsKey(TKey key) => _inner.ContainsKey(key);
        public bool ContainsValue(TValue value) => _inner.Values.Any(l => l.Contains(value));
        public IEnumerable<TValue> FindAllValues(Predicate<TValue> filter) => Values.Where(v => filter(v));
        public void Add(TKey key, IList<TValue> value) => _inner.Add(key, value);
        public bool Remove(TKey key) => _inner.Remove(key);
        public bool TryGetValue(TKey key, out IList<TValue> value) => _inner.TryGetValue(key, out value);
        public void Add(KeyValuePair<TKey, IList<TValue>> item) => _inner.Add(item.Key, item.Value);
        public void Clear() => _inner.Clear();
        public bool Contains(KeyValuePair<TKey, IList<TValue>> item) => ((ICollection<KeyValuePair<TKey, IList<TValue>>>)_inner).Contains(item);
        public void CopyTo(KeyValuePair<TKey, IList<TValue>>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, IList<TValue>>>)_inner).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<TKey, IList<TValue>> item) => _inner.Remove(item.Key);
        public IEnumerator<KeyValuePair<TKey, IList<TValue>>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Helpers that act on a view and on the view model behind it.</summary>
    public static class MvvmHelpers
    {
        /// <summary>Runs the action on the view if it is a T, then on its DataContext if that is a T.</summary>
        public static void ViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
                action(viewAsT);
            if (view is FrameworkElement element && element.DataContext is T viewModelAsT)
                action(viewModelAsT);
        }

        /// <summary>The view itself if it is a T, else its DataContext if that is a T.</summary>
        public static T GetImplementerFromViewOrViewModel<T>(object view) where T : class
        {
            if (view is T viewAsT)
                return viewAsT;
            return (view as FrameworkElement)?.DataContext as T;
        }
    }

    /// <summary>The key/value store that navigation and dialog parameters share.</summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        protected ParametersBase()
        {
        }

        /// <summary>Reads "?a=1&amp;b=2" (or "a=1&amp;b=2") into entries.</summary>
        protected ParametersBase(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                return;
            foreach (var pair in query.TrimStart('?').Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                var split = pair.IndexOf('=');
                if (split < 0)
                    _entries.Add(new KeyValuePair<string, object>(Uri.UnescapeDataString(pair), null));
                else
                    _entries.Add(new KeyValuePair<string, object>(Uri.UnescapeDataString(pair.Substring(0, split)), Uri.UnescapeDataString(pair.Substring(split + 1))));
            }
        }

        public object this[string key]
        {
            get => _entries.FirstOrDefault(e => e.Key == key).Value;
        }

        public int Count => _entries.Count;

        public IEnumerable<string> Keys => _entries.Select(e => e.Key);

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        /// <summary>Adds each of the given entries.</summary>
        public void FromParameters(IEnumerable<KeyValuePair<string, object>> parameters)
        {
            foreach (var parameter in parameters)
                _entries.Add(parameter);
        }

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public T GetValue<T>(string key)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key == key && TryConvert(entry.Value, out T value))
                    return value;
            }
            return default;
        }

        public IEnumerable<T> GetValues<T>(string key)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key == key && TryConvert(entry.Value, out T value))
                    yield return value;
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key == key && TryConvert(entry.Value, out value))
                    return true;
            }
            value = default;
            return false;
        }

        private static bool TryConvert<T>(object source, out T value)
        {
            if (source is T typed)
            {
                value = typed;
                return true;
            }
            if (source == null)
            {
                value = default;
                return default(T) == null;
            }
            try
            {
                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (target.IsEnum && source is string name)
                    value = (T)Enum.Parse(target, name);
                else
                    value = (T)Convert.ChangeType(source, target, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                value = default;
                return false;
            }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The entries as a query string ("?a=1&amp;b=2").</summary>
        public override string ToString()
        {
            if (_entries.Count == 0)
                return string.Empty;
            return "?" + string.Join("&", _entries.Select(e => Uri.EscapeDataString(e.Key) + "=" + Uri.EscapeDataString(e.Value?.ToString() ?? string.Empty)));
        }
    }
}

namespace System
{
    /// <summary>Unwraps an exception to the one that caused it.</summary>
    public static class ExceptionExtensions
    {
        /// <summary>The innermost exception of the chain.</summary>
        public static Exception GetRootException(this Exception exception)
        {
            var root = exception;
            while (root?.InnerException != null)
            {
                root = root.InnerException;
            }

            return root;
        }
    }
}

namespace System.Collections.ObjectModel
{
    /// <summary>Prism's AddRange on collections (an ObservableCollection raises one change per item).</summary>
    public static class CollectionExtensions
    {
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
            return collection;
        }
    }
}
