using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The return parameters of ReadLocalVersionInfo (Command Complete event).
    /// </summary>
    public class ReadLocalVersionInfoResponse : CommandResponseBase
    {
        public ReadLocalVersionInfoResponse(byte status, byte hciVersion, ushort hciRevision, byte lmpVersion, ushort manufacturerName, ushort lmpSubversion, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.ReadLocalVersionInfo, status, packetInfo)
        {
            HciVersion = (HCIVersion)hciVersion;
            HciRevision = hciRevision;
            LmpVersion = lmpVersion;
            ManufacturerName = manufacturerName;
            LmpSubversion = lmpSubversion;
        }

        public HCIVersion HciVersion { get; }

        public ushort HciRevision { get; }

        public byte LmpVersion { get; }

        public ushort ManufacturerName { get; }

        public ushort LmpSubversion { get; }

        /// <summary>
        /// Reads the return parameters from index on: status, then the values.
        /// </summary>
        public static ReadLocalVersionInfoResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 1 + 8)
            {
                return new ReadLocalVersionInfoResponse(status, 0, 0, 0, 0, 0, packetInfo);
            }

            return new ReadLocalVersionInfoResponse(status, data[index + 1], BitConverter.ToUInt16(data, index + 2), data[index + 4], BitConverter.ToUInt16(data, index + 5), BitConverter.ToUInt16(data, index + 7), packetInfo);
        }
    }
}
