using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Events
{
    [ExcludeFromCodeCoverage]
    public class DataBufferOverflowEventArgs : HciEventArgs
    {
        public DataBufferOverflowEventArgs(LinkType linkType, IncomingPacketInfo packetInfo) : base(packetInfo)
        {
            LinkType = linkType;
        }

        public LinkType LinkType { get; }
    }
}
