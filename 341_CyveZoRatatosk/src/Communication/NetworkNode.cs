/*
 * Holds the identity of a network node: its own and other network address, serial number, side,
 * device name and private label. It converts to and from IProductIdentifier and
 * FittingNetworkNode. Equals and both ExistsIn overloads match only on serial number and own
 * network address. Create always builds a new node, while CreateNetworkNodeFrom reuses an instance
 * that is exactly a NetworkNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Communication
{
    public class NetworkNode : IProductIdentifier, IEquatable<IProductIdentifier>
    {
        public NetworkAddress NetworkAddress { get; protected set; }
        public NetworkAddress OtherNetworkAddress { get; protected set; }
        public string SerialNumber { get; protected set; }
        public Side Side { get; protected set; }

        public string DeviceName { get; protected set; }
        public short PrivateLabel { get; protected set; }

        /// <summary>
        /// Always null for this class.
        /// </summary>
        public Side? DetectedSide => null;

        protected NetworkNode()
        {
        }

        /// <summary>
        /// Each integer address is wrapped in a new NetworkAddress. PrivateLabel stays 0 here.
        /// </summary>
        public NetworkNode(int address, string serialNumber, Side side, string deviceName, int otherAddress)
        {
            Side = side;
            NetworkAddress = new NetworkAddress();
            NetworkAddress.SetAddress(address);
            OtherNetworkAddress = new NetworkAddress();
            OtherNetworkAddress.SetAddress(otherAddress);

            SerialNumber = serialNumber;
            DeviceName = deviceName;
        }

        public NetworkNode(FittingNetworkNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            Side = node.Side;
            NetworkAddress = node.OwnProximityAddress;
            // Because of the `as` cast, OtherNetworkAddress becomes null when the node's other
            // address is not a NetworkAddress.
            OtherNetworkAddress = node.OtherAddress as NetworkAddress;
            SerialNumber = node.SerialNumber;
            DeviceName = node.DeviceName;
            PrivateLabel = (short)node.PrivateLabel;
        }

        public void SetDeviceName(string deviceName)
        {
            DeviceName = deviceName;
        }

        /// <summary>
        /// Side, device name and other address play no part in equality.
        /// </summary>
        public bool Equals(IProductIdentifier other)
        {
            return other != null && SerialNumber == other.SerialNumber 
                && NetworkAddress.Equals(other.NetworkAddress);
        }

        /// <summary>
        /// Always copies into a new plain NetworkNode, even when pid already is one.
        /// </summary>
        public static NetworkNode Create(IProductIdentifier pid)
        {
            return new NetworkNode(pid.NetworkAddress.Address,
                pid.SerialNumber,
                pid.Side,
                pid.DeviceName,
                pid.OtherNetworkAddress.Address);
        }

        public override string ToString()
        {
            return string.Format("{0:x8} {1} ({2} : {3} {4:x8}) ",
                NetworkAddress.Address, DeviceName, SerialNumber, Side, OtherNetworkAddress.Address);
        }


        /// <summary>
        /// Determines whether [contains network node with serialNumber and NetworkAdress].
        /// </summary>
        /// <param name="others">The others.</param>
        /// <returns>IProductIdentifier.</returns>
        public bool ExistsIn(IEnumerable<IProductIdentifier> others)
        {
            // True when any element has the same own network address and the same serial number.
            // String Equals compares exactly, including case.
            return others.FirstOrDefault(p => p.NetworkAddress.Equals(NetworkAddress)
                && p.SerialNumber.Equals(SerialNumber)) != null;  
        }
        /// <summary>
        /// Determines whether [contains network node with serialNumber and NetworkAdress].
        /// </summary>
        /// <param name="others">The others.</param>
        /// <returns>IProductIdentifier.</returns>
        public bool ExistsIn(IEnumerable<NetworkNode> others)
        {
            return others.FirstOrDefault(p => p.NetworkAddress.Equals(NetworkAddress)
                && p.SerialNumber.Equals(SerialNumber)) != null;  
        }

        public static NetworkNode CreateNetworkNodeFrom(IProductIdentifier other)
        {
            if (other == null)
            {
                // A null input gives null rather than an exception.
                return null;
            }
            // Only an object whose exact type is NetworkNode is returned as is. A subclass such as
            // LightWeightNetworkNode is copied into a plain NetworkNode, dropping its extra
            // members.
            if (other.GetType() == typeof(NetworkNode))
            {
                return (NetworkNode)other;
            }

            return new NetworkNode(other.NetworkAddress.Address,
                                   other.SerialNumber,
                                   other.Side,
                                   other.DeviceName,
                                   other.OtherNetworkAddress.Address);
        }
    }
}
