/*
 * Event data that carries a single discovery progress value, set once at construction.
 */
using System;

namespace CyveZo.Ratatosk.Communication
{
    public class NetworkDiscoveryProgressEventArgs : EventArgs
    {
        public int Percentage { get; }

        public NetworkDiscoveryProgressEventArgs(int percentage)
        {
            Percentage = percentage;
        }
    }
}
