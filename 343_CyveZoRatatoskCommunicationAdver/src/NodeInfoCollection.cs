/*
 * Thread-safe producer/consumer collection of NodeInfo objects ordered by advertised signal
 * strength, strongest first. Every member locks a private object, which SyncRoot exposes. TryAdd
 * keys each node by its BleSignalStrengthValue, and TryTake removes the head of the list.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    internal sealed class NodeInfoCollection : IProducerConsumerCollection<NodeInfo>
    {
        private readonly SortedList<int, NodeInfo> _items;
        private readonly object _itemsLock;

        public int Count { get { lock (_itemsLock) { return _items.Count; } } }
        public object SyncRoot => _itemsLock;
        public bool IsSynchronized => true;

        public NodeInfoCollection()
        {
            // The custom comparer never reports equality, so several nodes with the same signal
            // strength can be stored instead of Add throwing on a duplicate key.
            _items = new SortedList<int, NodeInfo>(new DuplicateKeyComparer<int>());
            _itemsLock = new object();
        }

        public IEnumerator<NodeInfo> GetEnumerator()
        {
            lock (_itemsLock)
            {
                return _items.Values.GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void CopyTo(System.Array array, int index)
        {
            lock (_itemsLock)
            {
                // Taking the lock again inside ToArray is allowed because lock is reentrant on the
                // same thread.
                ToArray().CopyTo(array, index);
            }
        }

        public void CopyTo(NodeInfo[] array, int index)
        {
            lock (_itemsLock)
            {
                _items.Values.CopyTo(array, index);
            }
        }

        public bool TryAdd(NodeInfo item)
        {
            lock (_itemsLock)
            {
                try
                {
                    _items.Add(item.AdvertisementResult.BleSignalStrengthValue, item);
                    return true;
                }
                catch
                {
                    // Any exception from Add, including one from a node without an advertisement
                    // result, is turned into a false result.
                    return false;
                }
            }
        }

        public bool TryTake(out NodeInfo item)
        {
            lock (_itemsLock)
            {
                if (_items.Any())
                {
                    // Index 0 holds the highest key, so -40 is taken before -70.
                    item = _items.First().Value;
                    _items.RemoveAt(0);
                }
                else
                {
                    item = null;
                }
            }
            return item != null;
        }

        public NodeInfo[] ToArray()
        {
            lock (_itemsLock)
            {
                return _items.Values.ToArray();
            }
        }

        private sealed class DuplicateKeyComparer<TKey> : IComparer<TKey>
            where TKey : System.IComparable
        {
            public int Compare(TKey x, TKey y)
            {
                // The arguments are swapped to sort in descending order: Compare(-40, -70) returns
                // -70.CompareTo(-40), a negative value, so -40 comes first.
                var result = y.CompareTo(x);
                return (result == 0) ? 1 : result;   // Handle equality as beeing greater
            }
        }
    }
}
