/*
 * A device event that reports a state transition from OldState to NewState.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using System;
    using XPlatform.Ble.Contracts;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Event fired by BleDevice when is State changes
    /// </summary>
    public class StateChangedEvent : DeviceEventBase
    {
        /// <summary>
        /// Each event is created with both sides of the transition.
        /// </summary>
        public StateChangedEvent(Guid deviceId, DeviceState oldState, DeviceState newState)
            : base(deviceId, EventName.StateChanged)
        {
            OldState = oldState;
            NewState = newState;
        }

        /// <summary>
        /// The setters are public, so either state can be replaced after construction.
        /// </summary>
        public DeviceState NewState { get; set; }

        public DeviceState OldState { get; set; }
    }
}
