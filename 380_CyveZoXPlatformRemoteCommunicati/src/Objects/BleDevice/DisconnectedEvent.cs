namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using System;
    using Domain.Names;

    /// <summary>
    /// Event fired by BleDevice when the link is lost, with the link-layer reason code
    /// </summary>
    public class DisconnectedEvent : DeviceEventBase
    {
        public DisconnectedEvent(Guid deviceId, byte reason)
            : base(deviceId, EventName.Disconnected)
        {
            Reason = reason;
        }

        public byte Reason { get; set; }
    }
}
