using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    public class LeReadRemoteUserFeaturesResponse : CommandResponseBase
    {
        public LeReadRemoteUserFeaturesResponse(byte status, ConnectionHandle connectionHandle, byte[] leFeatures, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.LeReadRemoteUsedFeatures, status, packetInfo, connectionHandle.Value)
        {
            ConnectionHandle = connectionHandle;
            LeFeatures = leFeatures ?? new byte[8];
        }

        public ConnectionHandle ConnectionHandle { get; }

        /// <summary>
        /// The 8 bytes of LE features of the remote device.
        /// </summary>
        public byte[] LeFeatures { get; }

        public static LeReadRemoteUserFeaturesResponse CreateErrorResponse(byte status, ConnectionHandle connectionHandle)
        {
            return new LeReadRemoteUserFeaturesResponse(status, connectionHandle, null, null);
        }

        /// <summary>
        /// Reads the return parameters from index on: status, connection handle, then the values.
        /// </summary>
        public static LeReadRemoteUserFeaturesResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 3)
            {
                return new LeReadRemoteUserFeaturesResponse(status, default(ConnectionHandle), null, packetInfo);
            }

            var connectionHandle = new ConnectionHandle(data, index + 1);
            return new LeReadRemoteUserFeaturesResponse(status, connectionHandle, data.SubArray(index + 3, 8), packetInfo);
        }
    }
}
