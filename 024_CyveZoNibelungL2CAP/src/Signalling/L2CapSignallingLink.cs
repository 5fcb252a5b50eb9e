/*
 * Sends L2CAP signalling packets over a single channel for any connection handle. The connection
 * request, flow control credit and disconnect request go through SendRequest, which records their
 * opcode per handle before sending. Responses and command rejects are sent directly and leave that
 * record alone. GetLastSendRequest reads the record back.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using NLog;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    internal class L2CapSignallingLink : IL2CapSignallingLink
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IL2CapChannel _channel;
        /// <summary>
        /// Holds the opcode of the most recent request sent on each connection handle. Each request
        /// overwrites it; nothing here removes entries.
        /// </summary>
        private readonly ConcurrentDictionary<ConnectionHandle, L2CapSignallingOpcode> _lastSendRequest;

        public L2CapSignallingLink(IL2CapChannel channel)
        {
            _channel = channel ?? throw new ArgumentNullException(nameof(channel));
            _lastSendRequest = new ConcurrentDictionary<ConnectionHandle, L2CapSignallingOpcode>();
        }

        /// <summary>
        /// A handle with no recorded request yields L2CapSignallingOpcode.None.
        /// </summary>
        public L2CapSignallingOpcode GetLastSendRequest(ConnectionHandle connectionHandle)
        {
            if (_lastSendRequest.TryGetValue(connectionHandle, out var lastRequestCode))
            {
                return lastRequestCode;
            }
            return L2CapSignallingOpcode.None;
        }

        public void SendLeCreditBasedConnectionRequest(ConnectionHandle connectionHandle, ushort remoteIdentifier, ushort lePsm, ushort sourceCid, ushort maxSduSize, ushort maxPduSize, ushort initialCredits)
        {
            Logger.Debug($"Sending LE Credit-Base Connection request: CID: {sourceCid}, Connection Handle: {connectionHandle}");

            var data = L2CapSignallingPacking.PackLeCreditBasedConnectionRequest(remoteIdentifier, lePsm, sourceCid, maxSduSize, maxPduSize, initialCredits);

            SendRequest(connectionHandle, L2CapSignallingOpcode.LeCreditBasedConnectionRequest, data);
        }

        /// <summary>
        /// Sent as a request, so LeFlowControlCredit becomes the handle's last sent request.
        /// </summary>
        public void SendLeFlowControlCreditEvent(ConnectionHandle connectionHandle, byte remoteIdentifier, ushort sourceCid, ushort credits)
        {
            Logger.Debug($"Sending LE Flow Control Credit event: CID: {sourceCid}, Connection Handle: {connectionHandle}, Credits: {credits}");

            var request = L2CapSignallingPacking.PackLeFlowControlCreditEvent(remoteIdentifier, sourceCid, credits);

            SendRequest(connectionHandle, L2CapSignallingOpcode.LeFlowControlCredit, request);
        }

        public void SendDisconnectRequest(ConnectionHandle connectionHandle, byte remoteIdentifier, ushort sourceCid, ushort destinationCid)
        {
            Logger.Debug($"Sending Disconnect request: Source CID: {sourceCid}, Destination CID: {destinationCid}, Connection Handle: {connectionHandle}, identifier: {remoteIdentifier}");

            var data = L2CapSignallingPacking.PackDisconnectRequest(remoteIdentifier, sourceCid, destinationCid);

            SendRequest(connectionHandle, L2CapSignallingOpcode.DisconnectionRequest, data);
        }

        /// <summary>
        /// Not recorded, so the last request for the handle stays whatever was sent before.
        /// </summary>
        public void SendDisconnectResponse(ConnectionHandle connectionHandle, byte remoteIdentifier, ushort sourceCid, ushort destinationCid)
        {
            Logger.Debug($"Sending Disconnect response: CID: {sourceCid}, Connection Handle: {connectionHandle}");

            var data = L2CapSignallingPacking.PackDisconnectResponse(remoteIdentifier, sourceCid, destinationCid);

            _channel.Send(connectionHandle, data);
        }

        public void SendConnectionParameterUpdateResponse(ConnectionHandle connectionHandle, byte remoteIdentifier, bool updateAccepted)
        {
            Logger.Debug($"Sending Update response: Connection Handle: {connectionHandle}");

            var data = L2CapSignallingPacking.PackConnectionParameterResponse(remoteIdentifier, updateAccepted);

            _channel.Send(connectionHandle, data);
        }

        public void SendCommandRejectInvalidCidResponse(ConnectionHandle connectionHandle, byte remoteIdentifier, ushort sourceCid, ushort localCid)
        {
            Logger.Debug($"Sending Command Reject response: CID: {sourceCid}, Connection Handle: {connectionHandle}");

            var data = L2CapSignallingPacking.PackCommandRejectInvalidCidResponse(remoteIdentifier, sourceCid, localCid);

            _channel.Send(connectionHandle, data);
        }

        /// <summary>
        /// The opcode appears only in the log line; the packed reject carries the identifier and a
        /// fixed reason.
        /// </summary>
        public void SendCommandRejectResponse(ConnectionHandle connectionHandle, byte remoteIdentifier, byte opcode)
        {
            Logger.Debug($"Sending Command Reject response: Connection Handle: {connectionHandle}, Opcode: 0x{opcode} ({(L2CapSignallingOpcode)opcode})");

            var data = L2CapSignallingPacking.PackCommandRejectResponse(remoteIdentifier);

            _channel.Send(connectionHandle, data);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SendRequest(ConnectionHandle connectionHandle, L2CapSignallingOpcode opcode, byte[] request)
        {
            _lastSendRequest[connectionHandle] = opcode;
            _channel.Send(connectionHandle, request);
        }
    }
}
