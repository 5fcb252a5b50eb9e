using System;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    /// <summary>
    /// An event raised by one BLE device.
    /// </summary>
    public abstract class DeviceEventBase : EventBase
    {
        protected DeviceEventBase(Guid deviceId, EventName eventName)
            : base(eventName)
        {
            DeviceId = deviceId;
        }

        public Guid DeviceId { get; set; }

        public override string ToString() => $"{base.ToString()} (DeviceId: {DeviceId})";
    }
}
