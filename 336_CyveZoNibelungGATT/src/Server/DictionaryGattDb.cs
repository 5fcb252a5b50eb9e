using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Nibelung.GATT.Server
{
    /// <summary>
    /// The GATT server's attribute database: entries by handle; a handle without entry gives null.
    /// </summary>
    public class DictionaryGattDb
    {
        readonly Dictionary<int, GattEntry> _entries = new Dictionary<int, GattEntry>();

        public GattEntry this[int handle]
        {
            get => _entries.TryGetValue(handle, out var entry) ? entry : null;
            set => _entries[handle] = value;
        }

        /// <summary>One past the highest handle in use.</summary>
        public int Length => _entries.Count == 0 ? 0 : _entries.Keys.Max() + 1;

        public void Clear() => _entries.Clear();
    }
}
