/*
 * Hands out queued outgoing data one chunk at a time, round-robin across connections, and limits
 * how many chunks each connection may have in flight. Each connection is added with a priority
 * flag, and every add or remove asks the allocation strategy for fresh per-connection limits.
 * GetDataToSend takes a chunk and counts it as a buffer in use; FreeUpDataBuffer returns buffers
 * as the caller reports them. Removed handles go to a shared cache, so later data or frees for
 * them are ignored.
 */
using NLog;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer;
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Math = System.Math;

namespace CyveZo.Nibelung.HCI.Manager.LoadBalancer
{
    // Distributes data between connections, ensuring that a) all connection gets their due share
    // b) high-priority connections can still receive priority by getting larger per-connection buffer limits
    internal class DataLoadBalancer : IDataLoadBalancer
    {
        /// <summary>
        /// Keyed by handle; GetDataToSend walks it by position through ElementAt, so the
        /// dictionary's enumeration order is the round-robin order.
        /// </summary>
        private readonly Dictionary<ConnectionHandle, ConnectionEntry> _connections;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IBufferAllocationStrategy _allocationStrategy;
        private readonly IRemovedConnectionCache _removedConnectionCache;
        private readonly object _connectionsLock;
        private readonly int _maxDataBuffers;
        private static DataLoadBalancer _instance;
        /// <summary>
        /// Running total across all connections, raised for each chunk handed out and lowered by
        /// freed deltas; here it only drives a warning when it drops below zero.
        /// </summary>
        private int _totalDataBuffersInUse;
        /// <summary>
        /// Position of the next connection to try in the dictionary's enumeration, kept between 0
        /// and count minus 1 by wrapping and by resets after removals.
        /// </summary>
        private int _currentEntry;

        public static ConnectEntryStats[] GetLoadBalancerStats()
        {
            return _instance.GetStats();
        }

        /// <summary>
        /// maxDataBuffers is range-checked and passed to the strategy on each reallocation.
        /// </summary>
        public DataLoadBalancer(IBufferAllocationStrategy strategy, IRemovedConnectionCache removedConnectionCache, int maxDataBuffers)
        {
            if (maxDataBuffers < 1)
            {
                throw new ArgumentOutOfRangeException("maxDataBuffers");
            }
            _allocationStrategy = strategy ?? throw new ArgumentNullException("strategy");
            _removedConnectionCache = removedConnectionCache ?? throw new ArgumentNullException("removedConnectionCache");
            _connections = new Dictionary<ConnectionHandle, ConnectionEntry>();
            _connectionsLock = new object();
            _maxDataBuffers = maxDataBuffers;
            // Each new instance replaces the static one that GetLoadBalancerStats reads, so that
            // accessor needs a balancer to have been constructed first.
            _instance = this;
        }

        /// <summary>
        /// Tries each connection at most once, starting from the cursor. It returns the first chunk
        /// any connection can send, or null when no connection has both queued data and a free
        /// buffer slot.
        /// </summary>
        public FetchedDataToSend GetDataToSend()
        {
            // Optimization; nothing to do until we have connections
            if (_connections.Count == 0)
            {
                return null;
            }

            // Make a note of the entry to start out with, so that we can detect whether we've been around once
            var firstEntry = _currentEntry;

            // With three connections and the cursor at 1, entries 1, 2 and 0 are tried, and the
            // loop ends when the cursor wraps back to 1.
            do
            {
                byte[] dataToSend;
                KeyValuePair<ConnectionHandle, ConnectionEntry> entry;

                lock (_connectionsLock)
                {
                    // By now, and with eternal patience, this may happen (found by trial&error)
                    if (_currentEntry >= _connections.Count)
                    {
                        if (_connections.Count == 0)
                        {
                            break;
                        }
                        _currentEntry = 0;
                    }

                    // As _connections is very small -- up to max. 6 connections, searching is fast enough for our use
                    entry = _connections.ElementAt(_currentEntry);

                    // The entry's queue is read under the balancer lock, which guards each
                    // ConnectionEntry queue; the entry's own lock covers only its buffer counter.
                    dataToSend = entry.Value.TryGetDataToSend();
                }

                // The cursor moves on whether or not this entry had data, so the next call starts
                // with the following connection rather than favouring one.
                AdvanceEntryIndex();

                if (dataToSend != null)
                {
                    var ret = new FetchedDataToSend(entry.Key, dataToSend);
                    // Each chunk counts as one buffer in use until FreeUpDataBuffer returns it.
                    Interlocked.Increment(ref _totalDataBuffersInUse);
                    return ret;
                }

                // This controls that we go round only once (if no data is to be send) - or pick the next entry
                var connections = _connections.Count;
                // If connections were removed meanwhile, the start marker is pulled back into
                // range so the loop can still end; with two connections left, a marker of 3
                // becomes 1.
                if (firstEntry >= connections)
                {
                    firstEntry = Math.Max(connections - 1, 0);
                }
            }
            while (_currentEntry != firstEntry);

            return null;
        }

        /// <summary>
        /// delta is the number of buffers returned for the handle. It lowers both the global total
        /// and the connection's in-use count, which reopens slots for GetDataToSend.
        /// </summary>
        public void FreeUpDataBuffer(ConnectionHandle connectionHandle, int delta)
        {
            if (_removedConnectionCache.IsKnown(connectionHandle))
            {
                // The NoahLink may send ValueConfirmations after disconnects; we ignore those
                Logger.Debug("FreeUpDataBuffer: Ignoring free-handle-event from disconnected device: Connection Handle {0}", connectionHandle);
                return;
            }

            lock (_connectionsLock)
            {
                // Interlocked is used because GetDataToSend increments this total outside the
                // lock.
                Interlocked.Add(ref _totalDataBuffersInUse, -delta);

                if (_totalDataBuffersInUse < 0)
                {
                    Logger.Warn("FreeUpDataBuffer: _totalDataBuffersInUse below 0 !");
                }

                var entry = GetEntry(connectionHandle);

                if (entry != null)
                {
                    entry.FreeUpDataBuffer(delta);
                }
                else
                {
                    // Buffers returned for a handle that is neither active nor removed are spread
                    // over the current connections as extra allocation.
                    AdjustMaxBuffersFromUnknownHandle(delta);
                }
            }
        }

        /// <summary>
        /// Queues a whole DataToSend on its connection; GetDataToSend later splits it into chunks.
        /// Data for removed handles is dropped with a debug message and data for unknown handles
        /// with a warning, so the caller gets no error in either case.
        /// </summary>
        public void AddDataToSend(DataToSend dataToSend)
        {
            if (dataToSend == null)
            {
                throw new ArgumentNullException("dataToSend");
            }

            if (_removedConnectionCache.IsKnown(dataToSend.ConnectionHandle))
            {
                // This really should never happen, but ...
                Logger.Debug("AddDataToSend: Ignoring data for disconnected device. Connection Handle: {0}", dataToSend.ConnectionHandle);
                return;
            }

            lock (_connectionsLock)
            {
                var entry = GetEntry(dataToSend.ConnectionHandle);
                if (entry != null)
                {
                    entry.AddDataToQueue(dataToSend);
                }
                else
                {
                    Logger.Warn("Trying to send data to unknown Connection Handle: {0}", dataToSend.ConnectionHandle);
                }
            }
        }

        /// <summary>
        /// Returns 0 for an unknown handle instead of throwing.
        /// </summary>
        public int GetQueueLength(ConnectionHandle connectionHandle)
        {
            ConnectionEntry connEntry;
            lock (_connectionsLock)
            {
                connEntry = GetEntry(connectionHandle);
            }
            return connEntry?.GetQueueLength() ?? 0;
        }

        /// <summary>
        /// A handle already in the removed cache is refused, so a removed handle cannot be added
        /// again; Dictionary.Add throws if the handle is already active. Logging happens after the
        /// lock is released.
        /// </summary>
        public void AddConnection(ConnectionHandle connectionHandle, bool highPriority)
        {
            bool isInRemovedConnections;

            lock (_connectionsLock)
            {
                isInRemovedConnections = IsInRemovedConnections(connectionHandle);

                if (!isInRemovedConnections)
                {
                    _connections.Add(connectionHandle, new ConnectionEntry(connectionHandle, highPriority));
                    DoReallocation();
                }
            }

            if (isInRemovedConnections)
            {
                Logger.Warn("Connection was already in removed-connection-list. Connection Handle: {0}", connectionHandle);
                return;
            }

            // Handle value 0 is only marked as data echo in the log; otherwise it is treated like
            // any other connection.
            var isDataEcho = connectionHandle.Value == 0;

            Logger.Debug("#LOAD-BALANCER# Add connection {0}, High: {1}{2}", connectionHandle, highPriority, isDataEcho ? " (DATA ECHO)" : "");
        }

        public void RemoveConnection(ConnectionHandle connectionHandle)
        {
            Logger.Debug("#LOAD-BALANCER# Remove connection {0}", connectionHandle);

            lock (_connectionsLock)
            {
                _connections.Remove(connectionHandle);
                // Recording the handle turns later frees and data for it into no-ops and blocks
                // AddConnection for it.
                AddToRemovedConnections(connectionHandle);
                DoReallocation();

                // Removal can leave the cursor past the end; resetting it keeps ElementAt in
                // range.
                if (_currentEntry >= _connections.Count)
                {
                    _currentEntry = 0;
                }
            }
        }

        /// <summary>
        /// Builds one stats record per connection under the lock, in dictionary order.
        /// </summary>
        public ConnectEntryStats[] GetStats()
        {
            lock (_connectionsLock)
            {
                return (from e in _connections select new ConnectEntryStats(e.Key, e.Value.QueueSize, e.Value.EntriesSend, e.Value.BuffersInUse,
                    e.Value.BuffersAllocated, e.Value.IsHighPriority)).ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsInRemovedConnections(ConnectionHandle connectionHandle)
        {
            return _removedConnectionCache.IsKnown(connectionHandle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AddToRemovedConnections(ConnectionHandle connectionHandle)
        {
            _removedConnectionCache.AddConnection(connectionHandle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ConnectionEntry GetEntry(ConnectionHandle connectionHandle)
        {
            ConnectionEntry ret;
            // C# locks are reentrant, so callers that already hold this lock can use this helper.
            lock (_connectionsLock)
            {
                _connections.TryGetValue(connectionHandle, out ret);
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AdvanceEntryIndex()
        {
            // Wraps to 0 after the last connection; with three connections, 2 becomes 0.
            _currentEntry++;
            if (_currentEntry >= _connections.Count)
            {
                _currentEntry = 0;
            }
        }

        /// <summary>
        /// Hands out delta one buffer per connection per pass, only to connections below their
        /// maximum, until delta is used up or a full pass changes nothing. For example, delta 3
        /// with two connections at 1 of a maximum of 3 gives 2 and 2 after the first pass, then 3
        /// and 2.
        /// </summary>
        private void AdjustMaxBuffersFromUnknownHandle(int delta)
        {
            lock (_connectionsLock)
            {
                // Increment the buffer allocation, 1 by 1, until we either run out of entries or delta buffers
                while (delta > 0)
                {
                    // Keep track if we did a change in this round. If not, we stop looping
                    var changed = false;

                    foreach (var connection in _connections.Values)
                    {
                        if (connection.BuffersAllocated < connection.BuffersAllocatedMax)
                        {
                            connection.BuffersAllocated++;
                            delta--;

                            if (delta == 0)
                            {
                                return;
                            }

                            changed = true;
                        }
                    }

                    if (!changed)
                    {
                        return;
                    }
                }
            }
        }

        private void DoReallocation()
        {
            lock (_connectionsLock)
            {
                // Creates one slot per connection of each priority; the strategy fills the slots,
                // and the loop below hands them back in the same enumeration order.
                var high = new int[_connections.Values.Count(c => c.IsHighPriority)];
                var low = new int[_connections.Values.Count(c => !c.IsHighPriority)];

                // Checked before calling the strategy, so the strategy never sees more than six
                // slots.
                if (high.Length + low.Length > 6)
                {
                    // In this case, something is wrong in the code; _we're never supposed to have more than 6 connections
                    Logger.Error("Load balancer error: Low + High exceeding max");
                    throw new InvalidOperationException("Load balancer error: Low + High exceeding max");
                }

                _allocationStrategy.ReallocateBuffers(_maxDataBuffers, high, low);

                // With the default 3 per high and 1 per low connection, three high and one low sum
                // to 10 and pass, while four high sum to 12 and throw; existing limits stay
                // unchanged because nothing has been assigned yet.
                if (high.Sum() + low.Sum() > 10)
                {
                    // In this case, something is wrong in the code; _we're never supposed to allow allocation of more than 10 buffers here
                    Logger.Error("Internal error: Sum of Low + High exceeding max");
                    throw new InvalidOperationException("Internal error: Sum of Low + High exceeding max");
                }

                var highIdx = 0;
                var lowIdx = 0;

                foreach (var connection in _connections.Values)
                {
                    // highIdx and lowIdx advance separately, so the n-th high-priority entry gets
                    // high[n]; this relies on the dictionary enumerating in the same order as
                    // during the counts above.
                    connection.BuffersAllocatedMax = connection.IsHighPriority ? high[highIdx++] : low[lowIdx++];
                    // Resets the allocation to the new maximum, discarding any extra buffers added
                    // for unknown handles.
                    connection.BuffersAllocated = connection.BuffersAllocatedMax;
                }
            }

            // Runs after the lock is released; GetStats takes the lock again itself.
            DumpStats();
        }

        private void DumpStats()
        {
            foreach (var stats in GetStats())
            {
                Logger.Debug("#LOAD-BALANCER#     - {0}", stats);
            }
        }

        /// <summary>
        /// Per-connection queue and buffer accounting. _buffersInUse is guarded by _lock, while the
        /// queue is changed only inside the balancer's lock in the callers shown.
        /// </summary>
        private class ConnectionEntry
        {
            private readonly Queue<DataToSend> _queue;
            private readonly ConnectionHandle _connectionHandle;
            private readonly object _lock;
            private int _buffersInUse;
            /// <summary>
            /// Counts completed DataToSend items, not chunks.
            /// </summary>
            private long _entriesSend;

            public bool IsHighPriority { get; }

            public ConnectionEntry(ConnectionHandle connectionHandle, bool isHighPriority)
            {
                _connectionHandle = connectionHandle;
                IsHighPriority = isHighPriority;
                _queue = new Queue<DataToSend>();
                _lock = new object();
            }

            public int QueueSize => _queue.Count;

            public long EntriesSend => _entriesSend;

            public int BuffersInUse
            {
                get
                {
                    lock (_lock)
                    {
                        return _buffersInUse;
                    }
                }
            }

            /// <summary>
            /// The limit TryGetDataToSend checks against; buffers returned for unknown handles can
            /// raise it up to BuffersAllocatedMax.
            /// </summary>
            public int BuffersAllocated { get; set; }

            public int BuffersAllocatedMax { get; set; }

            public void FreeUpDataBuffer(int delta)
            {
                lock (_lock)
                {
                    // A negative result is clamped to 0 with a warning, so an over-large delta
                    // cannot leave the counter negative.
                    _buffersInUse -= delta;
                    if (_buffersInUse < 0)
                    {
                        Logger.Warn($"FreeUpDataBuffer entry (Connection Handle: {_connectionHandle}): BuffersInUse got below 0! Resetting to 0");
                        _buffersInUse = 0;
                    }
                }
            }

            /// <summary>
            /// Each call takes at most one chunk from the head item and reserves one buffer for it.
            /// With 3 allocated and 3 in use, it returns null until FreeUpDataBuffer lowers the
            /// count.
            /// </summary>
            public byte[] TryGetDataToSend()
            {
                if (_queue.Count == 0)
                {
                    return null;
                }

                byte[] dataToSend;
                DataToSend dts;

                lock (_lock)
                {
                    if (_buffersInUse >= BuffersAllocated)
                    {
                        return null;
                    }
                }

                dts = _queue.Peek();
                dataToSend = dts.GetNextChunk();

                // The item leaves the queue only once its last chunk is taken; it is then
                // signalled as sent, disposed and counted, so later items wait behind a partly
                // sent one.
                if (!dts.AnyDataToSend)
                {
                    dts.SignalDataSend();
                    _queue.Dequeue();
                    dts.Dispose();
                    _entriesSend++;
                }

                lock (_lock)
                {
                    _buffersInUse++;
                }

                return dataToSend;
            }

            public void AddDataToQueue(DataToSend dataToSend)
            {
                _queue.Enqueue(dataToSend);
            }

            public int GetQueueLength()
            {
                return _queue.Count;
            }
        }
    }
}
