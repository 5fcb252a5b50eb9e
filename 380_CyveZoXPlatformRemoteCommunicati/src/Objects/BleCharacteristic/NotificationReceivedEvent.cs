namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using System;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Event fired by Ble Device when the Value of a Ble Characteristic changes
    /// </summary>
    public class NotificationReceivedEvent : CharacteristicEventBase
    {
        public NotificationReceivedEvent(Guid deviceId)
            : base(deviceId, EventName.NotificationReceived)
        {
        }

        /// <summary>
        /// Has the same shape as IndicationReceivedEvent, and only the EventName tells receivers
        /// which of the two arrived.
        /// </summary>
        public byte[] Data { get; set; } = Array.Empty<byte>();
    }
}
