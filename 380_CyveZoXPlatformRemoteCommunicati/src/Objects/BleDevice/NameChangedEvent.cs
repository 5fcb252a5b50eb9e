namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using System;
    using Domain.Names;

    /// <summary>
    /// Event fired by BleDevice when its advertised name changes
    /// </summary>
    public class NameChangedEvent : DeviceEventBase
    {
        public NameChangedEvent(Guid deviceId, string deviceName)
            : base(deviceId, EventName.NameChanged)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; set; }
    }
}
