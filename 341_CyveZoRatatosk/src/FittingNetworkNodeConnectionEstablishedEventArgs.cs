using System;

using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Event to be raised when on a condition that beging connected with a platform.
    /// </summary>
    public class FittingNetworkNodeConnectionEstablishedEventArgs : EventArgs
    {
        public FittingNetworkNode FittingNetworkNode { get; }

        public FittingNetworkNodeConnectionEstablishedEventArgs(FittingNetworkNode node)
        {
            // Throws ArgumentNullException when node is null, before ToString can ever read it.
            this.FittingNetworkNode = node ?? throw new ArgumentNullException(nameof(node));
        }

        /// <summary>
        /// ToString string.
        /// </summary>
        /// <returns> string with serial number information.</returns>
        public override string ToString()
        {
            return "Connection-Established-Event: Serial number: " + this.FittingNetworkNode.SerialNumber;
        }
    }
}
