/*
 * Tracks BLE devices found in advertising reports, keyed by address, for the current scan.
 * PrepareScan has to run before reports arrive, because it supplies the controller and the
 * random-address flag that the factory gets for each new device. UpdateDeviceScanInfo creates a
 * device or refreshes an existing one under a shared lock, and returns event args that say which
 * happened. Every device created is also kept in a second list for the repository's lifetime, so
 * devices removed from the scan view are still disposed when the repository is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using Nibelung.Domain;
using Nibelung.CPD.Device;
using Nibelung.CPD.Internal;

namespace Nibelung.CPD.Helpers
{
    internal sealed class ScannedDeviceRepository : IDisposable
    {
        private readonly ICpdInternalFactory _internalFactory;
        /// <summary>
        /// The current scan view. It is cleared between scans except for connected devices.
        /// </summary>
        private readonly Dictionary<Address, BleDevice> _scannedDevices;
        /// <summary>
        /// Every device ever created, kept so that disposal can reach devices already removed from
        /// the scan view.
        /// </summary>
        private readonly List<BleDevice> _allTimeDevices;
        private readonly object _foundDeviceLock;
        private readonly Random _rnd;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private IBleHostController _controller;
        private bool _usingRandomAddress;

        public Dictionary<Address, BleDevice>.ValueCollection ScannedDevices => _scannedDevices.Values;

        /// <summary>
        /// Copies under the lock, so callers get a snapshot that later scan updates do not change.
        /// </summary>
        public BleDevice[] GetDevices()
        {
            lock (_foundDeviceLock)
            {
                return _scannedDevices.Values.ToArray();
            }
        }

        public ScannedDeviceRepository(ICpdInternalFactory internalFactory)
        {
            _internalFactory = internalFactory ?? throw new ArgumentNullException(nameof(internalFactory));
            _foundDeviceLock = new object();
            _rnd = new Random();
            _scannedDevices = new Dictionary<Address, BleDevice>();
            _allTimeDevices = new List<BleDevice>(100);
        }

        public void PrepareScan(IBleHostController controller, bool usingRandomAddress)
        {
            //Clear devices.
            _controller = controller;
            _usingRandomAddress = usingRandomAddress;
            // Connected devices survive the clear. Nothing is disposed here, because removed
            // devices stay in the all-time list.
            ClearDeviceList(_scannedDevices, disposeAll: false);
        }

        /// <summary>
        /// Random.Next returns a non-negative int below int.MaxValue.
        /// </summary>
        public int CreateGetNextDeviceId() => _rnd.Next();

        /// <summary>
        ///     Handle new device found.
        /// </summary>
        public ScannedDeviceUpdateEventArgs UpdateDeviceScanInfo(LeAdvertisingReportBase report)
        {
            if (report == null)
                throw new ArgumentNullException(nameof(report));

            
            lock (_foundDeviceLock)
            {

                bool newDevice;

                BleDevice btleDev;
                // A repeated address updates RSSI, data types and event type on the same device
                // object instead of creating a new one.
                if (!_scannedDevices.TryGetValue(report.Address, out btleDev))
                {
                    // New device
                    btleDev = _internalFactory.CreateBleDevice(_controller, report, _usingRandomAddress, CreateGetNextDeviceId());

                    _scannedDevices[report.Address] = btleDev;

                    _allTimeDevices.Add(btleDev);

                    newDevice = true;
                }
                else
                {
                    // Existing one, update the value.
                    btleDev.UpdateValues(report.RSSI, report.DataTypes, report.EventType);

                    newDevice = false;
                }
                return new ScannedDeviceUpdateEventArgs(newDevice, btleDev, _internalFactory.CpdInstance);
            }
        }

        /// <summary>
        /// Clears the scanned devices that are not connected; the Clear of the scanned-devices view.
        /// </summary>
        public void ClearScannedDevices()
        {
            ClearDeviceList(_scannedDevices, false);
        }

        private void ClearDeviceLists()
        {
            ClearDeviceList(_scannedDevices, true);
        }

        private void ClearDeviceList(IDictionary<Address, BleDevice> deviceList, bool disposeAll)
        {
            var removeList = new List<Address>(deviceList.Count);

            lock (_foundDeviceLock)
            {
                foreach (var devPair in deviceList)
                {
                    var dev = devPair.Value;
                    if (disposeAll || !dev.IsConnected)
                    {
                        removeList.Add(devPair.Key);
                    }
                }

                // Keys are collected first and removed after the loop, because a Dictionary cannot
                // be changed while it is being enumerated.
                foreach (var address in removeList)
                {
                    deviceList.Remove(address);
                }

                // Disposal walks the all-time list, not the scan view, so devices cleared earlier
                // are disposed too. A failure on one device is logged as a warning, and the
                // remaining devices are still disposed.
                if (disposeAll)
                {
                    foreach (var dev in _allTimeDevices)
                    {
                        try
                        {
                            dev.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, "Error disposing BleDevice: {0}", dev);
                        }
                    }
                    _allTimeDevices.Clear();
                }
            }
        }

        public void Dispose()
        {
            ClearDeviceLists();
        }
    }
}
