/*
 * Abstract base for strategies that detect fitting network nodes on a communication device,
 * keeping detected nodes and legacy product identifiers in protected lists. The single-side lookup
 * defaults preserveStateDuringWiredDetection to false. Subclasses implement that lookup and the
 * asynchronous retrieval of all nodes, returned as a pair of lists.
 */
using System;
using System.Collections.Generic;

using CyveZo.Ratatosk.Core;

namespace CyveZo.Ratatosk.Communication
{
    using System.Threading.Tasks;

    public abstract class FittingNodeDetectionStrategy : CommunicationStrategy
    {
        protected List<FittingNetworkNode> DetectedNodes = new List<FittingNetworkNode>();
        protected List<IProductIdentifier> DetectedLegacyNodes = new List<IProductIdentifier>();

        protected FittingNodeDetectionStrategy(CommunicationDevice device)
        {
            // A null device throws ArgumentNullException; Device itself is inherited from
            // CommunicationStrategy.
            Device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public virtual Pair<FittingNetworkNode, IProductIdentifier> GetDetectedNode(Side side)
        {
            return GetDetectedNode(side, false);
        }

        public abstract Pair<FittingNetworkNode, IProductIdentifier> GetDetectedNode(Side side, bool preserveStateDuringWiredDetection);

        public abstract Task<Pair<List<FittingNetworkNode>, List<IProductIdentifier>>> GetAllDetectedNodes(bool preserveStateDuringWiredDetection);
    }
}
