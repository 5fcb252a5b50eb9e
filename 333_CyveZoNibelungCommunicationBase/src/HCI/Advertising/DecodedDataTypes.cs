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

        public DecodedDataTypes(IDictionary<string, BaseDataType[]> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            _items = new Dictionary<string, BaseDataType[]>(items);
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
