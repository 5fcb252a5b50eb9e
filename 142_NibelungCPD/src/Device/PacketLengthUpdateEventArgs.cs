/*
 * Reports the maximum transmit and receive packet lengths, in octets, after an update.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device
{
    [ExcludeFromCodeCoverage]
    public class PacketLengthUpdateEventArgs : EventArgs
    {
        public int MaxTxOctets { get; }
        public int MaxRxOctets { get; }

        /// <summary>
        /// Takes the receive length first, the reverse of the property order, so callers must pass
        /// rx before tx.
        /// </summary>
        public PacketLengthUpdateEventArgs(int maxRxOctets, int maxTxOctets)
        {
            MaxRxOctets = maxRxOctets;
            MaxTxOctets = maxTxOctets;
        }

        public override string ToString() => $"MaxRxOctets: {MaxRxOctets}, MaxTxOctets: {MaxTxOctets}";
    }
}
