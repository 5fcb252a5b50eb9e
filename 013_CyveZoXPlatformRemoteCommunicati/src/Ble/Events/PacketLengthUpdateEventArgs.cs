/*
 * Holds maximum transmit and receive octet counts. The constructor takes receive first and
 * transmit second, the reverse of the property order, so swapped arguments silently swap the
 * values.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class PacketLengthUpdateEventArgs : EventArgs
    {
        public int MaxTxOctets { get; }

        public int MaxRxOctets { get; }

        public PacketLengthUpdateEventArgs(int maxRxOctets, int maxTxOctets)
        {
            MaxRxOctets = maxRxOctets;
            MaxTxOctets = maxTxOctets;
        }

        public override string ToString()
        {
            return $"MaxRxOctets: {MaxRxOctets}, MaxTxOctets: {MaxTxOctets}";
        }
    }
}
