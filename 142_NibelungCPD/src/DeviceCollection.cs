using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Nibelung.CPD.Device;
using Nibelung.Domain;

namespace Nibelung.CPD
{
    /// <summary>
    /// A collection of internal devices
    /// </summary>
    public sealed class DeviceCollection : IReadOnlyCollection<IBleDevice>
    {
        /// <summary>
        /// This is a live view of the owner's dictionary, so Count and enumeration follow later
        /// additions and removals without a copy being made.
        /// </summary>
        private readonly Dictionary<Address, BleDevice>.ValueCollection _values;
        private readonly Action _clearCollectionCallback;

        /// <summary>
        /// The collection cannot clear itself through the read-only view, so Clear is handed to the
        /// owner through this callback.
        /// </summary>
        internal DeviceCollection(Dictionary<Address, BleDevice>.ValueCollection values, Action clearCollectionCallback)
        {
            _values = values;
            _clearCollectionCallback = clearCollectionCallback;
        }

        /// <summary>
        /// Indexer to get item at specified index
        /// </summary>
        public IBleDevice this[int index] => _values.ElementAt(index);

        /// <summary>
        /// Indexer to get item with specified device name
        /// </summary>
        public IBleDevice this[string deviceName]
        {
            get
            {
                // First throws InvalidOperationException when no device has this name, unlike
                // GetByDeviceId, which returns null.
                if (deviceName == null) throw new ArgumentNullException("deviceName");
                return _values.First(d => d.DeviceName == deviceName);
            }
        }

        /// <summary>
        /// Gets the item at specified index
        /// </summary>
        public IBleDevice GetByIndex(int index)
        {
            // Only the lower bound is checked here; an index of Count or more makes ElementAt
            // throw ArgumentOutOfRangeException.
            if (index < 0) throw new ArgumentOutOfRangeException("index");
            return _values.ElementAt(index);
        }

        /// <summary>
        /// Gets the item with specified device-id
        /// </summary>
        public IBleDevice GetByDeviceId(int deviceId)
        {
            return _values.FirstOrDefault(d => d.DeviceId == deviceId);
        }

        /// <summary>
        /// The number of devices currently registered
        /// </summary>
        public int Count => _values.Count;

        /// <summary>
        /// Clears all devices (except active connections) currently registered
        /// </summary>
        /// <remarks>May throw <see cref="InvalidOperationException"/></remarks>
        public void Clear()
        {
            // With a null callback Clear silently does nothing.
            _clearCollectionCallback?.Invoke();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        public IEnumerator<IBleDevice> GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }
}
