using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The return parameters of LeReadWhiteListSize (Command Complete event).
    /// </summary>
    public class LeReadWhiteListSizeResponse : CommandResponseBase
    {
        public LeReadWhiteListSizeResponse(byte status, byte whiteListSize, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.LeReadWhiteListSize, status, packetInfo)
        {
            WhiteListSize = whiteListSize;
        }

        public byte WhiteListSize { get; }

        /// <summary>
        /// Reads the return parameters from index on: status, then the values.
        /// </summary>
        public static LeReadWhiteListSizeResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 1 + 1)
            {
                return new LeReadWhiteListSizeResponse(status, 0, packetInfo);
            }

            return new LeReadWhiteListSizeResponse(status, data[index + 1], packetInfo);
        }
    }
}
