using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    public class LeReadChannelMapResponse : CommandResponseBase
    {
        public LeReadChannelMapResponse(byte status, ConnectionHandle connectionHandle, byte[] channelMap, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.LeReadChannelMap, status, packetInfo, connectionHandle.Value)
        {
            ConnectionHandle = connectionHandle;
            ChannelMap = channelMap ?? new byte[5];
        }

        public ConnectionHandle ConnectionHandle { get; }

        /// <summary>
        /// 37 bits, one a data channel: 1 = used.
        /// </summary>
        public byte[] ChannelMap { get; }

        public static LeReadChannelMapResponse CreateErrorResponse(byte status, ConnectionHandle connectionHandle)
        {
            return new LeReadChannelMapResponse(status, connectionHandle, null, null);
        }

        /// <summary>
        /// Reads the return parameters from index on: status, connection handle, then the values.
        /// </summary>
        public static LeReadChannelMapResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 3)
            {
                return new LeReadChannelMapResponse(status, default(ConnectionHandle), null, packetInfo);
            }

            var connectionHandle = new ConnectionHandle(data, index + 1);
            return new LeReadChannelMapResponse(status, connectionHandle, data.SubArray(index + 3, 5), packetInfo);
        }
    }
}
