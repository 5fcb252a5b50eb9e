using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Events
{
    [ExcludeFromCodeCoverage]
    public class DataEchoEventArgs : HciEventArgs
    {
        public DataEchoEventArgs(long dataPacketSequenceNr, byte[] data, IncomingPacketInfo packetInfo) : base(packetInfo)
        {
            DataPacketSequenceNr = dataPacketSequenceNr;
            Data = data;
        }

        public long DataPacketSequenceNr { get; }

        public byte[] Data { get; }
    }
}
