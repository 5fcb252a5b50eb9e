namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using System;
    using XPlatform.Ble.Contracts;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Event fired by Ble Device when its SignalStrength changes.
    /// See derived DeviceEvent
    /// </summary>
    public class SignalStrengthChangedEvent : DeviceEventBase
    {
        /// <summary>
        /// Json.NET fills SignalStrength through this constructor, matching the signalStrength
        /// parameter to the property by name, because the setter is private and there is no
        /// parameterless constructor.
        /// </summary>
        public SignalStrengthChangedEvent(Guid deviceId, SignalStrength signalStrength)
            : base(deviceId, EventName.SignalStrengthChanged)
        {
            SignalStrength = signalStrength;
        }

        public SignalStrength SignalStrength { get; private set; }
    }
}
