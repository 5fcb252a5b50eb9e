/*
 * Event data carrying the advertisement node that was processed; the constructor rejects null, so
 * Node is never null, and ToString prints it.
 */
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using System;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    public class NodeProcessedEventArgs : EventArgs
    {
        public AdvertisementNode Node { get; }

        public NodeProcessedEventArgs(AdvertisementNode node)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));
        }

        public override string ToString()
        {
            return $"{nameof(Node)}: {Node}";
        }
    }
}
