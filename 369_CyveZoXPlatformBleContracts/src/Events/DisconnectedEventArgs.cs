using System;

namespace CyveZo.XPlatform.Ble.Contracts.Events {
    /// <summary>
    /// Wraps the raw disconnect reason byte.
    /// </summary>
    public class DisconnectedEventArgs : EventArgs {
        /// <summary>
        /// The reason for the disconnect (not all platforms provide this).
        /// </summary>
        public byte Reason { get; }

        /// <summary>
        /// Returns true if the disconnect reason was requested by the localhost
        /// </summary>
        public bool TerminatedByLocalHost => Reason == 0x16;

        public DisconnectedEventArgs(byte reason) {
            Reason = reason;
        }

        public override string ToString() {
            return $"{nameof(Reason)}: {Reason}, Terminated Locally: {TerminatedByLocalHost}";
        }
    }
}
