using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The result of an LE Connection Update: the status and, on success, the new parameters
    /// from the LE Connection Update Complete event.
    /// </summary>
    public class LeConnectionUpdateResponse : CommandResponseBase
    {
        public LeConnectionUpdateResponse(byte status, ConnectionHandle connectionHandle, ushort connectionInterval, ushort connectionLatency,
                                          ushort supervisionTimeout, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.LeConnectionUpdate, status, packetInfo, connectionHandle.Value)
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

        public static LeConnectionUpdateResponse CreateErrorResponse(HciErrorCode status)
        {
            return new LeConnectionUpdateResponse((byte)status, default(ConnectionHandle), 0, 0, 0, null);
        }

        public static LeConnectionUpdateResponse CreateResultFailure(CommandResponseBase result)
        {
            return new LeConnectionUpdateResponse((byte)result.Status, default(ConnectionHandle), 0, 0, 0, result.PacketInfo);
        }
    }
}
