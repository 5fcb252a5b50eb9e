/*
 * Tracks BleDevice objects created on request through weak references, so the list never keeps
 * them alive. Adding and copying happen under one lock, and iteration walks a snapshot, skipping
 * devices already collected or disposed. Dispose empties the list without disposing the devices.
 */
using System;
using System.Collections.Generic;
using Nibelung.CPD.Device;

namespace Nibelung.CPD
{
    internal sealed class UserCreatedDevices : IDisposable
    {
        private readonly List<WeakReference<IBleDevice>> _manuallyCreatedDevices;
        private readonly object _manuallyCreatedDevicesLock;

        public UserCreatedDevices()
        {
            _manuallyCreatedDevices = new List<WeakReference<IBleDevice>>();
            _manuallyCreatedDevicesLock = new object();
        }

        public void AddDevice(BleDevice bleDevice)
        {
            lock (_manuallyCreatedDevicesLock)
            {
                _manuallyCreatedDevices.Add(new WeakReference<IBleDevice>(bleDevice, false));
            }
        }

        public IEnumerable<IBleDevice> IterateDevices()
        {
            // The snapshot is taken when enumeration starts, because iterators run lazily. Devices
            // added afterwards are not seen, and the lock is not held while the caller consumes
            // items.
            var copy = GetListCopy();

            foreach (var wr in copy)
            {
                if (wr.TryGetTarget(out IBleDevice bleDevice))
                {
                    var bleDeviceInstance = bleDevice as BleDevice;
                    // Only BleDevice instances can be checked for disposal, so other IBleDevice
                    // implementations are always yielded.
                    if (bleDeviceInstance != null && bleDeviceInstance.IsDisposed)
                    {
                        continue;
                    }

                    yield return bleDevice;
                }
            }
        }

        private void Clear()
        {
            lock (_manuallyCreatedDevicesLock)
            {
                _manuallyCreatedDevices.Clear();
            }
        }

        private IEnumerable<WeakReference<IBleDevice>> GetListCopy()
        {
            List<WeakReference<IBleDevice>> copy;
            lock (_manuallyCreatedDevicesLock)
            {
                copy = new List<WeakReference<IBleDevice>>(_manuallyCreatedDevices);
            }

            return copy;
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
