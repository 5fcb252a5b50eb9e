/*
 * Contract for the disposable BLE entry point. It scans with a duration, a scan type and an
 * optional service UUID filter, and lists results in FoundDevices. Changes arrive through the
 * StateChanged, ScanStateChanged and DeviceUpdate events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public interface IBleManager : IDisposable
    {
        BleManagerState State { get; }

        IReadOnlyList<IBleDevice> FoundDevices { get; }

        bool IsScanning { get; }

        event EventHandler<BleManagerStateChangeEventArgs> StateChanged;

        event EventHandler<ScanStateChangedEventArgs> ScanStateChanged;

        event EventHandler<DeviceUpdateEventArgs> DeviceUpdate;

        Task StartScanning(TimeSpan duration, ScanType scanType, params Uuid[] serviceIds);

        Task StopScanning();
    }
}
