/*
 * Event data for one discovered node, in both node forms that the two constructors can fill.
 */
using System;
using CyveZo.Ratatosk.Core;

namespace CyveZo.Ratatosk.Communication
{
    public class NetworkNodeDiscoveredEventArgs : EventArgs
    {
        public IProductIdentifier NetworkNode { get; internal set; }
        public FittingNetworkNode FittingNetworkNode { get; internal set; }

        /// <summary>
        /// NetworkNode stays null with this constructor, so handlers must allow for it.
        /// </summary>
        public NetworkNodeDiscoveredEventArgs(FittingNetworkNode node)
        {
            FittingNetworkNode = node;
        }

        public NetworkNodeDiscoveredEventArgs(IProductIdentifier networkNode, FittingNetworkNode fittingNetworkNode)
        {
            NetworkNode = networkNode;
            FittingNetworkNode = fittingNetworkNode;
        }
    }
}
