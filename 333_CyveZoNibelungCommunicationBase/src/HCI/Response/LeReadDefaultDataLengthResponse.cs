using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The return parameters of LeReadDefaultDataLength (Command Complete event).
    /// </summary>
    public class LeReadDefaultDataLengthResponse : CommandResponseBase
    {
        public LeReadDefaultDataLengthResponse(byte status, ushort suggestedMaxTxOctets, ushort suggestedMaxTxTime, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.LeReadDefaultDataLength, status, packetInfo)
        {
            SuggestedMaxTxOctets = suggestedMaxTxOctets;
            SuggestedMaxTxTime = suggestedMaxTxTime;
        }

        public ushort SuggestedMaxTxOctets { get; }

        public ushort SuggestedMaxTxTime { get; }

        /// <summary>
        /// Reads the return parameters from index on: status, then the values.
        /// </summary>
        public static LeReadDefaultDataLengthResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 1 + 4)
            {
                return new LeReadDefaultDataLengthResponse(status, 0, 0, packetInfo);
            }

            return new LeReadDefaultDataLengthResponse(status, BitConverter.ToUInt16(data, index + 1), BitConverter.ToUInt16(data, index + 3), packetInfo);
        }
    }
}
