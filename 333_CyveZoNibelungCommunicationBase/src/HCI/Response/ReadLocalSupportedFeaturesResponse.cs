using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The return parameters of ReadLocalSupportedFeatures (Command Complete event).
    /// </summary>
    public class ReadLocalSupportedFeaturesResponse : CommandResponseBase
    {
        public ReadLocalSupportedFeaturesResponse(byte status, byte[] lmpFeatures, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.ReadLocalSupportedFeatures, status, packetInfo)
        {
            LmpFeatures = new LmpFeatures(lmpFeatures ?? new byte[8]);
        }

        public LmpFeatures LmpFeatures { get; }

        /// <summary>
        /// Reads the return parameters from index on: status, then the values.
        /// </summary>
        public static ReadLocalSupportedFeaturesResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 1 + 8)
            {
                return new ReadLocalSupportedFeaturesResponse(status, null, packetInfo);
            }

            return new ReadLocalSupportedFeaturesResponse(status, data.SubArray(index + 1, 8), packetInfo);
        }
    }
}
