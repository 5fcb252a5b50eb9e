using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The return parameters of LeReadSupportedStates (Command Complete event).
    /// </summary>
    public class LeReadSupportedStatesResponse : CommandResponseBase
    {
        public LeReadSupportedStatesResponse(byte status, ulong leStates, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.LeReadSupportedStates, status, packetInfo)
        {
            LeStates = (LeSupportedStates)leStates;
        }

        public LeSupportedStates LeStates { get; }

        /// <summary>
        /// Reads the return parameters from index on: status, then the values.
        /// </summary>
        public static LeReadSupportedStatesResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 1 + 8)
            {
                return new LeReadSupportedStatesResponse(status, 0, packetInfo);
            }

            return new LeReadSupportedStatesResponse(status, BitConverter.ToUInt64(data, index + 1), packetInfo);
        }
    }
}
