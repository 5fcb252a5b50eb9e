/*
 * Creates and tracks LE credit-based dynamic channels on one connection, both those opened from
 * this side and those requested by the remote. An outgoing request reserves or checks a local CID,
 * registers it with the dispatcher and sends the request through the signalling handler. On
 * success it subscribes the local CID and pairs it with a wrapper for the remote CID in a
 * ConnectionOrientedChannel, stored by remote CID. An incoming request reserves a local CID, then
 * raises OnCreateChannelRequest with a ChannelAcceptor whose accept or reject call sends the
 * reply. Dispose detaches from the handler and disposes every stored channel.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.L2CAP.Signalling.Handlers;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    public class L2CapSignallingController : BaseController, IL2CapSignallingController
    {
        /// <summary>
        /// Raised for each incoming LE credit-based connection request. A subscriber answers
        /// through the acceptor in the event args and sets IsHandledByClient. With no subscriber,
        /// or when no subscriber handles it, the remote gets LePsmNotSupported.
        /// </summary>
        public event EventHandler<DynamicChannelCreateRequestEventArgs> OnCreateChannelRequest;
        
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IL2CapLayer _l2CapLayer;
        private readonly IL2CapSignalling _l2CapSignalling;
        private readonly IDynamicChannelDispatcher _dynamicChannelDispatcher;
        private readonly ILeCreditBasedConnectionHandler _leCreditBasedConnectionHandler;

        /// <summary>
        /// Keyed by the remote (destination) CID, not the local one. A later channel with the same
        /// destination CID replaces the earlier entry. Entries are disposed by RemoveChannel and by
        /// Dispose.
        /// </summary>
        private readonly ConcurrentDictionary<ushort, IConnectionOrientedChannel> _dynamicChannels;
        /// <summary>
        /// Serialises channel subscription for outgoing requests with local CID reservation for
        /// incoming requests, so two requests never reserve or subscribe the same CID at once.
        /// </summary>
        private readonly object _connectionRequestLock;

        private ConnectionOrientedChannelSettings _settings;
        /// <summary>
        /// Passed to each ConnectionOrientedChannel when it is built, so assigning a new object
        /// reaches only channels created afterwards. Null is rejected.
        /// </summary>
        public ConnectionOrientedChannelSettings Settings
        {
            get => _settings;
            set
            {
                _settings = value ?? throw new ArgumentNullException(nameof(value));
                Logger.Debug($"Setting new Connection Oriented Settings: {_settings}");
            }
        }


        /// <summary>
        /// ValidateAll runs inside the base-constructor call, so a null connection info, layer or
        /// signalling throws before the base class receives them. The dispatcher is checked
        /// afterwards, in the body.
        /// </summary>
        public L2CapSignallingController(IConnectionInfo connectionInfo, IL2CapLayer l2CapLayer, IL2CapSignalling l2CapSignalling, IDynamicChannelDispatcher dynamicChannelDispatcher)
            : base(ValidateAll(connectionInfo, l2CapLayer, l2CapSignalling), connectionInfo)
        {
            _l2CapLayer = l2CapLayer;
            _l2CapSignalling = l2CapSignalling;
            _dynamicChannelDispatcher = dynamicChannelDispatcher ?? throw new ArgumentNullException(nameof(dynamicChannelDispatcher));
            _dynamicChannels = new ConcurrentDictionary<ushort, IConnectionOrientedChannel>();
            _connectionRequestLock = new object();

            _settings = new ConnectionOrientedChannelSettings();

            // Incoming requests reach this controller only through this subscription. Dispose
            // removes it.
            _leCreditBasedConnectionHandler = l2CapSignalling.GetSignallingHandler<ILeCreditBasedConnectionHandler>(true);
            _leCreditBasedConnectionHandler.OnLeCreditBasedConnectionRequest += OnLeCreditBasedConnectionRequest;

            ControllerLogDebug("Instantiating {0}(Connection Handle: {1})", GetType().Name, ConnectionInfo.ConnectionHandle);
        }

        /// <summary>
        /// Rejects None and any value not declared in StandardPsm, then forwards the numeric PSM to
        /// the ushort overload.
        /// </summary>
        public IConnectionOrientedChannel SendLeCreditBasedConnectionRequest(StandardPsm lePsm, ushort sourceCid, ushort maxSduSize, ushort maxPduSize, ushort initialCredits, TimeSpan connectTimeout)
        {
            if (lePsm == StandardPsm.None)
                throw new ArgumentException("Invalid PSM", nameof(lePsm));
            if (!Enum.IsDefined(typeof(StandardPsm), lePsm))
                throw new ArgumentException("Unknown standard PSM", nameof(lePsm));

            return SendLeCreditBasedConnectionRequest((ushort)lePsm, sourceCid, maxSduSize, maxPduSize, initialCredits, connectTimeout);
        }

        /// <summary>
        /// Both sizes must be at least 23, so 22 throws before any CID is reserved. Returns the
        /// paired channel, or throws LeCreditBasedConnectionRequestException on a failed result,
        /// LeCreditBasedTimeoutException unchanged, and LeCreditBasedConnectionException wrapping
        /// any other error.
        /// </summary>
        public IConnectionOrientedChannel SendLeCreditBasedConnectionRequest(ushort lePsm, ushort sourceCid, ushort maxSduSize, ushort maxPduSize, ushort initialCredits, TimeSpan connectTimeout)
        {
            //LE_Connection_Response_Max_PDU_Size shall be at least 23 bytes.
            //LE_Connection_Response_MTU shall be at least 23 bytes.
            if (maxSduSize < 23)
                throw new ArgumentOutOfRangeException(nameof(maxSduSize), "Max SDU size must be at least 23 bytes");
            //maxPduSize >= 23 bytes.

            if (maxPduSize < 23)
                throw new ArgumentOutOfRangeException(nameof(maxPduSize), "Max PDU size must be at least 23 bytes");

            // True while this call holds a CID reservation that a failure path must give back. It
            // is cleared once the CID is subscribed.
            var requestIssuer = false;
            // A source CID of 0 asks for the next free local CID. A CID supplied by the caller is
            // only checked for being active and is never reserved, so no failure path releases it.
            if (sourceCid == 0)
            {
                sourceCid = _l2CapLayer.ReserveNextAvailableChannel();
                requestIssuer = true;
            }
            else
            {
                ValidateLocalCid(sourceCid);
            }

            try
            {
                ApiLoggingHelpers.LogApiCall(Logger,
                    "SendLeCreditBasedConnectionRequest(LE_PSM: {0}, sourceCID: {1}, maxSduSize: {2}, maxPduSize: {3}, initialCredits: {4})",
                    lePsm, sourceCid, maxSduSize, maxPduSize, initialCredits
                );

                // The CID is registered before the request goes out. The failed-response and
                // timeout paths cancel this registration.
                _dynamicChannelDispatcher.RegisterNewChannel(ConnectionInfo.ConnectionHandle, sourceCid);

                LeCreditBasedConnectionResponse response;
                IL2CapChannel connectionOrientedChannel;

                // Waits for the remote's response or for connectTimeout. A
                // LeCreditBasedTimeoutException from here goes to the timeout catch below.
                response = _leCreditBasedConnectionHandler.SendLeCreditBasedConnectionRequest(
                    ConnectionInfo.ConnectionHandle,
                    lePsm,
                    sourceCid,
                    maxSduSize,
                    maxPduSize,
                    initialCredits,
                    connectTimeout
                );

                // Shares its lock with the incoming path's CID reservation, so reserving and
                // subscribing CIDs never interleave.
                lock (_connectionRequestLock)
                {
                    // Cleanup happens here because the exception thrown below is excluded from the
                    // general catch. The thrown exception carries the remote's result code.
                    if (!response.IsSuccess)
                    {
                        // Only cleanup if we reserved it
                        if (requestIssuer)
                        {
                            _l2CapLayer.RemoveReservedChannel(sourceCid);
                            requestIssuer = false;
                        }
                        _dynamicChannelDispatcher.CancelNewChannel(ConnectionInfo.ConnectionHandle, sourceCid);

                        throw new LeCreditBasedConnectionRequestException($"Send LE Credit Based Connection Request failed: {response.StatusMessage}", response.Result);
                    }

                    // A duplicate destination CID is only logged; the assignment further down
                    // replaces the old entry.
                    if (_dynamicChannels.ContainsKey(response.DestinationCid))
                    {
                        Logger.Warn($"Le Credit Based Connection Request: Returned Destination-CID {response.DestinationCid} which is already in use. Will be overwritten!");
                    }

                    // The local side is subscribed with the sizes this side asked for. From here
                    // on the reservation counts as used and is no longer released on failure.
                    connectionOrientedChannel = _l2CapLayer.SubscribeToChannel(ConnectionInfo.ConnectionHandle, sourceCid, maxSduSize, maxPduSize);
                    requestIssuer = false;
                }

                // The remote's SDU and MPS from the response become the limits of the destination
                // wrapper, which handles data sent to the remote.
                var receiverSduMaximum = response.SduSize;
                var receiverMpsMaximum = response.PduSize;

                var destination = new L2CapConnectionOrientedChannel(ConnectionInfo.ConnectionHandle, response.DestinationCid, _l2CapLayer, receiverSduMaximum, receiverMpsMaximum, false, _dynamicChannelDispatcher, "<destination>");
                // Each side starts with its own credits: initialCredits granted by this side, and
                // response.InitialCredits granted by the remote.
                var channel = new ConnectionOrientedChannel(_l2CapSignalling, ConnectionInfo.ConnectionHandle,
                    connectionOrientedChannel, destination, Settings, initialCredits, response.InitialCredits);

                _dynamicChannels[response.DestinationCid] = channel;

                return channel;
            }
            catch (Exception e) when (!(e is LeCreditBasedTimeoutException) && !(e is LeCreditBasedConnectionRequestException))
            {
                if (requestIssuer)
                {
                    _l2CapLayer.RemoveReservedChannel(sourceCid);
                }
                throw new LeCreditBasedConnectionException(e, "Error in Send LE Credit Based Connection Request: {0}", e.Message);
            }
            catch (LeCreditBasedTimeoutException)
            {
                if (requestIssuer)
                {
                    _l2CapLayer.RemoveReservedChannel(sourceCid);
                }
                _dynamicChannelDispatcher.CancelNewChannel(ConnectionInfo.ConnectionHandle, sourceCid);
                throw;
            }
        }

        /// <summary>
        /// Activates the destination CID first, with a temporary handler that applies queued credit
        /// packets, and then the source CID.
        /// </summary>
        public void ActivateChannel(IConnectionOrientedChannel channel)
        {
            if (channel == null) throw new ArgumentNullException(nameof(channel));

            // Reacts only to packets for this connection and the channel's destination CID. A
            // QueuedCreditPackage adds its DeltaCredits to the channel's receiver credits and is
            // marked handled. Any other packet type is only logged and left unhandled.
            void QueuedCreditDelayedAdd(object sender, DynamicDispatchedPacketEventArgs e)
            {
                if (e.MatchChannel(ConnectionHandle, channel.Destination.Cid))
                {
                    if (e.Packet is QueuedCreditPackage package)
                    {
                        Logger.Debug($"Delayed-adding queued up credits for channel: {package}");
                        channel.AddReceiverCredits(package.DeltaCredits);
                        e.Handled = true;
                    }
                    else
                    {
                        Logger.Warn($"Received unknown queued-package for channel: {e.Packet}");
                    }
                }
            }

            // The handler sees only packets dispatched while the activation call below runs. The
            // finally block unsubscribes it even if activation throws.
            _dynamicChannelDispatcher.OnPacketDispatch += QueuedCreditDelayedAdd;
            try
            {
                // We cannot enable the channel for reception before it's registered for callback
                _dynamicChannelDispatcher.ActivateChannel(ConnectionHandle, channel.Destination.Cid);
            }
            finally
            {
                _dynamicChannelDispatcher.OnPacketDispatch -= QueuedCreditDelayedAdd;
            }

            // Activated only after the destination CID and its queued credits have been processed.
            _dynamicChannelDispatcher.ActivateChannel(ConnectionHandle, channel.Source.Cid);
        }

        /// <summary>
        /// An unknown CID only logs a warning; channel is then null, so nothing is disposed.
        /// </summary>
        public void RemoveChannel(ushort destinationCid)
        {
            if (!_dynamicChannels.TryRemove(destinationCid, out var channel))
            {
                Logger.Warn($"Failed to remove channel with Destination-CID {destinationCid}. Not found!");
            }
            // Then do disposal if we found the item in the dictionary
            channel?.Dispose();
        }

        /// <summary>
        /// Handles a request from the remote. The remote's CID, sizes and credits are wrapped in
        /// DynamicChannelData, which the using block disposes when this handler returns.
        /// </summary>
        private void OnLeCreditBasedConnectionRequest(object sender, LeCreditBasedConnectionRequestEventArgs e)
        {
            Logger.Debug($"LeCreditBasedConnectionRequest received: {e}");

            using (var dataFromRemoteHostData = new DynamicChannelData(e.SourceCid, e.SduSize, e.PduSize, e.InitialCredits))
            {
                var isHandledByClient = false;

                // With no subscribers, no CID is reserved and the request goes straight to the
                // LePsmNotSupported reply.
                if (OnCreateChannelRequest != null)
                {
                    var dynamicChannelCreateRequestEvent = new DynamicChannelCreateRequestEventArgs(
                        new ChannelAcceptor(this, dataFromRemoteHostData, e.Identifier),
                        e.Identifier,
                        e.Psm,
                        dataFromRemoteHostData
                    );

                    lock (_connectionRequestLock)
                    {
                        // Reserved under the shared lock before subscribers run, so a handler that
                        // accepts finds its local CID already set in LocalChannelData.
                        dynamicChannelCreateRequestEvent.LocalChannelData.Cid = _l2CapLayer.ReserveNextAvailableChannel();
                    }

                    // Runs the subscribers synchronously on this thread, so their
                    // IsHandledByClient and IsConnectionRejected flags can be read right after.
                    EventHelpers.InvokeUserEvent(this, nameof(OnCreateChannelRequest), OnCreateChannelRequest, dynamicChannelCreateRequestEvent, InvokeMethod.OnCallerThread);
                    isHandledByClient = dynamicChannelCreateRequestEvent.IsHandledByClient;

                    // A rejected or unhandled request gives back the CID reserved for it.
                    if (dynamicChannelCreateRequestEvent.IsConnectionRejected || !isHandledByClient)
                    {
                        _l2CapLayer.RemoveReservedChannel(dynamicChannelCreateRequestEvent.LocalChannelData.Cid);
                    }
                }

                // If not implemented by the user, we'll need to return invalid PSM
                if (!isHandledByClient)
                {
                    Logger.Debug($"Channel connection request not handled by the client. Will send {LeCreditBasedConnectionResult.LePsmNotSupported}.");

                    // Zero CID, sizes and credits go with the failure result. A request that a
                    // handler rejected while setting it handled gets no second reply here, since
                    // RejectConnection already sent one.
                    SendLeCreditBasedConnectionResponse(
                        ConnectionInfo.ConnectionHandle,
                        e.Identifier,
                        0, 0, 0, 0, LeCreditBasedConnectionResult.LePsmNotSupported
                    );
                }
            }
        }

        /// <summary>
        /// Reached through ChannelAcceptor.AcceptConnection. It subscribes the reserved local CID
        /// with the handler's sizes and wraps the remote CID with the remote's sizes. It then
        /// stores the pair by remote CID and only afterwards sends Success with the local CID,
        /// sizes and credits.
        /// </summary>
        private IConnectionOrientedChannel AcceptConnectionCallback(MutableDynamicChannelData localChannelData, DynamicChannelData destinationChannelData, byte remoteIdentifier)
        {
            Logger.Debug($"User accepted connection request with parameters:\r\n\t{localChannelData}");

            // The remote's SDU and MPS become the limits of the destination wrapper for data sent
            // to the remote.
            var mySduSize = destinationChannelData.SduSize;
            var myMpsSize = destinationChannelData.PduSize;

            var connectionOrientedChannel = _l2CapLayer.SubscribeToChannel(ConnectionInfo.ConnectionHandle, localChannelData.Cid, localChannelData.SduSize, localChannelData.MpsSize);

            var destination = new L2CapConnectionOrientedChannel(ConnectionInfo.ConnectionHandle, destinationChannelData.Cid, _l2CapLayer, mySduSize, myMpsSize, false, _dynamicChannelDispatcher, "<destination>");
            var channel = new ConnectionOrientedChannel(_l2CapSignalling, ConnectionInfo.ConnectionHandle,
                connectionOrientedChannel, destination, Settings, localChannelData.Credits, destinationChannelData.Credits);

            _dynamicChannels[destinationChannelData.Cid] = channel;

            SendLeCreditBasedConnectionResponse(
                ConnectionInfo.ConnectionHandle,
                remoteIdentifier,
                localChannelData.Cid, localChannelData.SduSize, localChannelData.MpsSize, localChannelData.Credits, 
                LeCreditBasedConnectionResult.Success
            );

            return channel;
        }

        /// <summary>
        /// Replies with the given result and zero fields. The reserved local CID is released by the
        /// request handler once IsConnectionRejected is set.
        /// </summary>
        private void RejectConnectionCallback(LeCreditBasedConnectionResult result, byte remoteIdentifier)
        {
            SendLeCreditBasedConnectionResponse(
                ConnectionInfo.ConnectionHandle,
                remoteIdentifier, 
                0, 0, 0, 0, result
            );
        }

        /// <summary>
        /// Packs the response and sends it on fixed channel 5 through the layer itself.
        /// </summary>
        private void SendLeCreditBasedConnectionResponse(ConnectionHandle connectionHandle, ushort remoteIdentifier, ushort destinationCid, ushort maxSduSize, ushort maxPduSize, ushort initialCredits, LeCreditBasedConnectionResult result)
        {
            Logger.Debug($"Sending LE Credit-Base Connection response: CID: {destinationCid}, Connection Handle: {connectionHandle}, Result: {result}");

            var data = L2CapSignallingPacking.PackLeCreditBasedConnectionResponse(remoteIdentifier, destinationCid, maxSduSize, maxPduSize, initialCredits, result);

            _l2CapLayer.SendData(connectionHandle, 5, data);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateLocalCid(ushort sourceCid)
        {
            // Only a CID the layer reports as active is refused, with an
            // InvalidOperationException.
            if (_l2CapLayer.IsChannelActive(sourceCid))
            {
                Logger.Error($"L2CAP channel {sourceCid} is already in use");
                throw new InvalidOperationException($"L2CAP channel {sourceCid} is already in use");
            }
        }

        #region Dispose pattern

        /// <summary>
        /// Handed to subscribers inside the event args. It keeps the remote's channel data and
        /// request identifier, so a later accept or reject answers the right request.
        /// </summary>
        private class ChannelAcceptor : IDynamicChannelCreateRequestAcceptor
        {
            private readonly L2CapSignallingController _controller;
            private readonly DynamicChannelData        _destinationChannelData;
            private readonly byte                      _remoteIdentifier;

            public ChannelAcceptor(L2CapSignallingController controller, DynamicChannelData destinationChannelData, byte remoteIdentifier)
            {
                _controller = controller;
                _destinationChannelData = destinationChannelData;
                _remoteIdentifier = remoteIdentifier;
            }

            public IConnectionOrientedChannel AcceptConnection(MutableDynamicChannelData localChannelData)
            {
                return _controller.AcceptConnectionCallback(localChannelData, _destinationChannelData, _remoteIdentifier);
            }

            public void RejectConnection(LeCreditBasedConnectionResult result)
            {
                _controller.RejectConnectionCallback(result, _remoteIdentifier);
            }
        }

        /// <summary>
        /// Returns the logger so the null checks can run inside the constructor's base-call
        /// expression.
        /// </summary>
        private static NLog.Logger ValidateAll(IConnectionInfo connectionInfo, IL2CapLayer l2CapLayer, IL2CapSignalling l2CapSignalling)
        {
            if (connectionInfo == null) throw new ArgumentNullException(nameof(connectionInfo));
            if (l2CapLayer == null) throw new ArgumentNullException(nameof(l2CapLayer));
            if (l2CapSignalling == null) throw new ArgumentNullException(nameof(l2CapSignalling));

            return Logger;
        }

        /// <summary>
        /// Clears the event's subscribers and detaches from the handler so no further requests
        /// arrive. Then disposes every stored channel and empties the map.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnCreateChannelRequest = null; // multi-cast, so no null-validation

                _leCreditBasedConnectionHandler.OnLeCreditBasedConnectionRequest -= OnLeCreditBasedConnectionRequest;
                foreach (var dynamicChannel in _dynamicChannels.Values)
                {
                    dynamicChannel.Dispose();
                }

                _dynamicChannels.Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Dispose pattern
    }
}
