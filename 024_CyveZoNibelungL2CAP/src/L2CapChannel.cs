/*
 * Represents one L2CAP channel id as seen by upper layers. Outgoing payloads pass through Send or
 * SendAsync to the owning IL2CapLayer, which frames them under this channel's id and passes them
 * on. The layer pushes complete inbound PDUs into DataReceived. DataReceived copies everything
 * from startIndex onward and hands that copy to the single user callback, which gets only the
 * payload; exceptions from the callback are logged and not propagated. Dispose clears the
 * callback, so later received data is only logged until a new callback is assigned, and ToString
 * then reports the channel as disposed.
 */
using NLog;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Nibelung.L2CAP
{
    public class L2CapChannel : IL2CapChannel, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IL2CapLayer _l2CapLayer;
        private bool _disposed;
        /// <summary>
        /// Only one handler is held: assigning replaces any previous one, and assigning null turns
        /// delivery off.
        /// </summary>
        private L2CapDataReceivedCallback _onDataReceivedCallback;

        public ushort ChannelId { get; }
        public bool IncomingChannel { get; }

        /// <summary>
        /// Setters are protected so subclasses can store the sizes they are constructed with.
        /// </summary>
        public ushort MaxSduSize { get; protected set; }
        public ushort MaxPduSize { get; protected set; }
        public L2CapDataReceivedCallback OnDataReceivedCallback
        {
            get => _onDataReceivedCallback;
            set
            {
                Logger.Debug($"OnDataReceivedCallback(ChannelId: {ChannelId}) set to {(value == null ? "null" : "handler")}");
                _onDataReceivedCallback = value;
            }
        }

        /// <summary>
        /// The layer is required because every send and unsubscribe goes through it; name is used
        /// only in the creation log line.
        /// </summary>
        public L2CapChannel(ushort channelId, IL2CapLayer l2CapLayer, bool incomingChannel, string name = null)
        {
            _l2CapLayer = l2CapLayer ?? throw new ArgumentNullException(nameof(l2CapLayer));
            ChannelId = channelId;
            IncomingChannel = incomingChannel;
            // Both sizes start at 255 here; L2CapConnectionOrientedChannel overwrites them with
            // the values it is given.
            MaxSduSize = (ushort)0xFF;
            MaxPduSize = (ushort)0xFF;

            var extra = string.IsNullOrEmpty(name) ? string.Empty : $" / {name}";
            Logger.Debug($"Creating L2CAP Channel with ChannelId {ChannelId}{extra}");
        }

        /// <summary>
        /// Send data over the channel.
        /// </summary>
        /// <exception cref="SignalTimeoutException"></exception>
        /// <exception cref="SignalCancelledException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        public virtual void Send(ConnectionHandle connectionHandle, byte[] data, IL2CapEvent signalSendAckIl2CapEvent, bool ownsEvent, int customPduSize = -1)
        {
            // Validates data, logs, then delegates to the layer with this channel's id. The ack
            // event, ownsEvent and customPduSize are passed through unchanged, so header framing
            // and any waiting on the event happen below this class.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Send(Connection Handle: {0}, ChannelId: {1}, Data: {2}, Ack: {3})", connectionHandle, ChannelId, data.ToDebugHexString(), signalSendAckIl2CapEvent != null ? "Yes" : "No");
            }

            _l2CapLayer.SendData(connectionHandle, ChannelId, data, signalSendAckIl2CapEvent, ownsEvent, customPduSize);
        }

        /// <summary>
        /// Send data over the channel asynchronously.
        /// </summary>
        /// <param name="signalSendAckIl2CapEvent">
        ///     Can be null. If set to a non-null then it must not already be set and it must be free from subscribers.
        ///     It will be internally subscribed to and during the call and waited upon. If it is not set and the call is
        ///     cancelled then it may be in an invalid state.
        /// </param>
        /// <exception cref="SignalTimeoutException"></exception>
        /// <exception cref="SignalCancelledException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        public virtual async Task SendAsync(ConnectionHandle connectionHandle, byte[] data, IL2CapEvent signalSendAckIl2CapEvent, bool ownsEvent, int customPduSize = -1)
        {
            // Same path as Send but awaited; ConfigureAwait(false) keeps the continuation off the
            // caller's synchronization context.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("SendAsync(Connection Handle: {0}, ChannelId: {1}, Data: {2}, Ack: {3})", connectionHandle, ChannelId, data.ToDebugHexString(), signalSendAckIl2CapEvent != null ? "Yes" : "No");
            }

            await _l2CapLayer.SendDataAsync(connectionHandle, ChannelId, data, signalSendAckIl2CapEvent, ownsEvent, customPduSize).ConfigureAwait(false);
        }

        public virtual void Unsubscribe()
        {
            // Ids the layer reports as fixed cannot be removed from its receiver map; the attempt
            // is logged as an error and thrown.
            if (_l2CapLayer.IsFixedChannel(ChannelId))
            {
                Logger.Error($"Cannot unsubscribe fixed channel {ChannelId}");
                throw new InvalidOperationException($"Cannot unsubscribe fixed channel {ChannelId}");
            }

            _l2CapLayer.RemoveSubscription(ChannelId, this);
        }

        public virtual void DataReceived(byte[] data, int longestFragment, ConnectionHandle connectionHandle, long dataPacketSequenceNo, int startIndex)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Data received. Channel {ChannelId} : {data.Skip(startIndex).ToHexString()}");
            }

            // The null check comes before the copy, so no array is allocated when nobody listens.
            // Example: a 12-byte PDU with startIndex 4 yields an 8-byte array holding only the
            // payload.
            if (_onDataReceivedCallback != null)
            {
                // only send the l2cap payload to the callback
                var length = data.Length - startIndex;
                var dataToCallback = new byte[length];
                Array.Copy(data, startIndex, dataToCallback, 0, length);

                var args = new L2CapDataReceivedArgs(connectionHandle, ChannelId, dataPacketSequenceNo, dataToCallback, longestFragment);
                InvokeUserCallback(args);
            }
        }

        // invoke the user-added handlers for this channel
        private void InvokeUserCallback(L2CapDataReceivedArgs args)
        {
            // Exceptions from user code are logged and swallowed so they do not escape into the
            // layer's receive path.
            try
            {
                // The field is read again here, so a callback cleared after the check in
                // DataReceived, for example by Dispose, is simply skipped.
                _onDataReceivedCallback?.Invoke(this, args);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception in OnDataReceivedCallback callback (L2CAP Channel {0} ({1})) ({2})", ChannelId, (L2CapChannels)ChannelId, e.Message);
            }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // After disposal only the id is shown.
            if (_disposed)
            {
                return $"DISPOSED: {nameof(ChannelId)}: {ChannelId}";
            }

            return $"{nameof(ChannelId)}: {ChannelId}, {nameof(IncomingChannel)}: {IncomingChannel}, {nameof(MaxSduSize)}: {MaxSduSize}, {nameof(MaxPduSize)}: {MaxPduSize}";
        }

        protected virtual void Dispose(bool disposing)
        {
            // Acts only on the first call with disposing true; later calls and calls with false
            // change nothing.
            if (disposing && !_disposed)
            {
                _disposed = true;
                Logger.Debug($"Dispoing L2CAP Channel with ChannelId {ChannelId}");
                _onDataReceivedCallback = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
