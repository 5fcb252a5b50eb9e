using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Events
{
    [ExcludeFromCodeCoverage]
    public class EncryptionKeyRefreshCompleteEventArgs : HciEventArgs
    {
        public EncryptionKeyRefreshCompleteEventArgs(ConnectionHandle connectionHandle, HciErrorCode statusCode, IncomingPacketInfo packetInfo) : base(packetInfo)
        {
            ConnectionHandle = connectionHandle;
            Status = statusCode;
        }

        public ConnectionHandle ConnectionHandle { get; }

        public HciErrorCode Status { get; }

        public bool IsSuccess => Status == HciErrorCode.Success;
    }
}
