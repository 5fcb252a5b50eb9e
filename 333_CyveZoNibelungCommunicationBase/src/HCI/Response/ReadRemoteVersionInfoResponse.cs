using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    public class ReadRemoteVersionInfoResponse : CommandResponseBase
    {
        public ReadRemoteVersionInfoResponse(byte status, ConnectionHandle connectionHandle, byte version, ushort manufacturerName, ushort subVersion, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.ReadRemoteVersionInfo, status, packetInfo, connectionHandle.Value)
        {
            ConnectionHandle = connectionHandle;
            Version = (HCIVersion)version;
            ManufacturerName = manufacturerName;
            SubVersion = subVersion;
        }

        public ConnectionHandle ConnectionHandle { get; }

        public HCIVersion Version { get; }

        public ushort ManufacturerName { get; }

        public ushort SubVersion { get; }

        public static ReadRemoteVersionInfoResponse CreateErrorResponse(byte status, ConnectionHandle connectionHandle)
        {
            return new ReadRemoteVersionInfoResponse(status, connectionHandle, 0, 0, 0, null);
        }

        /// <summary>
        /// Reads the return parameters from index on: status, connection handle, then the values.
        /// </summary>
        public static ReadRemoteVersionInfoResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 3)
            {
                return new ReadRemoteVersionInfoResponse(status, default(ConnectionHandle), 0, 0, 0, packetInfo);
            }

            var connectionHandle = new ConnectionHandle(data, index + 1);
            return new ReadRemoteVersionInfoResponse(status, connectionHandle, data[index + 3], BitConverter.ToUInt16(data, index + 4), BitConverter.ToUInt16(data, index + 6), packetInfo);
        }
    }
}
