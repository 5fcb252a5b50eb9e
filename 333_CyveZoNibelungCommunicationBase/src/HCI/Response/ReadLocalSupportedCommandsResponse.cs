using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The return parameters of ReadLocalSupportedCommands (Command Complete event).
    /// </summary>
    public class ReadLocalSupportedCommandsResponse : CommandResponseBase
    {
        public ReadLocalSupportedCommandsResponse(byte status, byte[] supportedCommands, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.ReadLocalSupportedCommands, status, packetInfo)
        {
            SupportedCommands = supportedCommands ?? new byte[64];
        }

        /// <summary>
        /// 64 bytes, one bit a command.
        /// </summary>
        public byte[] SupportedCommands { get; }

        public byte[] GetSupportedCommands() => (byte[])SupportedCommands.Clone();

        /// <summary>
        /// Reads the return parameters from index on: status, then the values.
        /// </summary>
        public static ReadLocalSupportedCommandsResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 1 + 64)
            {
                return new ReadLocalSupportedCommandsResponse(status, null, packetInfo);
            }

            return new ReadLocalSupportedCommandsResponse(status, data.SubArray(index + 1, 64), packetInfo);
        }
    }
}
