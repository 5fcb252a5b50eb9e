/*
 * Drives the LE credit-based connection part of L2CAP signalling over a signalling link, a
 * response queue and a dynamic channel dispatcher. HandleOpcode parses the incoming raw bytes: a
 * connection request becomes the OnLeCreditBasedConnectionRequest event, a connection response
 * goes to the response queue to wake the blocked sender, and a credit command goes to the
 * dispatcher. Sending a connection request registers a waiter, sends, then blocks until a response
 * arrives or the timeout expires, while sending credits does not wait. Credit packets that the
 * dispatcher emits come back out through OnLeFlowControlCredit. Each outgoing command kind draws
 * identifiers from its own counter and lock.
 */
using System;
using System.Runtime.CompilerServices;

using NLog;

using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;

namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    internal sealed class LeCreditBasedConnectionHandler : L2CapSignallingHandlerBase, ILeCreditBasedConnectionHandler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IL2CapSignallingLink _l2CapSignallingLink;
        /// <summary>
        /// Matches sent connection requests with their responses by link, identifier and response
        /// opcode; command rejects are also resolved through it.
        /// </summary>
        private readonly IL2CapSignallingResponseQueue _signallingResponseQueue;
        /// <summary>
        /// Takes incoming credits, and this class subscribes to its OnPacketDispatch from
        /// construction until disposal to receive queued credit packets back.
        /// </summary>
        private readonly IDynamicChannelDispatcher _dynamicChannelDispatcher;

        private byte _connectionRequestIdentifier; // "This identifier shall be different from that used in previous transmissions during at least 60 seconds." -BT Core 4.2 [Vol*3, PartA, 4.22]
        private byte _flowControlIdentifier; // Must be unique for every Flow Control Credit command, and MAY NOT be re-used until the previous in the same sequence has been acknowledged [Vol 3, Part A, Section 4.23 and Section 4.24]

        /// <summary>
        /// Separate locks keep the two identifier counters independent, so connection requests and
        /// credit commands each advance their own sequence through
        /// HandlerHelpers.GetNextIdentifier.
        /// </summary>
        private readonly object _connectionRequestIdentifierLock;
        private readonly object _flowControlIdentifierLock;

        /// <summary>
        /// Raised for credit packets the dispatcher emits, not straight from incoming credit
        /// commands; if Handled is still false afterwards, a debug line is logged.
        /// </summary>
        public event EventHandler<DynamicDispatchedPacketEventArgs> OnLeFlowControlCredit;
        /// <summary>
        /// Raised only when someone is subscribed, carrying the fields parsed from an incoming
        /// request together with the peer's identifier.
        /// </summary>
        public event EventHandler<LeCreditBasedConnectionRequestEventArgs> OnLeCreditBasedConnectionRequest;

        public LeCreditBasedConnectionHandler(IL2CapSignallingLink l2CapSignallingLink, IL2CapSignallingResponseQueue signallingResponseQueue, IDynamicChannelDispatcher dynamicChannelDispatcher)
        {
            _l2CapSignallingLink    = l2CapSignallingLink    ?? throw new ArgumentNullException(nameof(l2CapSignallingLink));
            _signallingResponseQueue = signallingResponseQueue ?? throw new ArgumentNullException(nameof(signallingResponseQueue));
            _dynamicChannelDispatcher = dynamicChannelDispatcher ?? throw new ArgumentNullException(nameof(dynamicChannelDispatcher));

            _connectionRequestIdentifierLock = new object();
            _flowControlIdentifierLock = new object();

            // these handlers are intended to handle flow control between the application and the link layer:
            _dynamicChannelDispatcher.OnPacketDispatch += DynamicChannelDispatcherOnPacketDispatch;
        }

        # region base class overrides

        /// <summary>
        /// Routes the three LE credit-based opcodes to their parsers and returns true once routed,
        /// even when the parser drops a too-short packet; any other opcode returns false and is
        /// left untouched.
        /// </summary>
        public override bool HandleOpcode(L2CapSignallingOpcode opcode, ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data)
        {
            switch (opcode)
            {
                case L2CapSignallingOpcode.LeCreditBasedConnectionRequest:
                    HandleLeCreditBasedConnectionRequest(connectionHandle, remoteIdentifier, data);
                    return true;

                case L2CapSignallingOpcode.LeCreditBasedConnectionResponse:
                    HandleLeCreditBasedConnectionResponse(connectionHandle, remoteIdentifier, data);
                    return true;

                case L2CapSignallingOpcode.LeFlowControlCredit:
                    HandleLeFlowControlCredit(connectionHandle, remoteIdentifier, data);
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds a rejected-response object when the rejected opcode is a connection request or a
        /// credit command, then tries to signal a pending waiter with it.
        /// </summary>
        public override bool HandleCommandRejected(L2CapSignallingOpcode opcode, ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data)
        {
            L2CapSignallingResponseBase response = null;

            switch (opcode)
            {
                case L2CapSignallingOpcode.LeCreditBasedConnectionRequest:
                    response = new LeCreditBasedConnectionResponse_Rejected();
                    break;

                case L2CapSignallingOpcode.LeFlowControlCredit:
                    response = new LeFlowControlCreditResponse_Rejected();
                    break;
            }

            // Opcodes other than those two leave response null and fall through to false without
            // logging.
            if (response != null)
            {
                // locate the pending response and signal with this response.  Nothing is returned !

                // Must be matching Identifier.
                // Should also be matching channel ID, but not all responses currently support this
                if (_signallingResponseQueue.FindSignalCommand(connectionHandle, remoteIdentifier, L2CapSignallingOpcode.LeCreditBasedConnectionResponse, new LeCreditBasedConnectionResponse_Rejected()))
                {
                    return true;
                }

                // log the warning and hope someone will complain about it...
                Logger.Warn("Received Connection-Oriented Connection Reject that does not match a request");
            }

            // False covers both unrelated opcodes and rejects that no pending waiter matched.
            return false;
        }

        #endregion

        #region ILeCreditBasedConnectionHandler Members

        /// <summary>
        /// Takes the next connection-request identifier and then blocks the calling thread for up
        /// to connectTimeout, waiting for the peer's response carrying that identifier on this
        /// link.
        /// </summary>
        public LeCreditBasedConnectionResponse SendLeCreditBasedConnectionRequest(ConnectionHandle connectionHandle, ushort lePsm, ushort sourceCid, ushort maxSduSize, ushort maxPduSize, ushort initialCredits, TimeSpan connectTimeout)
        {
            byte identifier = HandlerHelpers.GetNextIdentifier(_connectionRequestIdentifierLock, ref _connectionRequestIdentifier);

            // The format string and its arguments are only built when API logging is enabled.
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger, "SendLeCreditBasedConnectionRequest():\r\n\tConnectionHandle  : {0}\r\n\tIdentifier        : {1}\r\n\tLE_PSM            : 0x{2:X}\r\n\tSource CID        : {3}\r\n\tMax SDU Size      : {4}\r\n\tMax PDU Size      : {5}\r\n\tInitial Credits   : {6}\r\n(with timeout {7}",
                    connectionHandle.Value, identifier, lePsm, sourceCid, maxSduSize, maxPduSize, initialCredits, connectTimeout);
            }

            // wait for a response to this command - hold the instance in a using statement for appropriate disposal
            using (L2CapSignallingWaiter<LeCreditBasedConnectionResponse> waiter = _signallingResponseQueue.GetWaiterForCommand<LeCreditBasedConnectionResponse>(connectionHandle, identifier, L2CapSignallingOpcode.LeCreditBasedConnectionResponse))
            {
                // The waiter is registered before the request goes out, so even a very fast
                // response finds its listener.
                _l2CapSignallingLink.SendLeCreditBasedConnectionRequest(connectionHandle, identifier, lePsm, sourceCid, maxSduSize, maxPduSize, initialCredits);

                // Null means nothing arrived in time; a peer refusal still comes back as a
                // response carrying its result code.
                LeCreditBasedConnectionResponse result = waiter.WaitForResponse(connectTimeout);
                if (result == null)
                {
                    // Because a timeout throws, callers never receive a null result.
                    throw new LeCreditBasedTimeoutException("Timeout waiting for response to L2CAP Signalling LE Credit Based Connect Response");
                }

                // Leaving the using block disposes the waiter on both the return path and the
                // throw path.
                return result;
            }
        }

        /// <summary>
        /// Sends a credit grant for sourceCid and returns as soon as the link call does, with no
        /// waiter registered and no response awaited.
        /// </summary>
        public void SendLeFlowControlCredit(ConnectionHandle connectionHandle, ushort sourceCid, ushort credits)
        {
            // Draws from its own counter, independent of the connection-request identifier
            // sequence.
            byte identifier = HandlerHelpers.GetNextIdentifier(_flowControlIdentifierLock, ref _flowControlIdentifier);

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCallSimple(Logger, "SendLeFlowControlCredit(Connection Handle: {0}, Source CID: {1}, Credits: {2}):\r\n", connectionHandle.Value, sourceCid, credits);
            }

            _l2CapSignallingLink.SendLeFlowControlCreditEvent(connectionHandle, identifier, sourceCid, credits);
        }

        #endregion

        #region API Event Handlers

        /// <summary>
        /// Parses an incoming request with BitConverter, skipping the first four bytes: SPSM at
        /// offset 4, source CID at 6, SDU size at 8, PDU size at 10 and credits at 12, so 14 bytes
        /// is the minimum length.
        /// </summary>
        private void HandleLeCreditBasedConnectionRequest(ConnectionHandle connectionHandle, byte remoteIdentifier, byte[] data)
        {
            // A null buffer throws to HandleOpcode's caller, while a short buffer is only logged
            // and dropped and HandleOpcode still returns true.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // For example, a 12-byte buffer lacks the credits field at offsets 12 and 13 and is
            // dropped.
            if (data.Length < 14)
            {
                Logger.Error("Received invalid L2CAP Signaling LE Credit Based Connection Request!");
                return;
            }

            ushort spsm    = BitConverter.ToUInt16(data, 4);
            ushort srcCid  = BitConverter.ToUInt16(data, 6);
            ushort sduSize = BitConverter.ToUInt16(data, 8);
            ushort pduSize = BitConverter.ToUInt16(data, 10);
            ushort credits = BitConverter.ToUInt16(data, 12);

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiEvent(Logger, "LE Credit Based Connection Request received:\r\n\tConnectionHandle  : {0}\r\n\tIdentifier        : {1}\r\n\tPSM               : {2}\r\n\tSource CID        : {3}\r\n\tSDU Size          : {4}\r\n\tPDU Size          : {5}\r\n\tInitial Credits   : {6}",
                    connectionHandle.Value, remoteIdentifier, spsm, srcCid, sduSize, pduSize, credits);
            }

            // With no subscriber the request is parsed and logged but gets no further handling in
            // this class.
            if (OnLeCreditBasedConnectionRequest != null)
            {
                LeCreditBasedConnectionRequestEventArgs parameters = new LeCreditBasedConnectionRequestEventArgs(remoteIdentifier, spsm, srcCid, sduSize, pduSize, credits);
                InvokeOnLeCreditBasedConnectionRequest(parameters);
            }
        }

        /// <summary>
        /// Parses a response with destination CID at offset 4, SDU size at 6, PDU size at 8,
        /// credits at 10 and result at 12, again needing 14 bytes, and hands it to the waiter that
        /// SendLeCreditBasedConnectionRequest registered.
        /// </summary>
        private void HandleLeCreditBasedConnectionResponse(ConnectionHandle connectionHandle, byte remoteIdentifier, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length < 14)
            {
                Logger.Error("Received invalid L2CAP Signaling LE Credit Based Connection Response!");
                return;
            }

            ushort dcid    = BitConverter.ToUInt16(data, 4);
            ushort sduSize = BitConverter.ToUInt16(data, 6);
            ushort pduSize = BitConverter.ToUInt16(data, 8);
            ushort credits = BitConverter.ToUInt16(data, 10);

            LeCreditBasedConnectionResult result = (LeCreditBasedConnectionResult)BitConverter.ToUInt16(data, 12);

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiEvent(Logger, "LE Credit Based Connection Response received:\r\n\tConnectionHandle  : {0}\r\n\tIdentifier        : {1}\r\n\tDestination CID   : {2}\r\n\tSDU Size          : {3}\r\n\tPDU Size          : {4}\r\n\tInitial Credits   : {5}\r\n\tResult            : {6} (0x{7:X})",
                    connectionHandle.Value, remoteIdentifier, dcid, sduSize, pduSize, credits, LeCreditBasedConnectionResultCodeMapper.MapResultCodeToString(result), (ushort)result);
            }

            LeCreditBasedConnectionResponse response;
            // Only Success keeps the channel parameters; any other result builds a response that
            // carries just the result code.
            if (result == LeCreditBasedConnectionResult.Success)
            {
                response = new LeCreditBasedConnectionResponse(remoteIdentifier, dcid, sduSize, pduSize, credits);
            }
            else
            {
                response = new LeCreditBasedConnectionResponse(result);
            }

            // The key is link, identifier and response opcode, the same key the sender registered
            // its waiter under; an unmatched response is only logged.
            if (!_signallingResponseQueue.FindSignalCommand(connectionHandle, remoteIdentifier, L2CapSignallingOpcode.LeCreditBasedConnectionResponse, response))
            {
                Logger.Warn($"Received Connection-Oriented Connection Response that does not match a request: {response}");
            }
        }

        /// <summary>
        /// Parses a credit command with channel ID at offset 4 and credit delta at 6, so 8 bytes is
        /// the minimum, and hands it to the dispatcher instead of raising OnLeFlowControlCredit
        /// directly.
        /// </summary>
        private void HandleLeFlowControlCredit(ConnectionHandle connectionHandle, byte remoteIdentifier, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // For example, a 7-byte buffer cuts the delta field short and is dropped.
            if (data.Length < 8)
            {
                Logger.Error("Received invalid L2CAP Signaling LE Credit Control Flow packet!");
                return;
            }

            ushort channelId     = BitConverter.ToUInt16(data, 4);
            ushort deltaCredits  = BitConverter.ToUInt16(data, 6);

            Logger.Debug($"Dispatching LE Credit Control Flow packet (cid: {channelId}) with credits: {deltaCredits}");
            _dynamicChannelDispatcher.DispatchFlowControlCredits(connectionHandle, channelId, remoteIdentifier, deltaCredits);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Dispatcher callback: only QueuedCreditPackage packets are forwarded to
        /// OnLeFlowControlCredit with the same event args, and every other packet type is ignored
        /// here.
        /// </summary>
        private void DynamicChannelDispatcherOnPacketDispatch(object sender, DynamicDispatchedPacketEventArgs e)
        {
            if (e.Packet is QueuedCreditPackage p)
            {
                InvokeOnLeFlowControlCredit(e);

                // Handled is read after the subscribers have run, so with no subscriber, or none
                // marking the packet handled, it is only logged at debug level.
                if (!e.Handled)
                {
                    Logger.Debug($"LE Credit Control Flow packet (cid: {p.ChannelId}) with credits: {p.DeltaCredits} not handled!");
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Runs base disposal first, then clears OnLeFlowControlCredit and detaches from the
        /// dispatcher, so the dispatcher stops calling into the disposed handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                OnLeFlowControlCredit = null;
                _dynamicChannelDispatcher.OnPacketDispatch -= DynamicChannelDispatcherOnPacketDispatch;
            }
        }

        #endregion

        /// <summary>
        /// Both invokers go through EventHelpers.InvokeUserEvent, passing the event's name along
        /// with its current delegate and the args.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void InvokeOnLeFlowControlCredit(DynamicDispatchedPacketEventArgs args)
        {
            EventHelpers.InvokeUserEvent(this, nameof(OnLeFlowControlCredit), OnLeFlowControlCredit, args);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void InvokeOnLeCreditBasedConnectionRequest(LeCreditBasedConnectionRequestEventArgs args)
        {
            EventHelpers.InvokeUserEvent(this, nameof(OnLeCreditBasedConnectionRequest), OnLeCreditBasedConnectionRequest, args);
        }
    }
}
