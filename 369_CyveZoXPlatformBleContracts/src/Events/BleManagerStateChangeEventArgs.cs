using System;

namespace CyveZo.XPlatform.Ble.Contracts.Events {
    /// <summary>
    /// Raised when the manager's radio state changes. Both the old and the new state are carried.
    /// </summary>
    public class BleManagerStateChangeEventArgs : EventArgs {
        /// <summary>
        /// The state we're changing from.
        /// </summary>
        public BleManagerState OldState { get; }

        /// <summary>
        /// The state we're changing to.
        /// </summary>
        public BleManagerState NewState { get; }

        /// <param name="oldState">The state we're changing from.</param>
        /// <param name="newState">The state we're changing to.</param>
        public BleManagerStateChangeEventArgs(BleManagerState oldState, BleManagerState newState) {
            OldState = oldState;
            NewState = newState;
        }

        /// <summary>
        /// Text for logging only.
        /// </summary>
        public override string ToString() {
            return $"Changing from {OldState} to {NewState}";
        }
    }
}
