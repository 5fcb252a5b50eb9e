/*
 * Buffers packets for dynamic channels that are registered but not yet active, and delivers them
 * to OnPacketDispatch subscribers once the channel is activated. Callers register a channel, then
 * activate or cancel it. Credit and data packets go through TryAddPacket: if the channel has a
 * queue they are appended, otherwise they are dispatched at once. Each connection handle and
 * channel id pair is reduced to one int key, and one lock covers both the queue dictionary and the
 * set of activated keys.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using NLog;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    internal sealed class DynamicChannelDispatcher : IDynamicChannelDispatcher
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A key present here means the channel is registered and not yet activated; its list holds
        /// packets in arrival order until ActivateChannel or CancelNewChannel removes it.
        /// </summary>
        private readonly ConcurrentDictionary<int, List<QueuedPackage>> _queuedPackages;
        /// <summary>
        /// Keys are only ever added; the set is read only to decide whether a credit packet for an
        /// unqueued channel should open a new queue.
        /// </summary>
        private readonly HashSet<int> _activatedChannels;
        /// <summary>
        /// One lock for both collections, so a check and the matching update of the queue and the
        /// activated set happen as one step.
        /// </summary>
        private readonly object _queueLock;

        public event EventHandler<DynamicDispatchedPacketEventArgs> OnPacketDispatch;

        public DynamicChannelDispatcher()
        {
            _queuedPackages = new ConcurrentDictionary<int, List<QueuedPackage>>();
            _activatedChannels = new HashSet<int>();
            _queueLock = new object();

            Logger.Debug("DynamicChannelDispatcher created");
        }

        /// <inheritdoc />
        public void RegisterNewChannel(ConnectionHandle connectionHandle, ushort channelId)
        {
            var dispatcherHash = GetDispatcherHash(connectionHandle, channelId);

            lock (_queueLock)
            {
                // A second registration leaves the existing queue and its buffered packets as they
                // are.
                if (_queuedPackages.ContainsKey(dispatcherHash))
                {
                    Logger.Error($"Trying to register already registered channel. Connection Handle: {connectionHandle}, ChannelId: {channelId}");
                    return;
                }

                var packages = new List<QueuedPackage>();
                _queuedPackages[dispatcherHash] = packages;
            }
        }

        public void ActivateChannel(ConnectionHandle connectionHandle, ushort channelId)
        {
            var dispatcherHash = GetDispatcherHash(connectionHandle, channelId);
            lock (_queueLock)
            {
                // If the pair has no queue, whether never registered or already activated, nothing
                // happens. The flush runs under the lock, so a packet arriving meanwhile waits in
                // TryAddPacket and follows the queued ones. Handlers therefore run while the lock
                // is held.
                if (_queuedPackages.TryRemove(dispatcherHash, out List<QueuedPackage> packages))
                {
                    _activatedChannels.Add(dispatcherHash);

                    foreach (var queuedPackage in packages)
                    {
                        DispatchPacket(queuedPackage);
                    }
                }
            }
        }

        /// <inheritdoc />
        public void CancelNewChannel(ConnectionHandle connectionHandle, ushort channelId)
        {
            var dispatcherHash = GetDispatcherHash(connectionHandle, channelId);

            lock (_queueLock)
            {
                // Removing the queue drops its buffered packets without delivering them; later
                // packets for the pair are dispatched directly.
                if (!_queuedPackages.TryRemove(dispatcherHash, out _))
                {
                    Logger.Error($"Trying to cancel not-registered channel. Connection Handle: {connectionHandle}, ChannelId: {channelId}");
                }
            }
        }

        /// <inheritdoc />
        public void DispatchFlowControlCredits(ConnectionHandle connectionHandle, ushort channelId, byte remoteIdentifier, ushort deltaCredits)
        {
            var package = new QueuedCreditPackage(connectionHandle, channelId, remoteIdentifier, deltaCredits);
            TryAddPacket(connectionHandle, channelId, package);
        }

        /// <inheritdoc />
        public void DispatchChannelData(ConnectionHandle connectionHandle, ushort channelId, long dataPacketSequenceNo, int startIndex, byte[] data, int longestFragment)
        {
            var package = new QueuedDataPacket(connectionHandle, channelId, dataPacketSequenceNo, startIndex, data, longestFragment);
            TryAddPacket(connectionHandle, channelId, package);
        }

        /// <inheritdoc />
        public bool IsReservedChannel(ConnectionHandle connectionHandle, ushort channelId)
        {
            var dispatcherHash = GetDispatcherHash(connectionHandle, channelId);

            lock (_queueLock)
            {
                // True only between registration and activation or cancellation.
                return _queuedPackages.ContainsKey(dispatcherHash);
            }
        }

        private void TryAddPacket(ConnectionHandle connectionHandle, ushort channelId, QueuedPackage packet)
        {
            var dispatcherHash = GetDispatcherHash(connectionHandle, channelId);

            lock (_queueLock)
            {
                // A queued channel buffers every packet kind, in order, until activation.
                if (_queuedPackages.TryGetValue(dispatcherHash, out List<QueuedPackage> packagesQueue))
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace($"Queuing packet for channel: {channelId}: {packet}");
                    }

                    packagesQueue.Add(packet);
                    return;
                }

                // A credit packet for a pair that has no queue and was never activated opens a
                // queue holding that packet, which makes the pair reserved as if it had been
                // registered.
                if (packet is QueuedCreditPackage && !_activatedChannels.Contains(dispatcherHash))
                {
                    // there is some case where we receive credits to a channel that seems no longer to be active. 
                    Logger.Debug($"Received Credit package from unknown, not-acticated channel. Registering channel: {channelId}");
                    _queuedPackages[dispatcherHash] = new List<QueuedPackage> { packet };
                    return;
                }
            }

            // Called outside the lock, so handlers for direct packets do not block other callers.
            DispatchPacket(packet);
        }

        private void DispatchPacket(QueuedPackage packet)
        {
            var del = OnPacketDispatch;
            if (del != null)
            {
                // Works on a snapshot of the subscribers, so handlers added or removed during
                // dispatch do not change this round.
                var invocationList = del.GetInvocationList().Cast<EventHandler<DynamicDispatchedPacketEventArgs>>().ToList();

                if (invocationList.Count > 0)
                {
                    var handlerEvent = new DynamicDispatchedPacketEventArgs(packet);
                    foreach (var handler in invocationList)
                    {
                        try
                        {
                            handler(this, handlerEvent);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Exception in OnPacketDispatch handler: " + ex.Message);
                        }

                        // Checked after every handler, including one that threw; once Handled is
                        // true, later handlers are skipped.
                        if (handlerEvent.Handled)
                            break;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int GetDispatcherHash(ConnectionHandle connectionHandle, ushort channelId)
        {
            unchecked
            {
                // Multiplication binds tighter than XOR: ((524269 * 397) ^ handleHash) * 397 ^
                // channelId, where 524269 * 397 = 208134793. The second multiplication may
                // overflow and wraps because of unchecked.
                return (524269 * 397 ^ connectionHandle.GetHashCode()) * 397 ^ channelId;
            }
        }

        public void Dispose()
        {
            // Drops every subscriber, so later dispatches reach no handler.
            OnPacketDispatch = null;
        }
    }
}
