using System;

namespace CyveZo.XPlatform.Ble.Contracts.Events {
    /// <summary>
    /// Event-specific information for when the state of a device changes,
    /// including the old- and new state
    /// </summary>
    public class StateChangeEventArgs : EventArgs {
        /// <summary>
        /// The state we're changing from.
        /// </summary>
        public DeviceState OldState { get; }

        /// <summary>
        /// The state we're changing to.
        /// </summary>
        public DeviceState NewState { get; }

        /// <param name="oldState">The state we're changing from.</param>
        /// <param name="newState">The state we're changing to.</param>
        public StateChangeEventArgs(DeviceState oldState, DeviceState newState) {
            OldState = oldState;
            NewState = newState;
        }

        public override string ToString() {
            return $"Changing from {OldState} to {NewState}";
        }
    }
}
