namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using System;
    using XPlatform.Ble.Contracts;
    using Domain.Names;
    using Domain.Objects.BleDevice;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a common base for all the Ble Characteristic events
    /// </summary>
    public abstract class CharacteristicEventBase : DeviceEventBase
    {
        protected CharacteristicEventBase(Guid deviceId, EventName eventName)
            : base(deviceId, eventName)
        {
        }

        /// <summary>
        /// Neither Uuid is a constructor parameter, so the sender must set both after construction
        /// or they keep default values.
        /// </summary>
        public Uuid ServiceId { get; set; }

        public Uuid CharacteristicId { get; set; }
    }
}
