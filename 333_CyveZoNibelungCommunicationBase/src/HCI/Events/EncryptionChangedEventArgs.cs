using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Communication.Base.SMP;

namespace CyveZo.Nibelung.Communication.Base.HCI.Events
{
    [ExcludeFromCodeCoverage]
    public class EncryptionChangedEventArgs : HciEventArgs
    {
        public EncryptionChangedEventArgs(ConnectionHandle connectionHandle, HciErrorCode statusCode, EncryptionStatus encryptionStatus, IncomingPacketInfo packetInfo) : base(packetInfo)
        {
            ConnectionHandle = connectionHandle;
            Status = statusCode;
            EncryptionStatus = encryptionStatus;
        }

        public ConnectionHandle ConnectionHandle { get; }

        public HciErrorCode Status { get; }

        public EncryptionStatus EncryptionStatus { get; }
    }
}
