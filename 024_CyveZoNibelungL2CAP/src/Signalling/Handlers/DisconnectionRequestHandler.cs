/*
 * Disconnects L2CAP dynamic channels over signalling, in both directions. For an outgoing request
 * it draws a fresh identifier, registers a waiter in the shared response queue before sending,
 * then blocks until the peer's response, a command reject or the timeout. Incoming responses and
 * rejects reach that waiter through the same queue key of connection, identifier and response
 * opcode. Incoming requests for an active, non-fixed channel raise OnDisconnectRequest and get a
 * response; all others get an invalid-CID command reject.
 */
using System;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    internal sealed class DisconnectionRequestHandler : L2CapSignallingHandlerBase, IDisconnectionRequestHandler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IL2CapLayer _l2CapLayer;
        private readonly IL2CapSignallingLink _l2CapSignallingLink;
        private readonly IL2CapSignallingResponseQueue _signallingResponseQueue;
        /// <summary>
        /// Guards _sendDisconnectIdentifier, which concurrent senders share; the first identifier
        /// issued is 1.
        /// </summary>
        private readonly object _sendDisconnectIdentifierLock;
        private byte _sendDisconnectIdentifier;

        /// <summary>
        /// This class is responsible for doing Disconnect over L2CAP signalling.
        /// </summary>
        public DisconnectionRequestHandler(IL2CapLayer l2CapLayer, IL2CapSignallingLink l2CapSignallingLink, IL2CapSignallingResponseQueue signallingResponseQueue)
        {
            _l2CapLayer = l2CapLayer ?? throw new ArgumentNullException(nameof(l2CapLayer));
            _l2CapSignallingLink = l2CapSignallingLink ?? throw new ArgumentNullException(nameof(l2CapSignallingLink));
            _signallingResponseQueue = signallingResponseQueue ?? throw new ArgumentNullException(nameof(signallingResponseQueue));
            _sendDisconnectIdentifierLock = new object();
        }

        /// <summary>
        /// Raised for an accepted incoming request, before the response is sent to the peer.
        /// </summary>
        public event EventHandler OnDisconnectRequest;

        #region L2CapSignalling

        /// <inheritdoc />
        public override bool HandleOpcode(L2CapSignallingOpcode opcode, ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data)
        {
            // Returns true only for the two disconnection opcodes, after handling them
            // synchronously on the caller's thread.
            switch (opcode)
            {
                case L2CapSignallingOpcode.DisconnectionRequest:
                    HandleDisconnectionRequest(connectionHandle, remoteIdentifier, length, data);
                    break;
                case L2CapSignallingOpcode.DisconnectionResponse:
                    HandleDisconnectionResponse(connectionHandle, remoteIdentifier, length, data);
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <inheritdoc />
        public override bool HandleCommandRejected(L2CapSignallingOpcode opcode, ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data)
        {
            switch (opcode)
            {
                case L2CapSignallingOpcode.DisconnectionRequest:
                    Logger.Error("Received Command Reject on Disconnect Request");
                    // A reject here answers a request sent from this class. The Rejected response
                    // is delivered under the DisconnectionResponse opcode the sender waits on, so
                    // SendDisconnectionRequest wakes and returns false.
                    _signallingResponseQueue.FindSignalCommand(connectionHandle, remoteIdentifier, L2CapSignallingOpcode.DisconnectionResponse, new L2CapSignallingDisconnectResponse_Rejected(remoteIdentifier));
                    break;
            }

            return false;
        }

        #endregion //L2CapSignalling

        /// <summary>
        /// Initiate a SendDisconnect signalling request, blocks until response is received or Timeout
        /// </summary>
        /// <param name="connectionHandle">Connection handle for the associated LE/ACL Connection</param>
        public bool SendDisconnectionRequest(ConnectionHandle connectionHandle, ushort sourceCid, ushort destinationCid, TimeSpan? timeout)
        {
            // Sanity Check
            if (_l2CapLayer.IsFixedChannel(sourceCid))
            {
                // Fixed channels cannot be disconnected by signalling, so this throws instead of
                // sending.
                Logger.Error("Cannot send L2CAP Signalling Disconnection Request for fixed channel {0}", (L2CapChannels)sourceCid);
                throw new InvalidOperationException($"Cannot send L2CAP Signalling Disconnection Request for fixed channel {(L2CapChannels)sourceCid}");
            }

            // Identifiers cycle from 1 to 255, so the waiter key differs from recent outgoing
            // requests on the same connection.
            var identifier = HandlerHelpers.GetNextIdentifier(_sendDisconnectIdentifierLock, ref _sendDisconnectIdentifier);

            // The waiter is registered before the request is sent, so even an immediate reply
            // finds its listener.
            using (var signal = _signallingResponseQueue.GetWaiterForCommand<L2CapSignallingDisconnectResponse>(connectionHandle, identifier, L2CapSignallingOpcode.DisconnectionResponse))
            {
                _l2CapSignallingLink.SendDisconnectRequest(connectionHandle, identifier, sourceCid, destinationCid);

                // With a null timeout the waiter's 10-second default applies. The result is null
                // on timeout.
                var response = signal.WaitForResponse(timeout);
                
                // Disposing the waiter at the end of the using block removes its queue entry, so a
                // late response finds no listener.
                if(response == null)
                    throw new L2CapWaitTimeoutException("Timeout waiting for response to L2CAP Signalling Disconnection Response");

                switch (response)
                {
                    // This response type is produced by HandleCommandRejected when the peer
                    // refused the request.
                    case L2CapSignallingDisconnectResponse_Rejected _:
                        Logger.Error("Disconnect Request rejected!");
                        return false;
                    default:
                    {
                        // Check that the SourceCid
                        if (response.SourceCid != sourceCid)
                        {
                            Logger.Warn("Received L2CAP Signalling Disconnection Response with mismatching Source CID. Expected: {0}. Response: {1}", sourceCid, response);
                            return false;
                        }

                        // Check DestinationCid            
                        if (response.DestinationCid != destinationCid)
                        {
                            Logger.Warn("Received L2CAP Signalling Disconnection Response with mismatching Destination CID. Expected: {0}. Response: {1}", destinationCid, response);
                            return false;
                        }

                        // Succeeds only when the response echoes both CIDs of the request.
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Find the corresponding L2Cap dynamic channel and reply to the request.
        /// </summary>
        private void HandleDisconnectionRequest(ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data)
        {
            // A null data array throws rather than being treated as malformed.
            if (data == null) throw new ArgumentNullException(nameof(data));

            // Needs the 4-byte header plus two 16-bit CIDs at offsets 4 and 6; shorter input is
            // dropped with no reply at all.
            if (data.Length < 8 || length < 4)
            {
                Logger.Error("Received invalid L2CAP Signaling Disconnection Request!");
                return;
            } 

            // destinationCid is the channel checked against the local L2CAP layer below.
            var destinationCid = BitConverter.ToUInt16(data, 4);
            var sourceCid = BitConverter.ToUInt16(data, 6); // This is the local side of the channel

            Logger.Debug("Received L2CAP Signalling Disconnection Request. Destination CID: {0}, Source CID: {1}", destinationCid, sourceCid);

            if (_l2CapLayer.IsFixedChannel(destinationCid))
            {
                Logger.Error("Received L2CAP Signalling Disconnection Request for fixed channel {0}. Sending reject!", (L2CapChannels)destinationCid);
                // The reject carries both CIDs as they were received.
                _l2CapSignallingLink.SendCommandRejectInvalidCidResponse(connectionHandle, remoteIdentifier, sourceCid, destinationCid);
                return;
            }

            // True only if the local layer reports this channel as active.
            var foundChannel = _l2CapLayer.IsChannelActive(destinationCid);

            // reply with disconnect response
            if (foundChannel)
            {
                Logger.Debug("Destination CID {0} found", destinationCid);

                InvokeDisconnectRequestHandler();

                // Echoes the request's identifier and both CIDs so the peer can match the
                // response.
                _l2CapSignallingLink.SendDisconnectResponse(connectionHandle, remoteIdentifier, sourceCid, destinationCid);
            }
            else
            {
                Logger.Error("Destination CID {0} not found", destinationCid);

                _l2CapSignallingLink.SendCommandRejectInvalidCidResponse(connectionHandle, remoteIdentifier, sourceCid, destinationCid);
                return;
            }
        }

        private void InvokeDisconnectRequestHandler()
        {
            EventHelpers.InvokeUserEvent(this, nameof(OnDisconnectRequest), OnDisconnectRequest);
        }

        private void HandleDisconnectionResponse(ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            // Same size rule as for requests. A malformed response is dropped without waking the
            // waiter, which then runs into its timeout.
            if (data.Length < 8 || length < 4)
            {
                Logger.Error("Received invalid L2CAP Signaling Disconnection Response!");
                return;
            }

            var destinationCid = BitConverter.ToUInt16(data, 4);
            var sourceCid = BitConverter.ToUInt16(data, 6); // This is the local side of the channel

            Logger.Debug("Received L2CAP Signalling Disconnection Response. Destination CID: {0}, Source CID: {1}, identifier: {2}", destinationCid, sourceCid, remoteIdentifier);

            // The identifier in a response is the one chosen in SendDisconnectionRequest. Together
            // with the connection and opcode it forms the same key the sender registered.
            var response = new L2CapSignallingDisconnectResponse(remoteIdentifier, sourceCid, destinationCid);
            if (!_signallingResponseQueue.FindSignalCommand(connectionHandle, remoteIdentifier, L2CapSignallingOpcode.DisconnectionResponse, response))
            {
                // There is no listener when the sender already timed out and disposed its waiter,
                // or when the response was unsolicited.
                Logger.Warn($"Failed to find Disconnect Response listener for Connection Handle: {connectionHandle}");
            }
        }
    }
}
