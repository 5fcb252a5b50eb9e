using System;

namespace CyveZo.XPlatform.Ble.Contracts.Events
{
    /// <summary>
    /// The event data for when the scan state changes in the Ble manager.
    /// </summary>
    public class ScanStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The new state. Guaranteed to be not equal to the previous state.
        /// </summary>
        public ScanState State { get; }

        /// <param name="state">The new state. Guaranteed to be not equal to the previous state.</param>
        public ScanStateChangedEventArgs(ScanState state)
        {
            // The no-repeat guarantee is up to the raiser. This constructor does not check it.
            State = state;
        }

        /// <summary>
        /// Text for logging only.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(State)}: {State}";
        }
    }
}
