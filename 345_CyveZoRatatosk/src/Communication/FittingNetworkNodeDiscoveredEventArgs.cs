/*
 * Event data carrying one discovered FittingNetworkNode, assigned once in the constructor and
 * exposed read-only to event handlers.
 */
using System;

namespace CyveZo.Ratatosk.Communication
{
    public class FittingNetworkNodeDiscoveredEventArgs : EventArgs
    {
        public FittingNetworkNode FittingNetworkNode { get; }

        public FittingNetworkNodeDiscoveredEventArgs(FittingNetworkNode fittingNetworkNode)
        {
            FittingNetworkNode = fittingNetworkNode;
        }
    }
}
