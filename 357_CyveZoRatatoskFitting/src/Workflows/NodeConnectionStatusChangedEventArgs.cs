/*
 * Event data naming a fitting network node and whether it is connected; only this assembly can set
 * either property.
 */
using System;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    public class NodeConnectionStatusChangedEventArgs : EventArgs
    {
        public FittingNetworkNode Node { get; internal set; }

        public bool IsConnected { get; internal set; }
    }
}
