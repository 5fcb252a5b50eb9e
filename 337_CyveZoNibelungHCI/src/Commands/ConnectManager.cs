/*
 * Runs the HCI LE Create Connection flow and the Disconnect command on top of an HCI layer, a
 * connection list and a cache of handles already reported as disconnected. CreateConnection sends
 * the command and waits for its Command Status, then waits for the completion event, builds and
 * registers the connection object, runs the caller's prepare delegate and finally reads the remote
 * version info to validate the link. A flow-state field records which of these waits is active, so
 * that CancelPendingConnect, called from outside, can choose between sending LE Create Connection
 * Cancel, cancelling the pending version read, or only setting a flag. Disconnect can fire the
 * command without waiting, or subscribe to disconnect events and block until the matching handle
 * reports or a timeout derived from the connection parameters expires.
 */
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Exceptions;
using CyveZo.Nibelung.HCI.Manager;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Nibelung.Communication.Base;

namespace CyveZo.Nibelung.HCI.Commands
{
    /// <summary>
    /// Holds per-attempt state in fields, so one CreateConnection call at a time is assumed: each
    /// call resets the flow state and the cancel flag on entry and again in its finally block.
    /// </summary>
    internal class ConnectManager
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gives access to HCI command sending, connect and advertising flags, disconnect events
        /// and connection registration.
        /// </summary>
        private readonly IHciLayerInternals _hciLayer;
        private readonly IConnectionListUpdater _connectionList;
        private readonly IConnectionFactory _connectionFactory;
        /// <summary>
        /// Holds handles already seen as disconnected; a completion event for such a handle is
        /// answered with a Disconnect instead of being set up.
        /// </summary>
        private readonly IRemovedConnectionCache _removedConnectionCache;
        private readonly HciProtocolPacking _hciProtocolPacking;
        private readonly NibelungOptions _options;

        /// <summary>
        /// Maps a connection handle to its pending Read Remote Version Info command, filled through
        /// SetReadRemoteVersionInfoWaiter, so a cancel can reach the command by handle; the
        /// concurrent dictionary allows this without an extra lock.
        /// </summary>
        private readonly ConcurrentDictionary<ConnectionHandle, PendingCommand> _readRemoteVersionInfoCommands;

        /// <summary>
        /// Tells CancelPendingConnect which stage of CreateConnection is waiting; set by
        /// SetConnectFlowState at each stage and back to None in the finally block.
        /// </summary>
        private ConnectFlowState _connectFlowState;
        /// <summary>
        /// Set by CancelPendingConnect when no cancellable wait is active; read only when waiting
        /// for completion times out, to skip sending the cancel command again.
        /// </summary>
        private bool _cancelRequested;
        /// <summary>
        /// Handle of the most recent successful completion; it is not cleared between calls, so the
        /// finally block of a later failed call still uses it.
        /// </summary>
        private ConnectionHandle? _currentConnectionHandle;
        /// <summary>
        /// Kept across calls to detect handle wrap-around: a new handle numerically below this one
        /// clears the removed-connection cache.
        /// </summary>
        private ConnectionHandle? _lastConnectionHandle;

        /// <summary>
        /// True only while ReadRemoteVersionInfoOnConnect is running; reset in its finally block
        /// even when the call throws.
        /// </summary>
        public bool ReadRemoteVersionInfoCallInProgress { get; private set; }

        public ConnectManager(
            IHciLayerInternals hciLayer,
            IConnectionListUpdater connectionList,
            IConnectionFactory connectionFactory,
            IRemovedConnectionCache removedConnectionCache,
            NibelungOptions options
        )
        {
            // Every dependency except the packer is required; a null argument fails construction
            // with ArgumentNullException.
            _hciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));
            _connectionList = connectionList ?? throw new ArgumentNullException(nameof(connectionList));
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _removedConnectionCache = removedConnectionCache ?? throw new ArgumentNullException(nameof(removedConnectionCache));
            _options = options ?? throw new ArgumentNullException(nameof(options));

            _readRemoteVersionInfoCommands = new ConcurrentDictionary<ConnectionHandle, PendingCommand>();
            // The packer is created here rather than injected; it turns parameters into the raw
            // command bytes sent through the HCI layer.
            _hciProtocolPacking = new HciProtocolPacking();
        }

        /// <summary>
        /// Returns a failure response for HCI errors at every stage, but lets validation errors, a
        /// disposed layer after the prepare delegate, and non-timeout wait exceptions escape as
        /// exceptions; the finally block runs in all cases.
        /// </summary>
        public CreateConnectionResponse CreateConnection(CreateConnectionParameters parms)
        {
            if (parms == null) throw new ArgumentNullException(nameof(parms));

            // Validation runs before any state is touched, so a rejected request leaves the flags
            // and flow state of the layer unchanged.
            LeCreateConnection_ValidateAndDumpParms(parms);

            SetConnectFlowState(ConnectFlowState.None);
            _cancelRequested = false;

            // ConnectInProgress must be true before sending: LeCreateConnectionCancel only sends
            // the cancel command while this flag is set.
            _hciLayer.ConnectUsesWhitelist = parms.UseWhiteList;
            _hciLayer.ConnectInProgress = true;

            try
            {
                using (NamedLogger.GetCommandLogger(CommandOpcode.LeCreateConnection))
                {
                    var sendStatusResult = LeCreateConnection_SendAndWaitForStatus(parms);
                    // A failed Command Status means the controller never started connecting, so no
                    // completion is awaited.
                    if (!sendStatusResult.IsSuccess)
                    {
                        return CreateConnectionResponse.CreateResultFailure(sendStatusResult.Result);
                    }

                    // Get LE Connection complete response
                    var connectResponse = LeCreateConnection_WaitForCompletion(sendStatusResult.PendingCommand);

                    // Set after the completion wait whatever its outcome, including the null case
                    // below.
                    _hciLayer.AdvertisingIsRunning = false;
                    // Null is returned only when the wait timed out after the user had already
                    // asked to cancel; this is reported as an UnknownConnectionIdentifier status.
                    if (connectResponse == null)
                    {
                        return CreateConnectionResponse.CreateResultFailure(
                            new CommandStatusResponse(CommandOpcode.LeCreateConnection, HciErrorCode.UnknownConnectionIdentifier));
                    }

                    if (connectResponse.IsSuccess)
                    {
                        _currentConnectionHandle = connectResponse.ConnectionHandle;
                        if (_lastConnectionHandle.HasValue)
                        {
                            Logger.Debug($"<Add-Connection>  {_currentConnectionHandle.Value.Value} - {_lastConnectionHandle.Value.Value}");
                            // Example: last handle 5, new handle 2 means handles have wrapped, so
                            // cached removed handles may now collide with live ones and the whole
                            // cache is cleared.
                            if (_currentConnectionHandle.Value.Value < _lastConnectionHandle.Value.Value)
                            {
                                Logger.Debug($"NoahLINK Wireless handle wrap-around. Last seen Connection Handle was: {_lastConnectionHandle}. Current Connection Handle is: {_currentConnectionHandle}");
                                Logger.Debug("Clear all removed-connections cache");
                                // There was a connection close followed by a new connection on closed handle, that we might catch in ConnectionCache
                                _removedConnectionCache.Clear();
                            }
                        }

                        // Stored before the removed-cache check, so a handle rejected below still
                        // counts for later wrap-around detection.
                        _lastConnectionHandle = _currentConnectionHandle;
                        // The device disconnected before its completion event was processed; a
                        // non-waiting forced Disconnect is sent and the attempt fails with
                        // RemoteUserTerminatedConnection in the connect phase.
                        if (_removedConnectionCache.IsKnown(connectResponse.ConnectionHandle))
                        {
                            Logger.Debug("Received Connection Complete event for early-disconnected device. Connection Handle: {0}", connectResponse.ConnectionHandle);

                            // We are already disconnecting - just send Disconnect. We do nothing more regarding HCI
                            DisconnectEarlyDisconnectedDevice(connectResponse.ConnectionHandle,
                                HciErrorCode.UnknownConnectionIdentifier);

                            return CreateConnectionResponse.CreateResultFailure(
                                (byte)HciErrorCode.RemoteUserTerminatedConnection, ConnectFailPhase.ConnectPhase);
                        }

                        // Setup failures are caught here because the controller already holds a
                        // live link, which must be torn down with a waiting Disconnect before
                        // reporting ConnectionTerminatedByLocalHost.
                        IConnection connection;
                        try
                        {
                            // This adds the connection to the connectionlist!
                            connection = LeCreateConnection_SetupConnection(parms, connectResponse);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Internal error setting up connection. Disconnecting! (" + ex.Message + ")");

                            SafeDisconnect(connectResponse.ConnectionHandle,
                                HciErrorCode.ConnectionTerminatedByLocalHost);

                            return CreateConnectionResponse.CreateResultFailure(
                                (byte)HciErrorCode.ConnectionTerminatedByLocalHost, ConnectFailPhase.ConnectPhase);
                        }

                        // Invoke the User's Connection-Prepare Delegate, so he can install his event handlers on the newly
                        // Created Connection object.
                        LeCreateConnection_InvokeUserDelegate(parms, connection);

                        // Read-Remote-Version call - blocks until Read-Remote-Version response
                        var readVersionResponse = LeCreateConnection_ReadRemoteVersionInfo(connectResponse, connection);
                        // A non-null result means validation failed and the connection was already
                        // removed and disposed by the helper.
                        if (readVersionResponse != null)
                        {
                            // Read-Remote-Version failed
                            return readVersionResponse;
                        }

                        Logger.Debug("LECreateConnection() IsSuccess: ({1})\r\n\tAddress            : {0}\r\n\tConnectionHandle   : {1}\r\n\tThrottleEvents     : {2}",
                                           parms.PeerAddress.AddressBytesAsString(), connectResponse.ConnectionHandle, connection.ThrottleEvents);

                        return CreateConnectionResponse.CreateResultSuccess(connectResponse, connection);
                    }

                    // Reached for an unsuccessful completion event; its own status is passed into
                    // the failure response.
                    return CreateConnectionResponse.CreateResultFailure(connectResponse);
                }
            }
            finally
            {
                // Cleared first so that a cancel arriving afterwards no longer sends LE Create
                // Connection Cancel.
                _hciLayer.ConnectInProgress = false;
                SetConnectFlowState(ConnectFlowState.None);
                _cancelRequested = false;
                if (_currentConnectionHandle != null)
                {
                    // Drops any version-read waiter left for the last successful handle so the
                    // dictionary does not keep stale commands.
                    _readRemoteVersionInfoCommands.TryRemove(_currentConnectionHandle.Value, out _);
                }
            }
        }


        #region LeCreateConnection Helpers ***********************************************************

        /// <summary>
        /// Order matters: the high-priority limit is checked first, then the arguments, and only
        /// then whether the peer is already in the connection list, which is reported through
        /// LogThrowHciCommandException.
        /// </summary>
        private void LeCreateConnection_ValidateAndDumpParms(CreateConnectionParameters parms)
        {
            // Only requests flagged HighPriorityConnection are limited; see
            // CanCreateHighPriorityConnection for the count.
            if (parms.CreateConnectionFlags.HasFlag(CreateConnectionFlags.HighPriorityConnection) && !CanCreateHighPriorityConnection())
            {
                throw new OutOfHighPriorityConnectionsException(@"Can only have two simultaneous high-priority connections");
            }

            ValidateDumpConnectionArguments(parms);

            var peerConnection = _connectionList.TryGetConnectionByAddress(parms.PeerAddress);
            if (peerConnection != null)
            {
                HciExceptionHelpers.LogThrowHciCommandException(Logger,
                    "LeCreateConnection", CommandOpcode.LeCreateConnection,
                    "LeCreateConnection: Already connected to address {0}", parms.PeerAddress.AddressBytesAsString());
            }
        }

        /// <summary>
        /// Returns null on success; any other result has already undone the connection setup and is
        /// the failure response to return to the caller.
        /// </summary>
        private CreateConnectionResponse LeCreateConnection_ReadRemoteVersionInfo(
            LeCreateConnectionResponse connectResponse, IConnection connection)
        {
            // Flow state is switched before the blocking call so CancelPendingConnect cancels the
            // version read rather than the connect.
            SetConnectFlowState(ConnectFlowState.ReadRemoteVersionInfo);
            var readVersionStatus = ReadRemoteVersionInfoOnConnect(connectResponse.ConnectionHandle);
            switch (readVersionStatus)
            {
                // The link is already gone, so no Disconnect is sent, but the local connection is
                // still cleaned up below.
                case HciErrorCode.ConnectionFailedToBeEstablished:
                    break;

                case HciErrorCode.Success:
                    return null;

                // Any other status, including the codes mapped from timeout, cancel or unexpected
                // exceptions, sends a forced, non-waiting Disconnect before cleanup.
                default:
                    // Failed Read-Version-Info command. Fatal.
                    DisconnectEarlyDisconnectedDevice(connectResponse.ConnectionHandle, HciErrorCode.UnknownConnectionIdentifier);
                    break;
            }

            // Cleanup undoes LeCreateConnection_SetupConnection: the connection leaves the list,
            // its disconnect handlers are cleared and it is disposed.
            _connectionList.RemoveConnection(connection.ConnectionHandle, false, true);
            connection.ClearOnDisconnect();
            connection.Dispose();

            // The failing status is cast to a byte and tagged with the validate-connection phase
            // to tell it apart from connect-phase failures.
            return CreateConnectionResponse.CreateResultFailure((byte) readVersionStatus,
                ConnectFailPhase.ValidateConnectionPhase);
        }

        /// <summary>
        /// Lets the caller attach handlers before the version read, so events raised during
        /// validation are not lost.
        /// </summary>
        private void LeCreateConnection_InvokeUserDelegate(CreateConnectionParameters parms, IConnection connection)
        {
            // Invoke the User's Connection-Prepare Delegate, so he can install his event handlers on the newly
            // Created Connection object.
            if (parms.ConnectionPrepare != null)
            {
                try
                {
                    // We do not wait ON ANYTHING. The delegate might block or not.
                    Logger.Debug("LECreateConnection: Invoking User Connection-Prepare delegate");
                    // Runs on the calling thread, so a blocking delegate delays the rest of the
                    // connect flow.
                    parms.ConnectionPrepare.Invoke(connection);
                }
                catch (Exception ex)
                {
                    // Delegate exceptions are logged and swallowed so a faulty handler cannot
                    // abort an established link.
                    Logger.Error(ex, "LECreateConnection: User Connection-Prepare delegate threw exception");

                    // Ignore.
                }

                // The delegate can dispose the HCI layer; continuing would use a disposed layer,
                // so an InvalidOperationException is thrown out of CreateConnection.
                if (_hciLayer.IsDisposed)
                {
                    throw new InvalidOperationException("LECreateConnection: Connection was disposed by user callback to setup handlers");
                }
            }
        }

        /// <summary>
        /// Negotiated values (interval, latency, supervision timeout) come from the completion
        /// event, while CE lengths come from the request because the event does not carry them.
        /// </summary>
        private IConnection LeCreateConnection_SetupConnection(CreateConnectionParameters parms, LeCreateConnectionResponse connectResponse)
        {
            // NOTE: We use a factory to create the connection targetting the ILayer
            var connection = _connectionFactory.CreateConnection(connectResponse.ConnectionHandle, connectResponse.PeerAddress, parms.IsHighPriority);
            connection.ThrottleEvents = parms.ThrottleEvents;
            connection.Parameters.ConnectionInterval = connectResponse.ConnInterval;
            connection.Parameters.ConnectionLatency = connectResponse.ConnLatency;
            connection.Parameters.SupervisionTimeout = connectResponse.SupervisionTimeout;
            connection.Parameters.MinCeLength = parms.MinCeLength;
            connection.Parameters.MaxCeLength = parms.MaxCeLength;

            // Registers the connection with the layer; from here on, failures must remove it
            // again, as the version-read helper does.
            _hciLayer.InternalAddConnection(connection);
            return connection;
        }

        /// <summary>
        /// Returns the completion response, or null when a timeout happens after the user already
        /// cancelled; other timeouts are rethrown after a cancel attempt.
        /// </summary>
        private LeCreateConnectionResponse LeCreateConnection_WaitForCompletion(PendingCommand pendingCommand)
        {
            // We got successful Status. Now wait for complete, like in Response-Mode
            SetConnectFlowState(ConnectFlowState.WaitCompleted);
            LeCreateConnectionResponse connectResponse;
            try
            {
                Logger.Debug("LeCreateConnection: Got Command Status. Now waiting for LE-Create-Connection Response");
                // Passes -1 as the wait timeout; an HciTimeoutException is still handled below.
                connectResponse = pendingCommand.WaitForResponse<LeCreateConnectionResponse>(-1);
                Logger.Debug<LeCreateConnectionResponse>("LeCreateConnection: LE-Create-Connection received: {0}", connectResponse);
            }
            catch (HciTimeoutException htex)
            {
                if (_cancelRequested)
                {
                    Logger.Warn("LeCreateConnection: Timeout. But user already called Cancel-Connect");
                    return null;
                }

                Logger.Warn("LeCreateConnection: Timeout. Canceling connection request");
                try
                {
                    // On timeout the controller is told to stop connecting, and the completion
                    // event that follows the cancel is awaited; any error in this step is only
                    // logged.
                    LeCreateConnectionCancel();
                    connectResponse = pendingCommand.WaitForResponse<LeCreateConnectionResponse>(-1);
                    Logger.Debug<LeCreateConnectionResponse>("LeCreateConnection: LE-Create-Connection received 2: {0} (timeout-handling)",
                                       connectResponse);
                }
                catch (Exception ex)
                {
                    Logger.Debug(htex, "Error cancelling pending LeCreateConnection: {0}", ex.Message);
                    // Ignore.
                }

                // Rethrows the original timeout with its stack trace kept, even if the cancel step
                // obtained a completion response.
                ExceptionDispatchInfo.Capture(htex).Throw();
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception on waiting for Command Status for LeCreateConnection : {0}", ex.Message);
                throw;
            }

            return connectResponse;
        }

        /// <summary>
        /// Only packs and sends; the returned result carries both the Command Status and the
        /// pending command used to wait for the completion event.
        /// </summary>
        private SendResult<CommandStatusResponse> LeCreateConnection_SendAndWaitForStatus(CreateConnectionParameters parms)
        {
            var command = _hciProtocolPacking.PackLeCreateConnectionCommand(parms);

            // From this state until completion is awaited, CancelPendingConnect only sets
            // _cancelRequested.
            SetConnectFlowState(ConnectFlowState.WaitStatus);
            Logger.Debug("LeCreateConnection: Waiting for Command-Status");
            var createConnectionResult = _hciLayer.SendHciCommand<CommandStatusResponse>(CommandOpcode.LeCreateConnection, command);
            Logger.Debug<SendResult<CommandStatusResponse>>("LeCreateConnection: Command-Status received: {0}", createConnectionResult);

            return createConnectionResult;
        }

        #endregion LeCreateConnection Helpers ***********************************************************

        /// <summary>
        /// With forceDisconnect the command is sent even for a handle missing from the connection
        /// list; silentErrors turns an unknown handle or failed Command Status into an error
        /// response without an error log.
        /// </summary>
        public DisconnectionResponse Disconnect(ConnectionHandle connectionHandle, HciErrorCode reason, bool waitForDisconnect, bool silentErrors = false, bool forceDisconnect = false)
        {
            // A missing connection is allowed here; the checks below decide whether that is an
            // error.
            var connection = _connectionList.TryGetConnection(connectionHandle); // Do not throw

            if (Logger.IsDebugEnabled)
            {
                // Optimization: Only if Debug level
                string address = connection == null ? @"<unknown>" : connection.Address.AddressBytesAsString();
                ApiLoggingHelpers.LogApiCall(Logger, $"Disconnect({address}, Connection Handle: {connectionHandle}, reason: 0x{reason:X} ({'\''}{HciErrorCodeMapper.MapErrorCodeToString(reason)}{'\''}), waitForDisconnect: {waitForDisconnect})");
            }

            // Example: unknown handle, forceDisconnect false, silentErrors true gives an
            // UnknownConnectionIdentifier error response and nothing is sent.
            if (connection == null && !forceDisconnect)
            {
                if (silentErrors)
                {
                    return DisconnectionResponse.CreateErrorResponse((byte)HciErrorCode.UnknownConnectionIdentifier);
                }

                HciExceptionHelpers.LogThrowHciUnknownHandleException(Logger,
                    "ValidateIsKnownConnectionHandle", "Unknown Connection Handle: {0}", connectionHandle);
            }

            var command = _hciProtocolPacking.PackDisconnectConnect(connectionHandle, reason);
            // Fire-and-forget path: the command is sent on a pool thread and Success with the
            // requested reason is returned at once, before the controller answers.
            if (!waitForDisconnect)
            {
                using (NamedLogger.GetCommandStatusLogger(CommandOpcode.Disconnect))
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            // NOTE: We do not wait.
                            _hciLayer.SendHciCommand<CommandStatusResponse>(CommandOpcode.Disconnect, command);
                        }
                        catch (Exception ex)
                        {
                            // We should ignore exception here, since the only ways to fail is
                            // - indicate that we are not connected. We are about to disconnect!
                            // - actual HCI error. But we cannot report this back since we are not waiting for result.

                            if (Logger.IsTraceEnabled)
                            {
                                Logger.Trace(ex, "Exception while Sending Disconnect command: " + ex.Message);
                            }
                        }
                    });
                    // The reported reason is the requested one, not the one the controller later
                    // reports in its event.
                    return new DisconnectionResponse((byte)HciErrorCode.Success, connectionHandle, (byte)reason);
                }
            }
            else // waitForDisconnect == true
            {
                // Overwritten by the event handler with the reason from the matching disconnect
                // event.
                HciErrorCode actualReason = reason;
                // The event is held in a one-slot array so the local handler and the finally block
                // share the slot and the finally block can clear it.
                var waitingForSpecificDisconnectEvent = new ManualResetEvent[] { new ManualResetEvent(false) };

                // Calculate a wait-timeout based on connection interval and supervision timeout.
                // At some point the Connection should disconnect if no data is sent (actually it should
                // have sent the disconnect event before that, but we are extra sure with this)
                var timeout = connection == null ? 1000 : connection.Parameters.SupervisionTimeout * 10 + connection.Parameters.ConnectionInterval * 2 + 100;

                try
                {
                    // Subscribed before sending, so an event raised right after the command cannot
                    // be missed.
                    _hciLayer.HciEvents.OnDisconnect += disconnectEventHandler;

                    using (NamedLogger.GetCommandStatusLogger(CommandOpcode.Disconnect))
                    {
                        var sendResult = _hciLayer.SendHciCommand<CommandStatusResponse>(CommandOpcode.Disconnect, command);
                        // A failed Command Status means no disconnect event will come, so the
                        // method returns without waiting.
                        if (!sendResult.IsSuccess)
                        {
                            if (!silentErrors)
                            {
                                Logger.Error("Disconnect: Returning failed Command Status: {0}", sendResult.Status);
                            }

                            return DisconnectionResponse.CreateErrorResponse((byte)sendResult.Status);
                        }
                    }

                    var sw = Stopwatch.StartNew();
                    // Blocks until the handler sees this handle or the computed timeout elapses.
                    var evOccured = waitingForSpecificDisconnectEvent[0].WaitOne(timeout);
                    var ticks = sw.ElapsedMilliseconds;

                    Logger.Debug("Waited for Disconnect event for {0} ms (timeout: {1})", ticks, !evOccured ? "Yes" : "No");

                    // A missed event is reported through LogThrowHciCommandTimeoutException, with
                    // the timeout shown as hh:mm:ss.
                    if (!evOccured)
                    {
                        HciExceptionHelpers.LogThrowHciCommandTimeoutException(Logger,
                            "Disconnect", CommandOpcode.Disconnect,
                            "Timeout waiting for Disconnect event for Connection Handle {0}. Timeout {1}.",
                            connectionHandle, TimeSpan.FromMilliseconds(timeout).ToString(@"hh\:mm\:ss"));
                    }

                    return new DisconnectionResponse((byte)HciErrorCode.Success, connectionHandle, (byte)actualReason);
                }
                finally
                {
                    // Unsubscribes on every path, including the early return and the timeout.
                    _hciLayer.HciEvents.OnDisconnect -= disconnectEventHandler;
                    var ev = waitingForSpecificDisconnectEvent[0];
                    // The slot is cleared before disposal, so a handler running later reads null
                    // rather than the disposed instance.
                    waitingForSpecificDisconnectEvent[0] = null;
                    ev.Dispose();
                }

                // Ignores disconnect events for other handles; only a matching handle records the
                // reason and releases the wait.
                void disconnectEventHandler(object sender, Communication.Base.HCI.Events.DisconnectEventArgs args)
                {
                    var ev = waitingForSpecificDisconnectEvent[0];
                    if (args.ConnectionHandle == connectionHandle)
                    {
                        actualReason = args.Reason;
                        ev.SafeSet();
                    }
                }
            }
        }

        /// <summary>
        /// Acts by current flow state: while waiting for completion it sends LE Create Connection
        /// Cancel, during the version read it cancels that command, and otherwise it only sets a
        /// flag that CreateConnection resets on entry and exit.
        /// </summary>
        public void CancelPendingConnect()
        {
            Logger.Debug($"CancelPendingConnect called. ConnectFlowState is {_connectFlowState}");

            switch (_connectFlowState)
            {
                case ConnectFlowState.WaitCompleted:
                    LeCreateConnectionCancel();
                    break;

                case ConnectFlowState.ReadRemoteVersionInfo:
                    CancelPendingReadRemoteVersionInfo();
                    break;

                default:
                    _cancelRequested = true;
                    break;
            }
        }

        /// <summary>
        /// Passing null removes the waiter for the handle; otherwise any existing entry is
        /// replaced.
        /// </summary>
        public void SetReadRemoteVersionInfoWaiter(ConnectionHandle connectionHandle, PendingCommand command)
        {
            if (command == null)
            {
                _readRemoteVersionInfoCommands.TryRemove(connectionHandle, out _);
            }
            else
            {
                _readRemoteVersionInfoCommands[connectionHandle] = command;
            }
        }

        private void CancelPendingReadRemoteVersionInfo()
        {
            Logger.Debug("CancelPendingReadRemoteVersionInfo");
            // Needs both a current handle and a registered waiter for it; otherwise nothing is
            // cancelled.
            if (_currentConnectionHandle != null && _readRemoteVersionInfoCommands.TryGetValue(_currentConnectionHandle.Value, out var command)) command.CancelPending();
        }

        private void LeCreateConnectionCancel()
        {
            Logger.Debug("LeCreateConnectionCancel()");
            // Skips sending once CreateConnection has left its try block, since no connect is then
            // pending.
            if (_hciLayer.ConnectInProgress)
            {
                var command = _hciProtocolPacking.PackLeCreateConnectionCancelCommand();
                _hciLayer.SendHciCommand<HciStatusResponse>(CommandOpcode.LeCreateConnectionCancel, command);
            }
            else
            {
                Logger.Debug("Connect was not in progress. Skip sending LeCreateConnectionCancel");
            }
        }

        private void SetConnectFlowState(ConnectFlowState newState)
        {
            Logger.Debug($"SetConnectFlowState : {newState}");
            _connectFlowState = newState;
        }

        /// <summary>
        /// Maps every outcome to an HCI error code instead of throwing: timeouts and unexpected
        /// exceptions become ConnectionAcceptTimeoutExceeded, a cancel becomes
        /// OperationCanceledByHost, and a failed-to-establish status is passed through.
        /// </summary>
        private HciErrorCode ReadRemoteVersionInfoOnConnect(ConnectionHandle connectionHandle, TimeSpan? customTimeout = default)
        {
            try
            {
                ReadRemoteVersionInfoCallInProgress = true;
                var response = _hciLayer.ReadRemoteVersionInfoInternal(connectionHandle, customTimeout);
                if (response.IsSuccess && Logger.IsDebugEnabled)
                {
                    Logger.Debug<HCIVersion, ushort, ushort>("ReadRemoteVersionInfo : Version: {0}, Manufacturer-Name: {1}, Sub-Version: {2}", response.Version, response.ManufacturerName, response.SubVersion);
                }

                return response.Status;
            }
            catch (HciTimeoutException ex)
            {
                Logger.Warn(ex, "ReadRemoteVersionInfo TIMEOUT for Connection Handle: {0} : {1}", connectionHandle, ex.Message);
                return HciErrorCode.ConnectionAcceptTimeoutExceeded;
            }
            catch (HciCommandStatusException ex) when (ex.Status == HciErrorCode.ConnectionFailedToBeEstablished)
            {
                return HciErrorCode.ConnectionFailedToBeEstablished;
            }
            catch (HciCommandCanceledException)
            {
                Logger.Debug("ReadRemoteVersionInfoOnConnect HciCommandCanceledException");
                return HciErrorCode.OperationCanceledByHost;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error executing ReadRemoteVersionInfo: {0}", ex.Message);
                return HciErrorCode.ConnectionAcceptTimeoutExceeded;
            }
            finally
            {
                ReadRemoteVersionInfoCallInProgress = false;
            }
        }

        /// <summary>
        /// Sends a forced, silent Disconnect that by default does not wait; any exception is logged
        /// at debug level and dropped.
        /// </summary>
        private void DisconnectEarlyDisconnectedDevice(ConnectionHandle connectionHandle, HciErrorCode errorCode, bool waitForDisconnect = false)
        {
            try
            {
                Logger.Debug("Sending Disconnect to already-connected device. Connection Handle: {0}", connectionHandle);
                Disconnect(connectionHandle, errorCode, waitForDisconnect, true, true);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Error disconnect from already-closed device. Connection Handle: {0}", connectionHandle);
                // Ignore
            }
        }

        /// <summary>
        /// Forced, waiting and not silent, so failures are logged by Disconnect, but any exception,
        /// including a wait timeout, is swallowed here.
        /// </summary>
        private void SafeDisconnect(ConnectionHandle connectionHandle, HciErrorCode errorCode)
        {
            try
            {
                Logger.Debug("Disconnecting device. Connection Handle: {0}", connectionHandle);
                Disconnect(connectionHandle, errorCode, true, false, true);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Error disconnecting device. Connection Handle: {0}", connectionHandle);
                // Ignore
            }
        }

        /// <summary>
        /// Example: with two high-priority connections open, 2 &lt; 2 is false and a third
        /// high-priority request is rejected.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool CanCreateHighPriorityConnection() => _connectionList.ConnectionsInfo.NumberOfHighPriorityConnections < 2;

        /// <summary>
        /// Static, so it touches no instance state; it throws ArgumentNullException for a missing
        /// peer address before logging or range checks.
        /// </summary>
        private static void ValidateDumpConnectionArguments(CreateConnectionParameters parms)
        {
            if (parms.PeerAddress == null) throw new ArgumentNullException(nameof(parms.PeerAddress));

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                // Optimize
                var str = parms.DumpParameters();
                // Indents each line of the parameter dump by a tab under the logged call header.
                str = str.Replace(Environment.NewLine, Environment.NewLine + "\t");
                ApiLoggingHelpers.LogApiCall(Logger, "LeCreateConnection(" + parms.PeerAddress.AddressBytesAsString() + "):\r\n\t" + str);
            }

            HciParameterValidator.ValidateScanParameters(parms.ScanInterval, parms.ScanWindow);
            HciParameterValidator.ValidateConnectionParameters(
                parms.ConnIntervalMin,
                parms.ConnIntervalMax,
                parms.ConnLatency,
                parms.SupervisionTimeout,
                parms.MinCeLength,
                parms.MaxCeLength);
        }

        /// <summary>
        /// Stages of CreateConnection that CancelPendingConnect tells apart; None and WaitStatus
        /// are handled the same way there.
        /// </summary>
        private enum ConnectFlowState
        {
            None,
            WaitStatus,
            WaitCompleted,
            ReadRemoteVersionInfo
        }
    }
}
