using System;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Central
{
    using Domain.BaseClasses;
    using Domain.Objects.BleCharacteristic;
    using Domain.Objects.BleDevice;
    using Ble.Contracts;

    /// <summary>
    /// Hands received events to the listeners registered for their type, globally, per device or
    /// per characteristic.
    /// </summary>
    public interface IDispatcher
    {
        void RegisterManagerEventListener<T>(EventListener<T> callback) where T : EventBase;

        void UnregisterManagerEventListener<T>() where T : EventBase;

        void RegisterDeviceEventListener<T>(Guid deviceId, EventListener<T> callback) where T : DeviceEventBase;

        void UnregisterDeviceEventListener<T>(Guid deviceId) where T : DeviceEventBase;

        void UnregisterAllDeviceEventListeners(Guid deviceId);

        void RegisterCharacteristicEventListener<T>(IBleDevice device, IBleService service, IBleCharacteristic characteristic, EventListener<T> callback) where T : CharacteristicEventBase;

        void UnregisterCharacteristicAllEventListeners(IBleCharacteristic characteristic);
    }
}
