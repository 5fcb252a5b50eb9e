using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The return parameters of LeReadBufferSize (Command Complete event).
    /// </summary>
    public class LeReadBufferSizeResponse : CommandResponseBase
    {
        public LeReadBufferSizeResponse(byte status, ushort leDataPacketLength, byte totalNumLeDataPackets, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.LeReadBufferSize, status, packetInfo)
        {
            LeDataPacketLength = leDataPacketLength;
            TotalNumLeDataPackets = totalNumLeDataPackets;
        }

        public ushort LeDataPacketLength { get; }

        public byte TotalNumLeDataPackets { get; }

        /// <summary>
        /// Reads the return parameters from index on: status, then the values.
        /// </summary>
        public static LeReadBufferSizeResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 1 + 3)
            {
                return new LeReadBufferSizeResponse(status, 0, 0, packetInfo);
            }

            return new LeReadBufferSizeResponse(status, BitConverter.ToUInt16(data, index + 1), data[index + 3], packetInfo);
        }
    }
}
