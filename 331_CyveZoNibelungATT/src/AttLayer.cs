/*
 * Implements the ATT protocol layer on L2CAP channel 4, matching outgoing ATT requests to their
 * incoming responses and routing every other incoming packet. A sender registers a wait object in
 * a shared response queue keyed by response opcode and connection handle, sends the PDU, and
 * blocks or awaits the result. Incoming packets are routed in order: error responses, then
 * notifications and indications, then known responses, then peer requests served by MTU exchange
 * or the GATT server. Timeouts and disconnects remove pending waits. Disposing detaches the layer
 * from HCI disconnect events and the channel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using NLog;
using CyveZo.Nibelung.ATT.Exceptions;
using CyveZo.Nibelung.ATT.Exceptions.Response;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.ATT.Response;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Events;
using CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.ATT
{
    /// <summary>
    /// Owns the channel subscription and the pending-response queue for all connections; each
    /// public send method goes through the same queue and channel.
    /// </summary>
    public class AttLayer : IAttLayer
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IHciEvents _hciEvents;
        private readonly IConnectionList _connectionList;
        private readonly IL2CapChannel _l2CapChannel;
        private readonly IGattServer _gattServer;
        private readonly IWaitForL2CapResponseFactory _waitForL2CapResponseFactory;
        private readonly IDataLoadBalancer _loadBalancer;
        /// <summary>
        /// Backing field for DefaultIndicationHandler; this class only stores and returns it.
        /// </summary>
        private ServerInitiatedCallback _defaultIndicationHandler;
        private bool _disposed;
        /// <summary>
        /// Read once from options. It is passed to each wait as the fixed response timeout, and it
        /// is also the per-queued-item unit used to scale the overall timeout.
        /// </summary>
        private readonly TimeSpan _attCommandResponseTimeout;
        /// <summary>
        /// Pending waits keyed by response opcode and connection handle. Entries are added before a
        /// request is sent and removed when a response or error arrives, on timeout, or for a whole
        /// connection on disconnect.
        /// </summary>
        private readonly L2CapResponseQueue<ResponseOpcode> _attResponseQueue;
        /// <summary>
        /// Turns ATT error codes into exceptions; AddAttErrorException can extend its mapping at
        /// runtime.
        /// </summary>
        private readonly AttErrorCodeToExceptionMapper _attErrorCodeToExceptionMapper;

        /// <summary>
        /// Bit 6 of an ATT opcode marks a command, which expects no reply. It decides whether an
        /// unhandled peer request is ignored or answered with Request-Not-Supported.
        /// </summary>
        private const byte AttPDUCommandFlag = 0x40;
        /// <summary>
        /// An Error Response names the request opcode, while waits are keyed by the expected
        /// response opcode. This table bridges the two; for example, an error to ReadRequest
        /// completes the wait registered for ReadResponse.
        /// </summary>
        private static readonly Dictionary<RequestCommandOpcode, ResponseOpcode> RequestToResponseMap = new Dictionary<RequestCommandOpcode, ResponseOpcode>
        {
            [RequestCommandOpcode.ExchangeMtuRequest] = ResponseOpcode.ExchangeMtuResponse,
            [RequestCommandOpcode.FindInformationRequest] = ResponseOpcode.FindInformationResponse,
            [RequestCommandOpcode.FindByTypeValueRequest] = ResponseOpcode.FindByTypeValueResponse,
            [RequestCommandOpcode.ReadByTypeRequest] = ResponseOpcode.ReadByTypeResponse,
            [RequestCommandOpcode.ReadRequest] = ResponseOpcode.ReadResponse,
            [RequestCommandOpcode.ReadBlobRequest] = ResponseOpcode.ReadBlobResponse,
            [RequestCommandOpcode.ReadMultipleRequest] = ResponseOpcode.ReadMultipleResponse,
            [RequestCommandOpcode.ReadByGroupTypeRequest] = ResponseOpcode.ReadByGroupTypeResponse,
            [RequestCommandOpcode.WriteRequest] = ResponseOpcode.WriteResponse,
            [RequestCommandOpcode.PrepareWriteRequest] = ResponseOpcode.PrepareWriteResponse,
            [RequestCommandOpcode.ExecuteWriteRequest] = ResponseOpcode.ExecuteWriteResponse,
        };

        public ServerInitiatedCallback DefaultIndicationHandler
        {
            get => _defaultIndicationHandler;
            set
            {
                // Clearing an already null handler logs nothing; the field is assigned in every
                // case.
                if (value != null) Logger.Debug("Default Indication Handler set");
                else if (_defaultIndicationHandler != null) Logger.Debug("Default Indication Handler cleared");
                _defaultIndicationHandler = value;
            }
        }

        public AttLayer(IHciEvents hciEvents, IL2CapLayer l2CapLayer, IConnectionList connectionList, NibelungOptions options,
            IGattServer gattServer, IWaitForL2CapResponseFactory waitForL2CapResponseFactory, IDataLoadBalancer loadBalancer)
        {
            // l2CapLayer and options are only needed during construction, so they are checked but
            // not stored.
            if (l2CapLayer == null) throw new ArgumentNullException(nameof(l2CapLayer));
            if (options == null) throw new ArgumentNullException(nameof(options));
            _hciEvents = hciEvents ?? throw new ArgumentNullException(nameof(hciEvents));
            _connectionList = connectionList ?? throw new ArgumentNullException(nameof(connectionList));
            _gattServer = gattServer ?? throw new ArgumentNullException(nameof(gattServer));
            _waitForL2CapResponseFactory = waitForL2CapResponseFactory ?? throw new ArgumentNullException(nameof(waitForL2CapResponseFactory));
            _loadBalancer = loadBalancer ?? throw new ArgumentNullException(nameof(loadBalancer));
            Logger.Debug("Instantiating {0}()", nameof(AttLayer));
            _attCommandResponseTimeout = options.AttCommandResponseTimeout;
            _attErrorCodeToExceptionMapper = new AttErrorCodeToExceptionMapper();
            // The queue and mapper exist before the receive callback is attached, so a packet
            // delivered right after subscription finds them ready.
            _attResponseQueue = new L2CapResponseQueue<ResponseOpcode>();
            _l2CapChannel = l2CapLayer.SubscribeToChannel(4);
            _l2CapChannel.OnDataReceivedCallback = L2CapChannelOnDataReceived;
            // Disconnect events cancel pending waits for that connection; Dispose removes this
            // subscription.
            _hciEvents.OnDisconnect += OnDisconnect;
            Logger.Debug("ATT Layer started with ATT Command Response Timeout: {0}", _attCommandResponseTimeout);
        }

        /// <summary>
        /// The wait is registered before the PDU is sent, so a response arriving immediately still
        /// finds a matching entry. The send is outside the try block, so only failures while
        /// waiting go through HandleResponseWaitException. The using block disposes the wait
        /// however the method exits.
        /// </summary>
        public virtual T SendAttCommand<T>(ResponseOpcode responseOpcode, ConnectionHandle connectionHandle, byte[] data,
            AttributeHandle? attributeHandle) where T : AttResponseBase
        {
            if (Logger.IsDebugEnabled) Logger.Debug("SendAttCommand(Response-Opcode: {0}, Connection Handle: {1}, Data: {2})",
                responseOpcode, connectionHandle, data.ToHexString());
            using (var wfr = GetResponseWait(responseOpcode, connectionHandle, attributeHandle))
            {
                // The wait's send-complete event is handed to the channel along with the data.
                _l2CapChannel.Send(connectionHandle, data, wfr.SendCompleteIl2CapEvent);
                try
                {
                    var attFixedTimeout = _attCommandResponseTimeout;
                    // The overall timeout grows with the connection's send queue length; the fixed
                    // timeout is passed alongside it.
                    var timeout = GetAttCommandSendTimeout(connectionHandle, attFixedTimeout);
                    return wfr.Wait<T>(timeout, attFixedTimeout);
                }
                catch (Exception ex)
                {
                    // Logs the failure and, on a timeout, removes the stale queue entry before the
                    // exception propagates.
                    HandleResponseWaitException(ex, responseOpcode, connectionHandle);
                    // Ok, we need to handle the exception, but don't lose the stack trace
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same sequence as SendAttCommand, except the channel send is awaited before the response
        /// wait starts.
        /// </summary>
        public virtual async Task<T> SendAttCommandAsync<T>(ResponseOpcode responseOpcode, ConnectionHandle connectionHandle,
            byte[] data, AttributeHandle? attributeHandle) where T : AttResponseBase
        {
            if (Logger.IsDebugEnabled) Logger.Debug("SendAttCommandAsync(Response-Opcode: {0}, Connection Handle: {1}, Data: {2})",
                responseOpcode, connectionHandle, data.ToHexString());
            using (var wfr = GetResponseWait(responseOpcode, connectionHandle, attributeHandle))
            {
                await _l2CapChannel.SendAsync(connectionHandle, data, wfr.SendCompleteIl2CapEvent);
                try
                {
                    var attFixedTimeout = _attCommandResponseTimeout;
                    var timeout = GetAttCommandSendTimeout(connectionHandle, attFixedTimeout);
                    return await wfr.WaitAsync<T>(timeout, attFixedTimeout).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    HandleResponseWaitException(ex, responseOpcode, connectionHandle);
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends without registering a wait. Any reply is not matched to this call. The layer also
        /// uses this method for its own replies and error responses to the peer.
        /// </summary>
        public virtual void SendAttCommandNoResponse(ConnectionHandle connectionHandle, byte[] data)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("SendAttCommandNoResponse(Connection Handle: {0}, Data: {1})",
                connectionHandle, data.ToHexString());
            _l2CapChannel.Send(connectionHandle, data);
        }

        public virtual async Task SendAttCommandNoResponseAsync(ConnectionHandle connectionHandle, byte[] data)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("SendAttCommandNoResponseAsync(Connection Handle: {0}, Data: {1})",
                connectionHandle, data.ToHexString());
            await _l2CapChannel.SendAsync(connectionHandle, data);
        }

        /// <summary>
        /// Same queue length that GetAttCommandSendTimeout multiplies by.
        /// </summary>
        public int GetSendQueueSize(ConnectionHandle connectionHandle)
        {
            return _loadBalancer.GetQueueLength(connectionHandle);
        }

        public void AddAttErrorException(AttErrorCode errorCode, MapAndGetAttException attException)
        {
            _attErrorCodeToExceptionMapper.AddAttErrorException(errorCode, attException);
        }

        #region Private stuff

        /// <summary>
        /// Multiplies the fixed timeout by the send queue length and clamps the result to 5000 ms
        /// minimum and int.MaxValue ms maximum. With a 30 s timeout and 3 queued items it yields 90
        /// 000 ms; with an empty queue the product is 0 and becomes 5000 ms.
        /// </summary>
        private TimeSpan GetAttCommandSendTimeout(ConnectionHandle connectionHandle, TimeSpan completeTimeout)
        {
            const double minTimeout = 5000d;
            const double maxTimeout = int.MaxValue;
            var queueLength = _loadBalancer.GetQueueLength(connectionHandle);
            var milliseconds = completeTimeout.TotalMilliseconds * queueLength;
            if (milliseconds < minTimeout) milliseconds = minTimeout;
            else if (milliseconds > maxTimeout) milliseconds = maxTimeout;
            return TimeSpan.FromMilliseconds(milliseconds);
        }

        /// <summary>
        /// Creates the wait and registers it in the response queue. If registration throws, the
        /// caller's using block never receives the object, so it is disposed here before
        /// rethrowing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private WaitForL2CapResponse GetResponseWait(ResponseOpcode responseOpcode, ConnectionHandle connectionHandle, AttributeHandle? attributeHandle)
        {
            var wfr = _waitForL2CapResponseFactory.Create(connectionHandle, responseOpcode, attributeHandle);
            try
            {
                AddResponseWait(responseOpcode, connectionHandle, wfr);
            }
            catch (Exception ex)
            {
                // Because this is a "using" block - need to dispose if if there's an exception
                wfr.Dispose();
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
            return wfr;
        }

        /// <summary>
        /// A peer's ATT error response is expected and logged at debug level; anything else is
        /// logged as an error. On L2CapWaitTimeoutException nothing else would dequeue the wait, so
        /// it is removed here. Otherwise a late response could complete a stale entry.
        /// </summary>
        private void HandleResponseWaitException(Exception ex, ResponseOpcode responseOpcode, ConnectionHandle connectionHandle)
        {
            if (ex is AttErrorResponseException attErrorResponseException)
            {
                Logger.Debug("ATT Response Exception waiting for command: {0} - {1} (Attribute Handle: {2}) (SendAttCommand*)",
                    responseOpcode, attErrorResponseException.Message, attErrorResponseException.AttributeHandle);
            }
            else
            {
                Logger.Error(ex, "Exception waiting for command: {0} : {1}", responseOpcode, ex.Message);
                if (ex is L2CapWaitTimeoutException)
                {
                    Logger.Debug("ATT Timeout. Removing wfr manually");
                    var wfResp = FindRemoveWaitResponse(responseOpcode, connectionHandle);
                    Logger.Debug($"FindRemoveWaitResponse: {(wfResp == null ? "failed" : "success")}");
                }
            }
        }

        /// <summary>
        /// Only channel 4 traffic is accepted; other channel IDs are logged and dropped.
        /// </summary>
        private void L2CapChannelOnDataReceived(object sender, L2CapDataReceivedArgs args)
        {
            if (args.ChannelId != 4)
            {
                Logger.Error("ATT layer received data not meant for the ATT layer: {0}", args.ChannelId);
                return;
            }
            IncomingAttPacketHandler(args.ConnectionHandle, args.Data);
        }

        /// <summary>
        /// Parses an Error Response as opcode, request opcode, a 2-byte handle and an error code,
        /// so at least 5 bytes are needed. The handle is read with BitConverter in machine byte
        /// order. The exception is returned to complete a wait, not thrown; a short packet throws
        /// AttException instead.
        /// </summary>
        private AttErrorResponseException ErrorResponseHandler(byte[] packet, ConnectionHandle connectionHandle)
        {
            if (packet.Length < 5) throw new AttException("Invalid packet size (ErrorResponse)");
            var requestCommandOpcode = (RequestCommandOpcode)packet[1];
            var errorCode = (AttErrorCode)packet[4];
            var responseHandle = BitConverter.ToUInt16(packet, 2);
            // Error codes that concern the whole PDU should carry handle 0. A mismatch in either
            // direction is only logged; the packet is still processed.
            if (ErrorResponseShouldHaveHandleZero(errorCode))
            {
                if (responseHandle != 0)
                {
                    Logger.Warn("Error Response {0} to request: {1} - Expected Handle Zero (0) but got {2}", errorCode, requestCommandOpcode, responseHandle);
                }
            }
            else if (responseHandle == 0)
            {
                Logger.Warn("Error Response {0} to request: {1} - Unexpected Handle Zero (0)", errorCode, requestCommandOpcode);
            }
            // Handle 0 is replaced by AttributeHandle.MaxHandle, so the exception always carries a
            // nonzero handle.
            var attHandle = new AttributeHandle(responseHandle != 0 ? responseHandle : AttributeHandle.MaxHandle.Value);
            return _attErrorCodeToExceptionMapper.MapErrorCodeToException(errorCode, requestCommandOpcode, attHandle, connectionHandle);
        }

        /// <summary>
        /// Routing order is error response, then notification or indication, then a response with a
        /// registered handler, and finally a request from the peer. An empty packet throws back to
        /// the channel callback instead of being logged.
        /// </summary>
        private void IncomingAttPacketHandler(ConnectionHandle connectionHandle, byte[] packet)
        {
            if (packet.Length < 1) throw new InvalidOperationException("Empty ATT packet received");
            var opcode = (ResponseOpcode) packet[0];
            if (opcode == ResponseOpcode.ErrorResponse)
            {
                // Only 2 bytes are checked here to find the wait. A 2–4 byte error packet still
                // completes its wait, through the AttException raised by ErrorResponseHandler.
                if (packet.Length < 2)
                {
                    Logger.Error("Invalid packet size for ErrorResponse received. Skipping!");
                    return;
                }
                var requestOpcode = (RequestCommandOpcode) packet[1];
                // A request opcode missing from the table maps to 0, which is then searched for
                // like any other opcode; a miss is logged below.
                var responseOpcode = MapRequestToResponseOpcode(requestOpcode);
                if (Logger.IsDebugEnabled)
                    Logger.Debug("Error Response received from ATT. RequestOpcode = {0} (0x{1:X}) => Response: {2} (0x{3:X})",
                        requestOpcode, (byte)requestOpcode, responseOpcode, (byte)responseOpcode);
                var wfr = FindRemoveWaitResponse(responseOpcode, connectionHandle);
                if (wfr == null)
                {
                    Logger.Error("Error Response received for Opcode '{0}' (0x{1:X}) but was not waiting for one. Connection Handle: {2}",
                        requestOpcode, (byte)requestOpcode, connectionHandle);
                    return;
                }
                InvokeErrorResponseHandler(packet, connectionHandle, wfr);
                return;
            }
            // Notifications and indications are handed to the connection's controller and never
            // touch the response queue.
            if (opcode == ResponseOpcode.HandleValueNotification || opcode == ResponseOpcode.HandleValueIndication)
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug("Server Initiated command received. Opcode = {0} (0x{0:X})", opcode);
                HandleServerInitiatedCommands(opcode, packet, connectionHandle);
                return;
            }
            var controller = GetControllerForHandle(connectionHandle);
            if (controller == null)
            {
                Logger.Error("Cannot find AttController for Connection Handle: {0}", connectionHandle);
                return;
            }
            // A null handler means the controller does not treat this opcode as a response, so the
            // packet is served as a peer request.
            var responseHandler = controller.GetResponseHandler(opcode);
            if (responseHandler != null)
            {
                WaitForL2CapResponse wfr = null;
                if (!IsServerInitiatedCommand(opcode))
                {
                    wfr = FindRemoveWaitResponse(opcode, connectionHandle);
                    if (wfr == null)
                    {
                        Logger.Error("Response received but was not waiting for one. Opcode: {0}, Connection Handle: {1}", opcode, connectionHandle);
                        return;
                    }
                }
                Logger.Debug("OK Response received from ATT. Opcode = {0} (0x{0:X})", opcode);
                // The handler completes the wait itself; any exception it throws still completes
                // the wait with an AttResponseError.
                InvokeHandlerWithErrorHandling(responseHandler, packet, wfr, connectionHandle);
            }
            else
            {
                HandleAttServerRequest(connectionHandle, controller.MtuSize, packet);
            }
        }

        /// <summary>
        /// Completes the wait in each case. A parsed error uses its own code; an
        /// AttErrorResponseException from the mapper uses that code; any other failure, such as a
        /// short packet, is reported with AttErrorCode.NoError.
        /// </summary>
        private void InvokeErrorResponseHandler(byte[] packet, ConnectionHandle connectionHandle, WaitForL2CapResponse wfr)
        {
            try
            {
                var ex = ErrorResponseHandler(packet, connectionHandle);
                wfr.SignalCompleted(new AttResponseError(ex, ex.ErrorCode));
            }
            catch (AttErrorResponseException ex)
            {
                wfr.SignalCompleted(new AttResponseError(ex, ex.ErrorCode));
            }
            catch (Exception ex)
            {
                wfr.SignalCompleted(new AttResponseError(ex, AttErrorCode.NoError));
            }
        }

        /// <summary>
        /// Tries the MTU exchange first, then the GATT server. Only when both decline does the
        /// command flag decide between ignoring the packet and replying with an error.
        /// </summary>
        private void HandleAttServerRequest(ConnectionHandle connectionHandle, ushort attMtuSize, byte[] packet)
        {
            if (packet.Length == 0)
            {
                SendAttCommandNoResponse(connectionHandle, AttProtocolPacking.AttErrorResponseInvalidPdu());
                return;
            }
            var requestCommandOpcode = (RequestCommandOpcode)packet[0];
            if (!HandleSlaveMtuExchangeRequest(connectionHandle, requestCommandOpcode, packet) &&
                !HandleSlaveGattServerRequest(connectionHandle, requestCommandOpcode, attMtuSize, packet))
            {
                // For example, opcode 0x52 has bit 0x40 set and is only logged, while 0x12 has it
                // clear and gets RequestNotSupported.
                if ((packet[0] & AttPDUCommandFlag) == AttPDUCommandFlag)
                {
                    Logger.Warn("Unhandled Slave ATT request COMMAND received: {0} (0x{1:X}. Packet: {2} - ignoring",
                        requestCommandOpcode, (byte)requestCommandOpcode, packet.ToHexString());
                }
                else
                {
                    Logger.Warn("Unhandled Slave ATT request received: {0} (0x{1:X}. Packet: {2} - Sending Request-Not-Supported",
                        requestCommandOpcode, (byte)requestCommandOpcode, packet.ToHexString());
                    SendAttErrorResponse(connectionHandle, requestCommandOpcode, AttErrorCode.RequestNotSupported);
                }
            }
        }

        /// <summary>
        /// Returns true for every Exchange MTU request, including failures, so it never falls
        /// through to the GATT server. With no controller, the error reply's own send failure is
        /// swallowed.
        /// </summary>
        private bool HandleSlaveMtuExchangeRequest(ConnectionHandle connectionHandle, RequestCommandOpcode opcode, byte[] packet)
        {
            // Exchange Mtu Request?
            if (opcode != RequestCommandOpcode.ExchangeMtuRequest) return false;
            var attController = GetControllerForHandle(connectionHandle);
            if (attController == null)
            {
                Logger.Error("Cannot find AttController for Connection Handle: {0}", connectionHandle);
                try
                {
                    // Send Request Not Supported, since we have no controller!
                    SendAttCommandNoResponse(connectionHandle, AttProtocolPacking.AttErrorResponseRequestNotSupported(opcode));
                }
                catch (Exception)
                {
                    // Disregard, since we are in the process of sending an error, and there's nothing we can do anyway
                }
                return true;
            }
            try
            {
                // The controller builds the MTU response packet from the request; any exception
                // becomes a Request-Not-Supported reply.
                var response = attController.SlaveInitiatedExchangeMtuSize(packet);
                SendAttCommandNoResponse(connectionHandle, response);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SlaveInitiatedExchangeMtuSize exception: {0}", ex.Message);
                SendAttCommandNoResponse(connectionHandle, AttProtocolPacking.AttErrorResponseRequestNotSupported(opcode));
            }
            return true;
        }

        /// <summary>
        /// Returns false only when the GATT server reports the packet unhandled. A handled packet
        /// without a response sends nothing. An exception counts as handled after a
        /// Request-Not-Supported reply.
        /// </summary>
        private bool HandleSlaveGattServerRequest(ConnectionHandle connectionHandle, RequestCommandOpcode opcode, ushort attMtuSize, byte[] packet)
        {
            try
            {
                var resp = _gattServer.Query(packet, connectionHandle, attMtuSize);
                if (!resp.CommandHandled) return false;
                if (resp.HasResponse)
                {
                    SendAttCommandNoResponse(connectionHandle, resp.Response);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GattServer.Query exception: {0}", ex.Message);
                SendAttCommandNoResponse(connectionHandle, AttProtocolPacking.AttErrorResponseRequestNotSupported(opcode));
            }
            return true;
        }

        /// <summary>
        /// Returns null and logs when the connection is no longer listed, for example after a
        /// disconnect.
        /// </summary>
        private IAttController GetControllerForHandle(ConnectionHandle handle)
        {
            var connection = _connectionList.TryGetConnection(handle);
            if (connection == null)
            {
                Logger.Error("Att Layer: Cannot find Connection for Connection Handle: {0}", handle);
                return null;
            }
            return connection.GetController<IAttController>();
        }

        /// <summary>
        /// A missing controller is logged as a warning only, since notifications can still arrive
        /// while a connection is closing.
        /// </summary>
        private void HandleServerInitiatedCommands(ResponseOpcode opcode, byte[] packet, ConnectionHandle connectionHandle)
        {
            var controller = GetControllerForHandle(connectionHandle);
            if (controller == null)
            {
                Logger.Warn("Controller for Connection Handle {0} not found. Has it been closed?", connectionHandle);
                return;
            }
            controller.HandleServerInitiatedCommands(opcode, packet);
        }

        /// <summary>
        /// Takes and clears all waits for the disconnected handle. Each one is completed with
        /// CommandCanceled, so blocked senders fail immediately instead of timing out. A signalling
        /// failure is swallowed so the remaining waits are still completed. The connection's entry
        /// is then removed from the queue.
        /// </summary>
        private void OnDisconnect(object sender, DisconnectEventArgs e)
        {
            var queue = _attResponseQueue.GetClearForConnectionHandle(e.ConnectionHandle);
            Logger.Debug("ATT Layer received Disconnect for Connection Handle: {0}. Pending commands: {1}",
                e.ConnectionHandle, queue.Count);
            foreach (var wfr in queue)
            {
                var opcode = wfr.GetOpcode<ResponseOpcode>();
                Logger.Debug("Signalling Command-Cancel to waiting ATT-Wait-For-Response OpCode : {0}", opcode);
                try
                {
                    Logger.Warn("Disconnect event received while waiting for ATT response: {0}", opcode);
                    wfr.SignalCompleted(new AttResponseError(new AttCommandCanceledException(opcode, e.ConnectionHandle), AttErrorCode.CommandCanceled));
                }
                catch (Exception)
                {
                    // No can do. Just need to signal
                }
            }
            _attResponseQueue.RemoveConnection(e.ConnectionHandle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static ResponseOpcode MapRequestToResponseOpcode(RequestCommandOpcode requestOpcode)
        {
            // Returns 0 when the request opcode is not in RequestToResponseMap.
            return RequestToResponseMap.TryGetValue(requestOpcode, out var responseOpcode) ? responseOpcode : 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InvokeHandlerWithErrorHandling(AttResponseHandler handler, byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle)
        {
            // Wraps the handler call so its exceptions complete the wait instead of reaching the
            // channel callback.
            InvokeActionWithErrorHandling(()=> handler.Invoke(packet, wfr, connectionHandle), wfr);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InvokeActionWithErrorHandling(Action action, WaitForL2CapResponse wfr)
        {
            try
            {
                action.Invoke();
            }
            catch (AttErrorResponseException ex)
            {
                wfr.SignalCompleted(new AttResponseError(ex, ex.ErrorCode));
            }
            catch (Exception ex)
            {
                wfr.SignalCompleted(new AttResponseError(ex, AttErrorCode.NoError));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AddResponseWait(ResponseOpcode responseOpcode, ConnectionHandle connectionHandle, WaitForL2CapResponse wfr)
        {
            _attResponseQueue.AddResponseWait(responseOpcode, connectionHandle, wfr);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private WaitForL2CapResponse FindRemoveWaitResponse(ResponseOpcode opcode, ConnectionHandle connectionHandle)
        {
            return _attResponseQueue.FindRemoveWaitResponse(opcode, connectionHandle);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsServerInitiatedCommand(ResponseOpcode opcode)
        {
            // True for the two PDUs a server sends unprompted, which have no matching request
            // wait.
            return opcode == ResponseOpcode.HandleValueNotification || opcode == ResponseOpcode.HandleValueIndication;
        }

        /// <summary>
        /// Builds an Error Response for the given request opcode and sends it without waiting; the
        /// handle is optional.
        /// </summary>
        private void SendAttErrorResponse(ConnectionHandle connectionHandle, RequestCommandOpcode opcode, AttErrorCode errorReason, AttributeHandle? attributeHandle = null)
        {
            var packet = AttProtocolPacking.CreateAttErrorResponse(opcode, errorReason, attributeHandle);
            SendAttCommandNoResponse(connectionHandle, packet);
        }

        /// <summary>
        /// True only for InvalidPDU, RequestNotSupported and InsufficientResources, the codes whose
        /// error response should carry handle 0.
        /// </summary>
        private static bool ErrorResponseShouldHaveHandleZero(AttErrorCode errorCode)
        {
            switch (errorCode)
            {
                case AttErrorCode.InvalidPDU:
                case AttErrorCode.RequestNotSupported:
                case AttErrorCode.InsufficientResources:
                    return true;
            }
            return false;
        }

        #endregion Private stuff

        #region IDisposable

        /// <summary>
        /// Runs once, and only when called with disposing true. It detaches the disconnect handler
        /// and disposes the channel; pending waits are not signalled here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                _hciEvents.OnDisconnect -= OnDisconnect;
                _l2CapChannel.Dispose();
            }
        }

        public void Dispose()
        {
            // Delegates to the virtual overload so subclasses can add their own cleanup.
            Dispose(true);
        }

        #endregion
    }
}
