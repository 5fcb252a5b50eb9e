namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using System;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Event fired by Ble Device when the Value of a Ble Characteristic changes
    /// </summary>
    public class IndicationReceivedEvent : CharacteristicEventBase
    {
        public IndicationReceivedEvent(Guid deviceId)
            : base(deviceId, EventName.IndicationReceived)
        {
        }

        /// <summary>
        /// Starts empty rather than null, and the service and characteristic come from inherited
        /// properties set after construction.
        /// </summary>
        public byte[] Data { get; set; } = Array.Empty<byte>();
    }
}
