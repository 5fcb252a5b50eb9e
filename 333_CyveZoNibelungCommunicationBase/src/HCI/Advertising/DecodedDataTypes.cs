using System;
using System.Collections.Generic;
using System.Linq;
using Nibelung.Domain.DataTypes;

namespace CyveZo.Nibelung.Communication.Base.HCI.Advertising
{
    /// <summary>
    /// The data types of an advertising report, grouped by name in the order they came.
    /// </summary>
    public class DecodedDataTypes
    {
        private readonly object _lock = new object();
        private Dictionary<string, BaseDataType[]> _items;

        public DecodedDataTypes()
            : this(new Dictionary<string, BaseDataType[]>())
        {
        }

        public DecodedDataTypes(IEnumerable<KeyValuePair<string, BaseDataType[]>> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            _items = items.ToDictionary(i => i.Key, i => i.Value);
        }

        public IReadOnlyDictionary<string, BaseDataType[]> Items
        {
            get
            {
                lock (_lock)
                {
                    return new Dictionary<string, BaseDataType[]>(_items);
                }
            }
        }

        /// <summary>
        /// The data types of an advertisement and its scan response together: for a kind in both,
        /// the scan response's entries follow the advertisement's.
        /// </summary>
        public static Dictionary<string, BaseDataType[]> MergeDataTypes(IReadOnlyDictionary<string, BaseDataType[]> first, IReadOnlyDictionary<string, BaseDataType[]> second)
        {
            if (first == null) throw new ArgumentNullException(nameof(first));
            if (second == null) throw new ArgumentNullException(nameof(second));

            return first.Concat(second)
                        .GroupBy(i => i.Key)
                        .ToDictionary(g => g.Key, g => g.SelectMany(i => i.Value).ToArray());
        }

        /// <summary>
        /// All data types of type T, or null if there is none.
        /// </summary>
        public T[] GetByType<T>() where T : BaseDataType
        {
            lock (_lock)
            {
                var result = _items.Values.SelectMany(v => v).OfType<T>().ToArray();
                return result.Length == 0 ? null : result;
            }
        }

        public T GetLastOrDefault<T>() where T : BaseDataType
        {
            return GetByType<T>()?.LastOrDefault();
        }

        /// <summary>
        /// Puts the data type in place of all of its kind.
        /// </summary>
        public void ReplaceType(BaseDataType dataType)
        {
            if (dataType == null) throw new ArgumentNullException(nameof(dataType));

            lock (_lock)
            {
                _items[dataType.Name] = new[] { dataType };
            }
        }

        /// <summary>
        /// The complete local name if advertised, else the shortened one, else null.
        /// </summary>
        public string GetUnconnectedName()
        {
            return GetLastOrDefault<CompleteLocalNameDataType>()?.LocalName ?? GetLastOrDefault<ShortenedLocalNameDataType>()?.LocalName;
        }

        public string GetAsStringExtended()
        {
            lock (_lock)
            {
                return string.Join(", ", _items.Values.SelectMany(v => v).Select(t => $"{t.Name}: {t}"));
            }
        }

        public override string ToString() => GetAsStringExtended();
    }
}
