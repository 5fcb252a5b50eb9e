using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    public class ReadRSSIResponse : CommandResponseBase
    {
        public ReadRSSIResponse(byte status, ConnectionHandle connectionHandle, sbyte rssi, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.ReadRSSI, status, packetInfo, connectionHandle.Value)
        {
            ConnectionHandle = connectionHandle;
            RSSI = rssi;
        }

        public ConnectionHandle ConnectionHandle { get; }

        public sbyte RSSI { get; }

        public static ReadRSSIResponse CreateErrorResponse(byte status, ConnectionHandle connectionHandle)
        {
            return new ReadRSSIResponse(status, connectionHandle, 0, null);
        }

        /// <summary>
        /// Reads the return parameters from index on: status, connection handle, then the values.
        /// </summary>
        public static ReadRSSIResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 3)
            {
                return new ReadRSSIResponse(status, default(ConnectionHandle), 0, packetInfo);
            }

            var connectionHandle = new ConnectionHandle(data, index + 1);
            return new ReadRSSIResponse(status, connectionHandle, (sbyte)data[index + 3], packetInfo);
        }
    }
}
