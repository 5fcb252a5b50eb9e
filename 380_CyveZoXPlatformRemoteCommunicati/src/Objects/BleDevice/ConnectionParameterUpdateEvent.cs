namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using System;
    using Domain.Names;

    /// <summary>
    /// Event fired by BleDevice when the connection parameters are updated
    /// </summary>
    public class ConnectionParameterUpdateEvent : DeviceEventBase
    {
        public ConnectionParameterUpdateEvent(Guid deviceId, ushort latency, ushort maxConnectionIntervalMs, ushort minConnectionIntervalMs, ushort supervisionTimeoutMs)
            : base(deviceId, EventName.ConnectionParameterUpdate)
        {
            Latency = latency;
            MaxConnectionIntervalMs = maxConnectionIntervalMs;
            MinConnectionIntervalMs = minConnectionIntervalMs;
            SupervisionTimeoutMs = supervisionTimeoutMs;
        }

        public ushort Latency { get; set; }

        public ushort MaxConnectionIntervalMs { get; set; }

        public ushort MinConnectionIntervalMs { get; set; }

        public ushort SupervisionTimeoutMs { get; set; }
    }
}
