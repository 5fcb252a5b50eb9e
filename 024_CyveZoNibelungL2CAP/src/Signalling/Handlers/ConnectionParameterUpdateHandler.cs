/*
 * Answers L2CAP signalling Connection Parameter Update Requests from a peer. HandleOpcode claims
 * the opcode and passes the raw packet to a thread-pool task. That task parses and validates the
 * four parameters, and rejects at once in AlwaysReject mode or for an unknown handle. Otherwise it
 * lets the connection's user event adjust them, issues an HCI LE connection update with retries,
 * and answers the peer with success or reject. The removed-connection cache is checked after each
 * step that can take time; once it lists the handle, the work stops and no reply is sent.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.HCI.Exceptions;

namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    internal sealed class ConnectionParameterUpdateHandler : L2CapSignallingHandlerBase, IConnectionParameterUpdateHandler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IControllerFactory _controllerFactory;
        private readonly IHciLayer _hciLayer;
        private readonly IRemovedConnectionCache _removedConnectionCache;
        private readonly IL2CapSignallingLink _l2CapSignallingLink;
        /// <summary>
        /// Fixed at construction. AlwaysReject answers every well-formed request with a reject
        /// after logging it, before any connection lookup.
        /// </summary>
        private readonly L2CapSignallingMode _mode;

        /// <summary>
        /// Counts total attempts, not extra ones: the do-while ends when the incremented counter
        /// reaches 5, so there are at most five LeConnectionUpdate calls.
        /// </summary>
        private const int MaxConnectionUpdateRetries = 5;

        /// <summary>
        /// Pause between failed attempts. Five attempts allow at most four pauses, 800 ms in all,
        /// spent sleeping on the worker thread.
        /// </summary>
        private readonly TimeSpan _connectionUpdateRetryDelay = TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// This class deals with L2CAP Signalling ConnectionParameterUpdate messages.
        /// </summary>
        public ConnectionParameterUpdateHandler(IControllerFactory controllerFactory, IHciLayer hciLayer, IRemovedConnectionCache removedConnectionCache, IL2CapSignallingLink l2CapSignallingLink, L2CapSignallingMode mode)
        {
            // Every dependency is required, and a null throws here so later handling never meets
            // one; mode is an enum and is kept as given.
            _controllerFactory = controllerFactory ?? throw new ArgumentNullException(nameof(controllerFactory));
            _hciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));
            _removedConnectionCache = removedConnectionCache ?? throw new ArgumentNullException(nameof(removedConnectionCache));
            _l2CapSignallingLink = l2CapSignallingLink ?? throw new ArgumentNullException(nameof(l2CapSignallingLink));
            _mode = mode;
        }

        #region L2CapSignalling

        /// <inheritdoc />
        public override bool HandleOpcode(L2CapSignallingOpcode opcode, ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data)
        {
            // Throws on null data for any opcode, before deciding whether this handler claims it.
            if (data == null) throw new ArgumentNullException(nameof(data));

            switch (opcode)
            {
                // Returns true as soon as the work is queued; the outcome reaches the peer later
                // from the background task.
                case L2CapSignallingOpcode.ConnectionParameterUpdateRequest:
                    ConnectionParameterUpdate(connectionHandle, remoteIdentifier, length, data);
                    return true;
                default:
                    return false;
            }
        }

        /// <inheritdoc />
        public override bool HandleCommandRejected(L2CapSignallingOpcode opcode, ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data)
        {
            switch (opcode)
            {
                case L2CapSignallingOpcode.ConnectionParameterUpdateRequest:
                    // In this class only responses are sent, never this request, so a reject for
                    // it is only logged; returning true still marks it as handled.
                    Logger.Error($"Received Command Reject on {opcode}. Should never happen!");
                    return true;
                default:
                    return false;
            }
        }

        #endregion //L2CapSignalling

        /// <summary>
        /// Runs on a thread-pool task and may block on the user event, the HCI call and the retry
        /// sleeps. Each failing check sends a reject, except the disconnect cases, which return
        /// silently.
        /// </summary>
        private void HandleConnectionParameterUpdateRequest(ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            // data holds a 4-byte signalling header before the payload, and length is the payload
            // size. Example: 12 bytes with length 8 passes (8 < 8 is false), while 12 bytes
            // claiming length 10 is rejected.
            if ((data.Length - 4) < length)
            {
                Logger.Error($"Received invalid L2CAP Signaling Connection Parameter Update Request (length mismatch) : {data.ToHexString()}. Rejecting request!");

                SendUpdateReject(connectionHandle, remoteIdentifier);

                return;
            }

            // The four 16-bit parameters sit at offsets 4 to 11, so at least 12 bytes are needed
            // before reading them.
            if (data.Length < 12)
            {
                Logger.Error($"Received invalid L2CAP Signaling Connection Parameter Update Request (to short) : {data.ToHexString()}. Rejecting request!");

                SendUpdateReject(connectionHandle, remoteIdentifier);

                return;
            }

            // Each value is read in BitConverter's host byte order.
            var intervalMin = BitConverter.ToUInt16(data, 4);
            var intervalMax = BitConverter.ToUInt16(data, 6);
            var latency = BitConverter.ToUInt16(data, 8);
            var supervisionTimeout = BitConverter.ToUInt16(data, 10);

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiEvent(Logger, "Received L2CAP Signalling Update Connection Request:\r\n\tConnectionHandle   : {0}\r\n\tIdentifier         : {1}\r\n\tconIntervalMin     : {2} mu\r\n\tconIntervalMax     : {3} mu\r\n\tconLatency         : {4}\r\n\tsupervisionTimeout : {5} (x10 ms units)",
                                              connectionHandle,
                                              remoteIdentifier,
                                              intervalMin,
                                              intervalMax,
                                              latency,
                                              supervisionTimeout
                                              );
            }

            // Checked only after parsing and logging, so rejected requests are still validated for
            // size and recorded.
            if (_mode == L2CapSignallingMode.AlwaysReject)
            {
                Logger.Debug("L2CapSignalling mode set to Always-Reject. Rejecting request!");

                SendUpdateReject(connectionHandle, remoteIdentifier);

                return;
            }

            // Find connection
            var connection = _hciLayer.TryGetConnection(connectionHandle);
            // A handle the HCI layer does not know gets a reject rather than silence.
            if (connection == null)
            {
                Logger.Warn("L2CAP Signalling Update Connection Request for unknown Connection Handle: {0}", connectionHandle);

                SendUpdateReject(connectionHandle, remoteIdentifier);

                return;
            }

            // Validate the received arguments and create a new args instance. 
            var origEventArgs = CreateConnectionUpdateEventArgs(intervalMin, intervalMax, latency, supervisionTimeout, connection);

            // Null means validation failed; the reason has already been logged.
            if (origEventArgs == null)
            {
                SendUpdateReject(connectionHandle, remoteIdentifier);

                return;
            }

            // Invoke user handler and get updated parameters
            var updatedEventArgs = InvokeUserUpdateConnectionEvent(connectionHandle, origEventArgs);

            // Abort if the connection is no longer active
            if (IsNoLongerConnected(connectionHandle))
            {
                // The user handler may have run for a long time. A handle now in the removed cache
                // ends the work with no reply, since the link is gone.
                Logger.Debug("Connection for Connection Handle {0} disconnected. Aborting Connection Update (0)", connectionHandle);

                return;
            }

            if (updatedEventArgs == null)
            {
                // Null comes when the second lookup inside InvokeUserUpdateConnectionEvent found
                // no connection.
                Logger.Debug("Connection for Connection Handle {0} disconnected or connection missing. Aborting Connection Update", connectionHandle);

                return;
            }

            // This is only logged; the values sent to the controller are always taken from
            // updatedEventArgs.
            if (origEventArgs.Equals(updatedEventArgs) == false)
            {
                Logger.Debug("User has overwritten L2CAP Signalling requested parameters. Modified values:\r\n\t{0}", updatedEventArgs);
            }

            // Abort if the user has choose to not handle the update      
            if (origEventArgs.Cancel)
            {
                Logger.Debug("L2CAP Signalling user handler choose to cancel Update Request. Sending Reject!");

                SendUpdateReject(connectionHandle, remoteIdentifier);

                return;
            }

            Logger.Debug("Sending LeConnectionUpdate from L2CAP Signalling");
            try
            {
                // failedException is set only when every attempt threw HciCommandStatusException.
                // Any other exception from the controller reaches the catch below.
                var response = SendRetryConnectionUpdate(updatedEventArgs, connectionHandle, out var failedException);
                if (failedException != null)
                {
                    Logger.Error(failedException, "LeConnectionUpdate failed {0} times. Aborting!", MaxConnectionUpdateRetries);

                    SendUpdateReject(connectionHandle, remoteIdentifier);
                }
                else if ((response != null) && response.IsSuccess)
                {
                    Logger.Debug("L2CAP Signalling Update Connection HCI call succeeded");
                    // The peer gets a success response only when the controller reported success.
                    SendUpdateSuccess(connectionHandle, remoteIdentifier);
                }
                else
                {
                    // Both statuses, including the UnknownConnectionIdentifier that
                    // SendRetryConnectionUpdate creates when the handle was removed, are treated
                    // as a disconnect under way, and no reply is sent. A null response falls
                    // through to the reject branch.
                    if ((response != null) && ((response.Status == HciErrorCode.UnknownConnectionIdentifier) || (response.Status == HciErrorCode.InvalidHciCommandParameters)))
                    {
                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace("L2CAP signalling: LeConnectionUpdate - Unknown Connection Identifier - Ignoring, device disconnecting");
                        }
                    }
                    else
                    {
                        Logger.Error("L2CAP signalling: LeConnectionUpdate call failed");
                        SendUpdateReject(connectionHandle, remoteIdentifier);
                    }
                }
            }
            catch (Exception e)
            {
                // Any unexpected failure still ends with a reject, so the peer always receives an
                // answer to a request on a live link.
                Logger.Error(e, "Exception in call to LeConnectionUpdate ({0})", e.Message);

                SendUpdateReject(connectionHandle, remoteIdentifier);
            }
        }

        private void ConnectionParameterUpdate(ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            // Queues the work so the signalling receive path returns at once, because the handler
            // can block for seconds. The array is read later on another thread, so the caller must
            // not change it afterwards.
            Task.Run(() => HandleConnectionParameterUpdateRequest(connectionHandle, remoteIdentifier, length, data));
        }

        /// <summary>
        /// Try to create a <see cref="OnL2CapSignallingEventArgs"/> from the received parameters.
        /// </summary>
        /// <remarks>
        /// Tries to create a <see cref="OnL2CapSignallingEventArgs"/> from the received parameters, calls the
        /// HciParameterValidator to verify the parameters. If input parameters are invalid returns null.
        /// </remarks>
        private static OnL2CapSignallingEventArgs CreateConnectionUpdateEventArgs(ushort intervalMin, ushort intervalMax, ushort latency, ushort supervisionTimeout, IConnection connection)
        {
            // The request carries no CE lengths, so the connection's current MinCeLength and
            // MaxCeLength are validated and carried through unchanged. Any exception from the
            // validator or the constructor becomes null, which the caller turns into a reject.
            try
            {
                // Validate arguments. If invalid values throws an exception
                HciParameterValidator.ValidateConnectionParameters(
                    intervalMin, intervalMax, latency, supervisionTimeout,
                    connection.Parameters.MinCeLength, connection.Parameters.MaxCeLength);

                return new OnL2CapSignallingEventArgs(
                    intervalMin,
                    intervalMax,
                    latency,
                    supervisionTimeout,
                    connection.Parameters.MinCeLength,
                    connection.Parameters.MaxCeLength);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error in Connection Update parameters : {0}. Update Request will be rejected", e.Message);
            }

            return null;
        }

        private OnL2CapSignallingEventArgs InvokeUserUpdateConnectionEvent(ConnectionHandle connectionHandle, OnL2CapSignallingEventArgs eventArgs)
        {
            // Looks the connection up again because it may have been removed since the first
            // lookup; if it is gone, the result is null and the caller stops silently.
            var connection = _hciLayer.TryGetConnection(connectionHandle);

            // User may have disconnected!
            return connection?.FireOnL2CapSignallingUpdateConnection(eventArgs);
        }

        private void SendUpdateSuccess(ConnectionHandle connectionHandle, byte remoteIdentifier)
        {
            Logger.Debug("Sending response to L2CAP Signalling : Success!");

            // Echoes the peer's identifier so the peer can pair this response with its request;
            // true means accepted.
            _l2CapSignallingLink.SendConnectionParameterUpdateResponse(connectionHandle, remoteIdentifier, true);
        }

        private void SendUpdateReject(ConnectionHandle connectionHandle, byte remoteIdentifier)
        {
            Logger.Debug("Sending response to L2CAP Signalling : Rejected!");

            // Same response with false, meaning rejected.
            _l2CapSignallingLink.SendConnectionParameterUpdateResponse(connectionHandle, remoteIdentifier, false);
        }

        private LeConnectionUpdateResponse SendRetryConnectionUpdate(OnL2CapSignallingEventArgs eventArgs, ConnectionHandle connectionHandle, out Exception failedException)
        {
            // Resolves the controller once per call for this handle, and every retry uses it.
            var controller = _controllerFactory.GetController<IHciController>(connectionHandle);
            failedException = null;
            LeConnectionUpdateResponse response = null;

            var retries = 0;
            do
            {
                // Set only by a failed previous attempt, so the first pass never sleeps. Clearing
                // it lets a successful retry leave the loop.
                if (failedException != null)
                {
                    Logger.Debug("Wait {0} ms before retrying", _connectionUpdateRetryDelay.TotalMilliseconds);
                    Thread.Sleep(_connectionUpdateRetryDelay);
                    Logger.Debug("Retrying LeConnectionUpdate() {0} / {1} ...", retries, MaxConnectionUpdateRetries);

                    failedException = null;
                }

                try
                {
                    // Checked before every attempt so no HCI command is sent for a link already
                    // removed.
                    if (IsNoLongerConnected(connectionHandle))
                    {
                        Logger.Debug("Connection for Connection Handle {0} disconnected. Aborting Connection Update (1)", connectionHandle);

                        // This status is one the caller treats as a disconnect, so it sends no
                        // reply.
                        return LeConnectionUpdateResponse.CreateErrorResponse(HciErrorCode.UnknownConnectionIdentifier);
                    }

                    response = controller.LeConnectionUpdate(eventArgs.ConnIntervalMin,
                        eventArgs.ConnIntervalMax,
                        eventArgs.ConnLatency,
                        eventArgs.SupervisionTimeout,
                        eventArgs.MinCeLength,
                        eventArgs.MaxCeLength);
                }
                catch (HciCommandStatusException e)
                {
                    // A command-status failure may be the disconnect itself, so the cache is
                    // checked again before counting this as a retryable failure.
                    if (IsNoLongerConnected(connectionHandle))
                    {
                        Logger.Debug("Connection for Connection Handle {0} disconnected. Aborting Connection Update (2)", connectionHandle);

                        return LeConnectionUpdateResponse.CreateErrorResponse(HciErrorCode.UnknownConnectionIdentifier);
                    }

                    Logger.Warn(e, "LeConnectionUpdate failed. Try {0} / {1}. Error: {2}", retries + 1, MaxConnectionUpdateRetries, e.Message);

                    // The stored exception both drives the loop and, if still set after the last
                    // attempt, tells the caller that all attempts failed. Trace: attempts 1 to 4
                    // fail and retries climbs to 4 while looping; attempt 5 fails, retries becomes
                    // 5, and the loop ends with failedException set.
                    failedException = e;

                }
            } while (failedException != null && ++retries < MaxConnectionUpdateRetries);

            // Null when every attempt threw or when the controller returned null; the caller
            // checks failedException first.
            return response;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsNoLongerConnected(ConnectionHandle connectionHandle)
        {
            // A handle present in the removed-connection cache counts as disconnected, and every
            // abort check in this class goes through here.
            return _removedConnectionCache.IsKnown(connectionHandle);
        }
    }
}
