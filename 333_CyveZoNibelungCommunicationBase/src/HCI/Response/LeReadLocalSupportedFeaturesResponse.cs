using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The return parameters of LeReadLocalSupportedFeatures (Command Complete event).
    /// </summary>
    public class LeReadLocalSupportedFeaturesResponse : CommandResponseBase
    {
        public LeReadLocalSupportedFeaturesResponse(byte status, byte[] leFeatures, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.LeReadLocalSupportedFeatures, status, packetInfo)
        {
            LeFeatures = leFeatures ?? new byte[8];
        }

        public byte[] LeFeatures { get; }

        /// <summary>
        /// Reads the return parameters from index on: status, then the values.
        /// </summary>
        public static LeReadLocalSupportedFeaturesResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 1 + 8)
            {
                return new LeReadLocalSupportedFeaturesResponse(status, null, packetInfo);
            }

            return new LeReadLocalSupportedFeaturesResponse(status, data.SubArray(index + 1, 8), packetInfo);
        }
    }
}
