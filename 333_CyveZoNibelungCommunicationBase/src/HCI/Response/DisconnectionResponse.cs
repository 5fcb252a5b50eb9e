using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    public class DisconnectionResponse : CommandResponseBase
    {
        public DisconnectionResponse(byte status, ConnectionHandle connectionHandle, byte reason)
            : base(CommandOpcode.Disconnect, status, null, connectionHandle.Value)
        {
            ConnectionHandle = connectionHandle;
            Reason = (HciErrorCode)reason;
        }

        public DisconnectionResponse(HciErrorCode status, ConnectionHandle connectionHandle, byte reason)
            : this((byte)status, connectionHandle, reason)
        {
        }

        public ConnectionHandle ConnectionHandle { get; }

        public HciErrorCode Reason { get; }

        public static DisconnectionResponse CreateErrorResponse(byte status)
        {
            return new DisconnectionResponse(status, default(ConnectionHandle), 0);
        }
    }
}
