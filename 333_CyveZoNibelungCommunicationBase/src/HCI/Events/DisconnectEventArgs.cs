using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Events
{
    [ExcludeFromCodeCoverage]
    public class DisconnectEventArgs : HciEventArgs
    {
        public DisconnectEventArgs(ConnectionHandle connectionHandle, HciErrorCode reason, IncomingPacketInfo packetInfo) : base(packetInfo)
        {
            ConnectionHandle = connectionHandle;
            Reason = reason;
        }

        public ConnectionHandle ConnectionHandle { get; }

        public HciErrorCode Reason { get; }

        public string ReasonText => $"{Reason} (0x{(byte)Reason:X2})";

        public override string ToString() => $"ConnectionHandle: {ConnectionHandle}, Reason: {Reason}, {PacketInfoString}";
    }
}
