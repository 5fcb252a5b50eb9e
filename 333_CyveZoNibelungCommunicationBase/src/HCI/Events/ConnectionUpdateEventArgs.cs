using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Events
{
    [ExcludeFromCodeCoverage]
    public class ConnectionUpdateEventArgs : HciEventArgs
    {
        public ConnectionUpdateEventArgs(ConnectionHandle connectionHandle, ushort connectionInterval, ushort connectionLatency, ushort supervisionTimeout, IncomingPacketInfo packetInfo) : base(packetInfo)
        {
            ConnectionHandle = connectionHandle;
            ConnectionInterval = connectionInterval;
            ConnectionLatency = connectionLatency;
            SupervisionTimeout = supervisionTimeout;
        }

        public ConnectionHandle ConnectionHandle { get; }

        public ushort ConnectionInterval { get; }

        public ushort ConnectionLatency { get; }

        public ushort SupervisionTimeout { get; }
    }
}
