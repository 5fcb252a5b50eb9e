namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using System;
    using Domain.Names;

    /// <summary>
    /// Event fired by BleDevice when the link-layer packet lengths are updated
    /// </summary>
    public class PacketLengthUpdateEvent : DeviceEventBase
    {
        public PacketLengthUpdateEvent(Guid deviceId, int maxRxOctets, int maxTxOctets)
            : base(deviceId, EventName.OnPacketLengthUpdate)
        {
            MaxRxOctets = maxRxOctets;
            MaxTxOctets = maxTxOctets;
        }

        public int MaxRxOctets { get; set; }

        public int MaxTxOctets { get; set; }
    }
}
