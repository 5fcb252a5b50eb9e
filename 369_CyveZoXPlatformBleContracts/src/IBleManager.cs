using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts.Events;

namespace CyveZo.XPlatform.Ble.Contracts {
    /// <summary>
    /// Entry point for scanning. Dispose it to release the platform adapter.
    /// </summary>
    public interface IBleManager : IDisposable {
        /// <summary>
        /// Returns the current BLE manager state (if bluetooth is supported/enabled) (When set changes to new state, a StateChanged event is raised. Can return "unsupported")
        /// </summary>
        BleManagerState State { get; }

        /// <summary>
        /// Returns the most recently found BLE devices. Cleared before every scanning operation.
        /// </summary>
        IReadOnlyList<IBleDevice> FoundDevices { get; }

        /// <summary>
        /// Returns true if scanning for the manager has started (When set, raises event changed if the value at set changes to new value)
        /// </summary>
        bool IsScanning { get; }

        /// <summary>
        /// Event for when the manager state changes (eg. if the phone is switched offline/online)
        /// </summary>
        event EventHandler<BleManagerStateChangeEventArgs> StateChanged;

        /// <summary>
        /// Event for when the scan state changes (start/stop scanning)
        /// </summary>
        event EventHandler<ScanStateChangedEventArgs> ScanStateChanged;

        /// <summary>
        /// Event for when device updates occour
        /// </summary>
        event EventHandler<DeviceUpdateEventArgs> DeviceUpdate;

        /// <summary>
        /// Command for scanning for devices supporting the passed services (just listing of FoundDevices on Apple, discovery task on Android)
        /// </summary>
        Task StartScanning(TimeSpan duration, ScanType scanType, params Uuid[] serviceIds);

        /// <summary>
        /// Stops the current device scanning task
        /// </summary>
        Task StopScanning();
    }
}
