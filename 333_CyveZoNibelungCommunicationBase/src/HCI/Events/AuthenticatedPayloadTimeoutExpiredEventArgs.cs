using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Events
{
    [ExcludeFromCodeCoverage]
    public class AuthenticatedPayloadTimeoutExpiredEventArgs : HciEventArgs
    {
        public AuthenticatedPayloadTimeoutExpiredEventArgs(ConnectionHandle connectionHandle, IncomingPacketInfo packetInfo) : base(packetInfo)
        {
            ConnectionHandle = connectionHandle;
        }

        public ConnectionHandle ConnectionHandle { get; }
    }
}
