/*
 * Runs the L2CAP signalling channel: Start subscribes to channel 5 and builds three handlers,
 * unless the configured mode is Off. Each incoming frame is read as a 4-byte header (opcode,
 * identifier, 16-bit length) plus payload. A Command Reject is offered to the handlers along with
 * the last request sent on that connection. Any other opcode goes to the handlers in array order
 * until one accepts it, and if none does, a Command Reject response is sent. Stop disposes the
 * channel and the handlers, and Dispose calls Stop once.
 */
using System;
using System.Linq;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.L2CAP.Signalling.Handlers;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    internal sealed class L2CapSignalling : IL2CapSignalling
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IL2CapLayer _l2CapLayer;
        private readonly IControllerFactory _controllerFactory;
        private readonly IHciLayer _hciLayer;
        private readonly IRemovedConnectionCache _removedConnectionCache;
        private readonly L2CapSignallingMode _mode;
        private readonly IL2CapSignallingResponseQueue _l2CapSignallingResponseQueue;
        private readonly IDynamicChannelDispatcher _dynamicChannelDispatcher;

        private IDisconnectionRequestHandler _disconnectionRequestHandler;

        private IL2CapChannel _l2CapChannel;
        private IL2CapSignallingLink _l2CapSignallingLink;
        private IL2CapSignallingHandler[] _incomingHandlers;
        private bool _started;
        private bool _disposed;

        public L2CapSignalling(IL2CapLayer l2CapLayer,
                               IControllerFactory controllerFactory,
                               IHciLayer hciLayer,
                               IRemovedConnectionCache removedConnectionCache,
                               IL2CapSignallingResponseQueue l2CapSignallingResponseQueue,
                               IDynamicChannelDispatcher dynamicChannelDispatcher,
                               NibelungOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            _l2CapLayer = l2CapLayer ?? throw new ArgumentNullException(nameof(l2CapLayer));
            _controllerFactory = controllerFactory ?? throw new ArgumentNullException(nameof(controllerFactory));
            _hciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));
            _removedConnectionCache = removedConnectionCache ?? throw new ArgumentNullException(nameof(removedConnectionCache));
            _l2CapSignallingResponseQueue = l2CapSignallingResponseQueue ?? throw new ArgumentNullException(nameof(l2CapSignallingResponseQueue));
            _dynamicChannelDispatcher = dynamicChannelDispatcher ?? throw new ArgumentNullException(nameof(dynamicChannelDispatcher));
            _mode = options.L2CapSignallingMode;
            // Starting with an empty array lets GetSignallingHandler and Stop loop safely before
            // Start or when the mode is Off.
            _incomingHandlers = new IL2CapSignallingHandler[0];
        }

        /// <inheritdoc />
        public void Start()
        {
            // Calling Start again is a no-op. _started is set even in Off mode, so Stop then
            // returns early, or finds no channel to clean up.
            if (_started)
                return;

            _started = true;

            if (_mode != L2CapSignallingMode.Off)
            {
                _l2CapChannel = _l2CapLayer.SubscribeToChannel(5);
                _l2CapSignallingLink = new L2CapSignallingLink(_l2CapChannel);

                _disconnectionRequestHandler = new DisconnectionRequestHandler(_l2CapLayer, _l2CapSignallingLink, _l2CapSignallingResponseQueue);

                var connectionParameterUpdateHandler = new ConnectionParameterUpdateHandler(_controllerFactory, _hciLayer, _removedConnectionCache, _l2CapSignallingLink, _mode);

                var leCreditBasedConnectionHandler = new LeCreditBasedConnectionHandler(_l2CapSignallingLink, _l2CapSignallingResponseQueue, _dynamicChannelDispatcher);

                // Order matters: HandleIncomingPacket and HandleRejectedCommand stop at the first
                // handler that returns true.
                _incomingHandlers = new IL2CapSignallingHandler[]
                {
                    connectionParameterUpdateHandler,
                    _disconnectionRequestHandler,
                    leCreditBasedConnectionHandler,
                };              

                // The callback is attached only after the handlers exist, so no frame is routed to
                // an empty handler list.
                _l2CapChannel.OnDataReceivedCallback = L2CapChannelOnDataReceived;
                
                Logger.Debug("L2CAP Signalling up and running!");
            }
            else
            {
                Logger.Debug("L2CAP Signalling not enabled");
            }
        }

        /// <inheritdoc />
        public void Stop()
        {
            if (!_started)
                return;

            _started = false;

            // A null channel means Start ran in Off mode, so nothing was created.
            if (_l2CapChannel is object)
            {
                _disconnectionRequestHandler = null;
                // The channel is disposed before the handlers, so no new frame reaches a handler
                // that is being torn down.
                _l2CapChannel.Dispose();

                foreach (var handler in _incomingHandlers)
                {
                    handler.Dispose();
                }

                // After this, GetSignallingHandler finds nothing until Start runs again.
                _incomingHandlers = new IL2CapSignallingHandler[0];

                Logger.Debug("L2CAP Signalling stopped");
            }
        }

        /// <inheritdoc />
        public T GetSignallingHandler<T>(bool throwOnNotFound) where T : class, IL2CapSignallingHandler
        {
            // Returns the first handler assignable to T. With an empty array (before Start, after
            // Stop, or in Off mode) it throws or returns null, depending on throwOnNotFound.
            foreach (var handler in _incomingHandlers)
            {
                if (handler is T specificHandler)
                    return specificHandler;
            }

            if (throwOnNotFound)
            {
                throw new InvalidOperationException($"Unable to acquire {typeof(T).Name}");
            }

            return null;
        }

        private void L2CapChannelOnDataReceived(object sender, L2CapDataReceivedArgs args)
        {
            // Only frames for the signalling channel id 5 are accepted; others are logged and
            // dropped.
            if (args.ChannelId != 5)
            {
                Logger.Error("L2CAPSignalling received data not meant for the L2CAPSignaling: {0}", args.ChannelId);
                return;
            }

            // Copies the received data into an array, which gives indexed access to the header
            // bytes.
            var data = args.Data.ToArray();
            HandleIncomingPacket(data, args.ConnectionHandle);
        }

        private void HandleIncomingPacket(byte[] data, ConnectionHandle connectionHandle)
        {
            // Frames shorter than the 4-byte header are dropped without sending a reject, since no
            // identifier can be trusted.
            if (data.Length < 4)
            {
                Logger.Error("Received invalid L2CAP Signaling data. Too few bytes!");
                return;
            }

            var opcode = (L2CapSignallingOpcode) data[0];
            var remoteIdentifier = data[1];
            // The length is read with BitConverter, so it follows the platform byte order. It is
            // passed to handlers unchecked against data.Length.
            var length = BitConverter.ToUInt16(data, 2);

            Logger.Debug("Receiving L2CAP Signalling package. Opcode: {0}, Identifier: {1}", opcode, remoteIdentifier);

            // A frame arriving while stopped gets a Command Reject carrying the raw opcode byte,
            // using the link created by the last Start.
            if (!_started)
            {
                Logger.Error("Received L2CAP Signalling package but L2CAPSignalling has not been started! Sending ");
                _l2CapSignallingLink.SendCommandRejectResponse(connectionHandle, remoteIdentifier, data[0]);
                return;
            }

            // Command Reject answers a request this side sent, so it goes to the rejection path
            // instead of the opcode handlers.
            if (opcode == L2CapSignallingOpcode.CommandReject)
            {
                HandleRejectedCommand(connectionHandle, remoteIdentifier, length, data);
                return;
            }

            foreach (var handler in _incomingHandlers)
            {
                if (handler.HandleOpcode(opcode, connectionHandle, remoteIdentifier, length, data))
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace($"'{opcode}' handled");
                    }

                    return;
                }
            }

            HandleUnsupportedOpcode(opcode, remoteIdentifier, connectionHandle);
        }

        private void HandleRejectedCommand(ConnectionHandle connectionHandle, byte remoteIdentifier, ushort length, byte[] data)
        {
            // The rejection is matched to the last request sent on this connection, not to the
            // identifier in the reject frame.
            var lastRequest = _l2CapSignallingLink.GetLastSendRequest(connectionHandle);

            Logger.Warn($"L2CAP Signalling Command Rejected Received. Connection Handle: {connectionHandle}. Last request send: {lastRequest}");

            foreach (var handler in _incomingHandlers)
            {
                if (handler.HandleCommandRejected(lastRequest, connectionHandle, remoteIdentifier, length, data))
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Debug($"Command Reject for {lastRequest}' handled");
                    }

                    return;
                }

            }

            // An unhandled reject is only logged; no response is sent back.
            Logger.Warn($"Command Reject for {lastRequest} not handled!");
        }

        private void HandleUnsupportedOpcode(L2CapSignallingOpcode opcode, byte remoteIdentifier, ConnectionHandle connectionHandle)
        {
            Logger.Warn("Received unsupported L2CAP signalling command {0} (0x{1:X}). Connection Handle: {2}", opcode, (byte) opcode, connectionHandle);
            // The reject echoes the peer's identifier so the peer can match it to its request.
            _l2CapSignallingLink.SendCommandRejectResponse(connectionHandle, remoteIdentifier, (byte) opcode);
        }

        public void Dispose()
        {
            // Guarded so repeated Dispose calls run Stop only once.
            if (_disposed)
                return;

            _disposed = true;

            Stop();
        }
    }
}
