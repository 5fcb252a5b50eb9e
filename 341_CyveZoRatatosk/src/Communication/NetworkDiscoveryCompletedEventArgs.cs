/*
 * Event data for a finished discovery, with the nodes found, any error and a flag that shows
 * whether the discovery was cancelled.
 */
using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Core;

namespace CyveZo.Ratatosk.Communication
{
    public class NetworkDiscoveryCompletedEventArgs : EventArgs
    {
        public IEnumerable<FittingNetworkNode> FittingNetworkNodes { get; internal set; }
        public IEnumerable<IProductIdentifier> NetworkNodes { get; internal set; }
        public Exception Error { get; internal set; }
        public bool Canceled { get; internal set; }

        /// <summary>
        /// Leaves everything unset so that code in the same assembly can fill the properties
        /// through their internal setters.
        /// </summary>
        public NetworkDiscoveryCompletedEventArgs() : base()
        {
        }

        /// <summary>
        /// Each overload fills only one of the two node lists. The list it does not fill stays
        /// null.
        /// </summary>
        public NetworkDiscoveryCompletedEventArgs(IEnumerable<FittingNetworkNode> fittingNetworkNodes, Exception error, bool canceled)
        {
            FittingNetworkNodes = fittingNetworkNodes;
            Error = error;
            Canceled = canceled;
        }
        public NetworkDiscoveryCompletedEventArgs(IEnumerable<IProductIdentifier> fittingNetworkNodes, Exception error, bool canceled)
        {
            NetworkNodes = fittingNetworkNodes;
            Error = error;
            Canceled = canceled;
        }


    }
}
