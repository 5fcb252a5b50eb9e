using System;
using System.Linq;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The answer of the dongle to its own JalvivikPicCommand: the status, then the bytes it returned.
    /// </summary>
    public class PicCommandResponse : CommandResponseBase
    {
        public PicCommandResponse(byte status, byte[] rawData, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.JalvivikPicCommand, status, packetInfo)
        {
            RawData = rawData ?? new byte[0];
        }

        public byte[] RawData { get; }

        public static CommandResponseBase CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            return new PicCommandResponse(data[index], data.Skip(index + 1).ToArray(), packetInfo);
        }
    }
}
