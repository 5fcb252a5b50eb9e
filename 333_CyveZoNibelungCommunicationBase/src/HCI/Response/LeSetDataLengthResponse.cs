using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    public class LeSetDataLengthResponse : CommandResponseBase
    {
        public LeSetDataLengthResponse(byte status, ConnectionHandle connectionHandle, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.LeSetDataLength, status, packetInfo, connectionHandle.Value)
        {
            ConnectionHandle = connectionHandle;

        }

        public ConnectionHandle ConnectionHandle { get; }

        public static LeSetDataLengthResponse CreateErrorResponse(byte status, ConnectionHandle connectionHandle)
        {
            return new LeSetDataLengthResponse(status, connectionHandle, null);
        }

        /// <summary>
        /// Reads the return parameters from index on: status, connection handle, then the values.
        /// </summary>
        public static LeSetDataLengthResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 3)
            {
                return new LeSetDataLengthResponse(status, default(ConnectionHandle), packetInfo);
            }

            var connectionHandle = new ConnectionHandle(data, index + 1);
            return new LeSetDataLengthResponse(status, connectionHandle, packetInfo);
        }
    }
}
