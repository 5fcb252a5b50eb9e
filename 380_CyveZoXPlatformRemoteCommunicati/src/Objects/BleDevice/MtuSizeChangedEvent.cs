namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using System;
    using Domain.Names;

    /// <summary>
    /// Event fired by BleDevice when the negotiated MTU size changes
    /// </summary>
    public class MtuSizeChangedEvent : DeviceEventBase
    {
        public MtuSizeChangedEvent(Guid deviceId, int oldMtuSize, int mtuSize)
            : base(deviceId, EventName.MtuSizeChanged)
        {
            OldMtuSize = oldMtuSize;
            MtuSize = mtuSize;
        }

        public int MtuSize { get; set; }

        public int OldMtuSize { get; set; }
    }
}
