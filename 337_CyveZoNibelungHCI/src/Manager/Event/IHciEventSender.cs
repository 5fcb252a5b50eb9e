using System.Collections.Generic;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Manager.Event
{
    /// <summary>
    /// Abstraction to send Hci Events, so protocol driver does not have a dependency to Command Receiver.
    /// For now, everything is still in same class, but at least this interface can be used to reference the implementation
    /// </summary>
    public interface IHciEventSender
    {
        /// <summary>
        /// Get enabled flag for advertising reports received event
        /// </summary>
        bool OnAdvertisingReportsReceivedEventEnabled { get; }

        /// <summary>
        /// Send Disconnect Received
        /// </summary>
        /// <param name="connectionHandle"></param>
        void OnDisconnectReceived(ConnectionHandle connectionHandle, HciErrorCode reason, IncomingPacketInfo packetInfo);

        /// <summary>
        /// Send Connection Update Received
        /// </summary>
        /// <param name="connectionHandle"></param>
        void OnConnectionUpdateReceived(ConnectionHandle connectionHandle, ushort conInterval, ushort conLatency, ushort supervisionTimeout, IncomingPacketInfo packetInfo);

        /// <summary>
        /// Send Advertising Reports Received
        /// </summary>
        /// <param name="reports"></param>
        void OnAdvertisingReportsReceived(IEnumerable<LeAdvertisingReportBase> reports, IncomingPacketInfo packetInfo);

        /// <summary>
        /// Sends a Hardware error event to the upper layers
        /// </summary>
        void OnHardwareErrorEventReceived(byte hardwareErrorCode, IncomingPacketInfo packetInfo);

        /// <summary>
        /// Evaluates wether or not to grant more buffer space to a specified connection.
        /// </summary>
        /// <param name="linkType">Link type of data buffer that overflow</param>
        void OnDataBufferOverflowEventReceived(LinkType linkType, IncomingPacketInfo packetInfo);

        /// <summary>
        /// Sends a data echo event received
        /// </summary>
        /// <param name="data"></param>
        void OnDataEchoEventReceived(byte[] data, long dataPacketSequenceNr, IncomingPacketInfo packetInfo);

        /// <summary>
        /// Send a LE Data Length Change event to upper levels
        /// </summary>
        /// <param name="connectionHandle"></param>
        /// <param name="maxTxOctets"></param>
        /// <param name="maxTxTime"></param>
        /// <param name="maxRxOctets"></param>
        /// <param name="maxRxTime"></param>
        void OnLeDataLengthChangeEventReceived(ConnectionHandle connectionHandle, int maxTxOctets, int maxTxTime, int maxRxOctets, int maxRxTime, IncomingPacketInfo packetInfo);

        /// <summary>
        /// Send Encryption Changed to upper levels
        /// </summary>
        /// <param name="connectionHandle"></param>
        /// <param name="encryptionStatus"></param>
        void OnEncryptionChangedReceived(ConnectionHandle connectionHandle, HciErrorCode statusCode, EncryptionStatus encryptionStatus, IncomingPacketInfo packetInfo);

        /// <summary>
        /// Send Encryption Key Refresh Complete to upper levels
        /// </summary>
        /// <param name="connectionHandle"></param>
        /// <param name="statusCode"></param>
        void OnEncryptionKeyRefreshCompleteReceived(ConnectionHandle connectionHandle, HciErrorCode statusCode, IncomingPacketInfo packetInfo);

        /// <summary>
        /// Send AuthenticatedPayloadTimeoutExpired to upper layers
        /// </summary>
        /// <param name="connectionHandle"></param>
        void OnAuthenticatedPayloadTimeoutExpiredReceived(ConnectionHandle connectionHandle, IncomingPacketInfo packetInfo);
    }
}
