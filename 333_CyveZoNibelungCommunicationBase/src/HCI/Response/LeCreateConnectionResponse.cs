using System;
using System.Linq;
using CyveZo.Nibelung.Core.Domain;
using Nibelung.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The LE Connection Complete event that ends an LE Create Connection.
    /// </summary>
    public class LeCreateConnectionResponse : CommandResponseBase
    {
        public LeCreateConnectionResponse(byte status, ConnectionHandle connectionHandle, Role role, Address peerAddress,
                                          ushort connInterval, ushort connLatency, ushort supervisionTimeout, byte masterClockAccuracy,
                                          IncomingPacketInfo packetInfo)
            : base(CommandOpcode.LeCreateConnection, status, packetInfo)
        {
            ConnectionHandle = connectionHandle;
            Role = role;
            PeerAddress = peerAddress;
            ConnInterval = connInterval;
            ConnLatency = connLatency;
            SupervisionTimeout = supervisionTimeout;
            MasterClockAccuracy = masterClockAccuracy;
        }

        public ConnectionHandle ConnectionHandle { get; }

        public Role Role { get; }

        public Address PeerAddress { get; }

        public ushort ConnInterval { get; }

        public ushort ConnLatency { get; }

        public ushort SupervisionTimeout { get; }

        public byte MasterClockAccuracy { get; }

        /// <summary>
        /// The local resolvable private address the controller used, from an Enhanced Connection
        /// Complete event; null from a Connection Complete event.
        /// </summary>
        public AddressWithoutType LocalResolvablePrivateAddress { get; set; }

        /// <summary>
        /// Reads the event parameters after the sub event code: status, handle, role, peer address
        /// type and address, interval, latency, supervision timeout, clock accuracy.
        /// </summary>
        public static LeCreateConnectionResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (data.Length < index + 18)
            {
                return new LeCreateConnectionResponse(status, default(ConnectionHandle), Role.ConnectionMaster, null, 0, 0, 0, 0, packetInfo);
            }

            var addressBytes = new byte[6];
            Array.Copy(data, index + 5, addressBytes, 0, 6);
            // The address comes least significant byte first.
            var peerAddress = Address.FromAddress(new AddressWithoutType(addressBytes.Reverse()), (AddressType)data[index + 4]);

            return new LeCreateConnectionResponse(status, new ConnectionHandle(data, index + 1), (Role)data[index + 3], peerAddress,
                                                  BitConverter.ToUInt16(data, index + 11), BitConverter.ToUInt16(data, index + 13),
                                                  BitConverter.ToUInt16(data, index + 15), data[index + 17], packetInfo);
        }
    }
}
