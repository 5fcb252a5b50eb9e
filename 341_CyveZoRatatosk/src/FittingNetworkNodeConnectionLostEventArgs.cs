using System;

using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Event to be raised when on a condition that loosing connentionin with a platform.
    /// </summary>
    public class FittingNetworkNodeConnectionLostEventArgs : EventArgs
    {
        public FittingNetworkNode FittingNetworkNode { get; }

        /// <summary>
        /// string describing why we lost connection
        /// </summary>
        public string Reason { get; }

        public FittingNetworkNodeConnectionLostEventArgs(FittingNetworkNode node, string reason)
        {
            this.FittingNetworkNode = node ?? throw new ArgumentNullException(nameof(node));
            // Reason must not be null. An empty string is allowed.
            this.Reason = reason ?? throw new ArgumentNullException(nameof(reason));
        }

        /// <summary>
        /// ToString string.
        /// </summary>
        /// <returns> string with serial number and reason for connection lost information.</returns>
        public override string ToString()
        {
            return "Connection-Lost-Event: Serial number: " + this.FittingNetworkNode.SerialNumber + ", Reason: " + this.Reason;
        }
    }
}
