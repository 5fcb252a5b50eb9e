using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    public class ReadTransmitPowerLevelResponse : CommandResponseBase
    {
        public ReadTransmitPowerLevelResponse(byte status, ConnectionHandle connectionHandle, sbyte transmitPowerLevel, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.ReadTransmitPowerLevel, status, packetInfo, connectionHandle.Value)
        {
            ConnectionHandle = connectionHandle;
            TransmitPowerLevel = transmitPowerLevel;
        }

        public ConnectionHandle ConnectionHandle { get; }

        public sbyte TransmitPowerLevel { get; }

        public static ReadTransmitPowerLevelResponse CreateErrorResponse(byte status, ConnectionHandle connectionHandle)
        {
            return new ReadTransmitPowerLevelResponse(status, connectionHandle, 0, null);
        }

        /// <summary>
        /// Reads the return parameters from index on: status, connection handle, then the values.
        /// </summary>
        public static ReadTransmitPowerLevelResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 3)
            {
                return new ReadTransmitPowerLevelResponse(status, default(ConnectionHandle), 0, packetInfo);
            }

            var connectionHandle = new ConnectionHandle(data, index + 1);
            return new ReadTransmitPowerLevelResponse(status, connectionHandle, (sbyte)data[index + 3], packetInfo);
        }
    }
}
