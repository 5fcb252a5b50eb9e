using System;

namespace CyveZo.XPlatform.Ble.Contracts.Events {
    /// <summary>
    /// Reports the link layer packet sizes after a length update.
    /// </summary>
    public class PacketLengthUpdateEventArgs : EventArgs {
        /// <summary>
        /// Maximum number of payload octets (including message integrity check) that the local Controller transmits
        /// in one Link Layer packet.
        /// </summary>
        public int MaxTxOctets { get; }

        /// <summary>
        /// Maximum number of payload octets (including message integrity check) that the local Controller receives
        /// in one Link Layer packet.
        /// </summary>
        public int MaxRxOctets { get; }

        /// <summary>
        /// The argument order is receive first, then transmit, which is the reverse of the property
        /// order.
        /// </summary>
        public PacketLengthUpdateEventArgs(int maxRxOctets, int maxTxOctets) {
            MaxRxOctets = maxRxOctets;
            MaxTxOctets = maxTxOctets;
        }

        /// <summary>
        /// Text for logging only.
        /// </summary>
        public override string ToString() {
            return $"{nameof(MaxRxOctets)}: {MaxRxOctets}, {nameof(MaxTxOctets)}: {MaxTxOctets}";
        }
    }
}
