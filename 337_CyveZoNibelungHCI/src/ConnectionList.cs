/*
 * Keeps the live connections keyed by connection handle, along with running counts of high- and
 * low-priority connections, and raises added and removed events as the set changes. Lookups and
 * updates take the shared _connectionLock through LockWithTimeout. A LockWithTimeoutException is
 * passed to the HCI exception helper with a log message, except in RemoveAllConnections, where it
 * is caught and ignored. AddConnection, RemoveConnection and RemoveAllConnections change the
 * counters in step with the dictionary. Events are raised while the lock is still held.
 * ConnectionsInfo exposes the counts through a small read-only view object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Domain;
using Nibelung.Domain;

namespace CyveZo.Nibelung.HCI
{
    internal sealed class ConnectionList : IConnectionListUpdater
    {
        #region Class member variables

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Keyed by each connection's ConnectionHandle, so at most one connection is stored per
        /// handle; adding a second one with the same handle replaces the first.
        /// </summary>
        private readonly Dictionary<ConnectionHandle, IConnection> _connections;
        /// <summary>
        /// Guards _connections and the two priority counters; it is always taken through
        /// LockWithTimeout, never with a plain lock statement.
        /// </summary>
        private readonly object _connectionLock;
        /// <summary>
        /// Wait limit of ten seconds, passed to every LockWithTimeout in this class.
        /// </summary>
        private readonly TimeSpan _connectionLockTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Read-only view handed out as ConnectionsInfo; each property reads the owning list when
        /// called, so callers see the current counts rather than a snapshot.
        /// </summary>
        private class ConnectionInfoObject : IConnectionsInfo
        {
            public ConnectionInfoObject(ConnectionList connectionList)
            {
                _connectionList = connectionList;
            }

            public int NumberOfHighPriorityConnections => _connectionList.NumberOfHighPriorityConnections;

            public int NumberOfLowPriorityConnections => _connectionList.NumberOfLowPriorityConnections;

            public int NumberOfConnections => _connectionList.NumberOfConnections;

            /// <summary>
            /// Returns a String that represents the current Object.
            /// </summary>
            /// <returns>
            /// A <see cref="T:System.String"/> that represents the current Object.
            /// </returns>
            public override string ToString()
            {
                return $"{nameof(NumberOfConnections)}: {NumberOfConnections}, " +
                       $"{nameof(NumberOfHighPriorityConnections)}: {NumberOfHighPriorityConnections}, " +
                       $"{nameof(NumberOfLowPriorityConnections)}: {NumberOfLowPriorityConnections}";
            }

            private readonly ConnectionList _connectionList;
        }

        #endregion

        #region Constructor

        public ConnectionList()
        {
            _connectionLock = new object();
            _connections = new Dictionary<ConnectionHandle, IConnection>();
            // Created once here, so ConnectionsInfo returns the same view object for the whole
            // life of this list.
            ConnectionsInfo = new ConnectionInfoObject(this);
        }

        #endregion

        #region Interface implementation : IConnectionList

        public event EventHandler<ConnectionAdddedEventArgs> OnConnectionAdded;
        public event EventHandler<ConnectionRemovedEventArgs> OnConnectionRemoved;

        /// <summary>
        /// Kept by hand in AddConnection, RemoveConnection and RemoveAllConnections rather than
        /// counted from the dictionary.
        /// </summary>
        public int NumberOfHighPriorityConnections { get; private set; }
        public int NumberOfLowPriorityConnections { get; private set; }
        /// <summary>
        /// Read straight from the dictionary without taking the lock.
        /// </summary>
        public int NumberOfConnections => _connections.Count;

        public IConnectionsInfo ConnectionsInfo { get; }

        /// <summary>
        /// Strict lookup: an unknown handle goes to the HCI exception helper instead of giving
        /// null, unlike TryGetConnection.
        /// </summary>
        public IConnection GetConnection(ConnectionHandle connectionHandle)
        {
            // ReSharper disable once UsingStatementResourceInitialization
            try
            {
                using (new LockWithTimeout(_connectionLock, _connectionLockTimeout))
                {
                    if (!_connections.TryGetValue(connectionHandle, out var connection))
                    {
                        HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(GetConnection), "Unknown connection: {0}", connectionHandle);
                    }

                    return connection;
                }
            }
            catch (LockWithTimeoutException)
            {
                HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(GetConnection), "Connection lock timeout: {0}", connectionHandle);
            }

            return null;
        }

        public IConnection TryGetConnection(ConnectionHandle connectionHandle)
        {
            // ReSharper disable once UsingStatementResourceInitialization
            try
            {
                using (new LockWithTimeout(_connectionLock, _connectionLockTimeout))
                {
                    // An unknown handle gives null; only a lock timeout reaches the exception
                    // helper.
                    return _connections.TryGetValue(connectionHandle, out var connection) ? connection : null;
                }
            }
            catch (LockWithTimeoutException)
            {
                HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(TryGetConnection), "Connection lock timeout: {0}", connectionHandle);
            }

            return null;
        }

        /// <summary>
        /// Scans every stored connection in turn and returns the first whose Address matches using
        /// the == operator of Address, or null if none match. Dictionary enumeration order is not
        /// defined, so with duplicate addresses the one returned is not fixed.
        /// </summary>
        public IConnection TryGetConnectionByAddress(Address address)
        {
            // The null check runs before the lock is taken, so a null address never waits on the
            // lock.
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // ReSharper disable once UsingStatementResourceInitialization
            try
            {
                using (new LockWithTimeout(_connectionLock, _connectionLockTimeout))
                {
                    return _connections.Values.FirstOrDefault(connection => connection.Address == address);
                }
            }
            catch (LockWithTimeoutException)
            {
                HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(TryGetConnectionByAddress), "Connection lock timeout");
            }

            return null;
        }

        #endregion

        #region Interface implementation : IConnectionListUpdater

        /// <summary>
        /// Adds the connection, or replaces the one stored under the same handle, keeps the
        /// priority counters in step and raises OnConnectionAdded. Example: replacing a
        /// low-priority connection under handle 5 with a high-priority one gives low -1 and high
        /// +1, and NumberOfConnections stays the same.
        /// </summary>
        public void AddConnection(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // ReSharper disable once UsingStatementResourceInitialization
            try
            {
                using (new LockWithTimeout(_connectionLock, _connectionLockTimeout))
                {
                    // If the connection has already been added, there is nothing to do
                    if (_connections.TryGetValue(connection.ConnectionHandle, out var existingConnection))
                    {
                        // The same instance is already stored, so nothing changes: no counter
                        // update, no dispose and no event.
                        if (connection == existingConnection)
                        {
                            return;
                        }

                        // The replaced connection's own priority is undone before the new one is
                        // counted, because the two may differ.
                        if (existingConnection.IsHighPriority)
                        {
                            --NumberOfHighPriorityConnections;
                        }
                        else
                        {
                            --NumberOfLowPriorityConnections;
                        }

                        // the connection already exist, but has been replaced with a new connection -> dispose the existing one
                        existingConnection.Dispose();
                    }

                    // The indexer overwrites an existing entry, where Dictionary.Add would throw
                    // on a duplicate handle.
                    _connections[connection.ConnectionHandle] = connection;

                    if (connection.IsHighPriority)
                    {
                        ++NumberOfHighPriorityConnections;
                    }
                    else
                    {
                        ++NumberOfLowPriorityConnections;
                    }

                    // Raised inside the lock after the counters are updated, so handlers see the
                    // new counts.
                    OnConnectionAddedReceived(connection);
                }
            }
            catch (LockWithTimeoutException)
            {
                HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(AddConnection), "Connection lock timeout: {0}", connection.ConnectionHandle);
            }
        }

        /// <summary>
        /// Removes the entry for the handle and returns it. When the handle is unknown and
        /// throwOnUnknownHandle is false, it returns null. With disposeConnection false the
        /// returned connection is not disposed, so the caller still owns it.
        /// </summary>
        public IConnection RemoveConnection(ConnectionHandle connectionHandle, bool throwOnUnknownHandle, bool disposeConnection)
        {
            // ReSharper disable once UsingStatementResourceInitialization
            try
            {
                using (new LockWithTimeout(_connectionLock, _connectionLockTimeout))
                {
                    if (_connections.TryGetValue(connectionHandle, out var connection))
                    {
                        // The decrement uses the stored connection's priority, matching how
                        // AddConnection counted it.
                        if (connection.IsHighPriority)
                        {
                            --NumberOfHighPriorityConnections;
                        }
                        else
                        {
                            --NumberOfLowPriorityConnections;
                        }

                        if (disposeConnection)
                        {
                            // Disposal happens before removal and before the event, so when
                            // disposeConnection is true the handlers hear about a connection that
                            // is already disposed.
                            connection.Dispose();
                        }

                        _connections.Remove(connectionHandle);

                        // The event arguments carry only the handle, taken from the removed
                        // connection.
                        OnConnectionRemovedReceived(connection);
                    }
                    else if (throwOnUnknownHandle)
                    {
                        HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(RemoveConnection), "Unknown connection Connection Handle: {0}", connectionHandle);
                    }

                    return connection;
                }
            }
            catch (LockWithTimeoutException)
            {
                HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(RemoveConnection), "Connection lock timeout: {0}", connectionHandle);
            }

            // ReSharper disable once HeuristicUnreachableCode
            return null;
        }

        /// <summary>
        /// Disposes every connection and raises OnConnectionRemoved for each one, then clears the
        /// map and sets both counters to zero under the lock. A LockWithTimeoutException is caught
        /// and ignored, so the method returns without reporting it.
        /// </summary>
        public void RemoveAllConnections()
        {
            // ReSharper disable once UsingStatementResourceInitialization
            try
            {
                using (new LockWithTimeout(_connectionLock, _connectionLockTimeout))
                {
                    // Clear runs only after the loop, because changing the dictionary while
                    // enumerating Values would make the enumerator throw.
                    foreach (var connection in _connections.Values)
                    {
                        connection.Dispose();
                        OnConnectionRemovedReceived(connection);
                    }

                    _connections.Clear();

                    NumberOfHighPriorityConnections = 0;
                    NumberOfLowPriorityConnections = 0;
                }
            }
            catch (LockWithTimeoutException)
            {
            }
        }

        #endregion

        #region Class methods

        /// <summary>
        /// True when at least one connection is stored; reads the count without the lock.
        /// </summary>
        public bool Any()
        {
            return _connections.Count > 0;
        }

        /// <summary>
        /// Reports the low-priority count first, then the high-priority count.
        /// </summary>
        public string GetStats()
        {
            return $"Number of Low/High Connections : {NumberOfLowPriorityConnections} / {NumberOfHighPriorityConnections}";
        }

        /// <summary>
        /// The event arguments are passed as a factory, so they are built only if InvokeUserEvent
        /// calls it.
        /// </summary>
        private void OnConnectionAddedReceived(IConnection connection)
        {
            EventHelpers.InvokeUserEvent(this, nameof(OnConnectionAdded), OnConnectionAdded,
                () => new ConnectionAdddedEventArgs(connection));
        }

        private void OnConnectionRemovedReceived(IConnection connection)
        {
            EventHelpers.InvokeUserEvent(this, nameof(OnConnectionRemoved), OnConnectionRemoved,
                () => new ConnectionRemovedEventArgs(connection.ConnectionHandle));
        }

        #endregion

        #region Interface implementation : IDispose

        /// <summary>
        /// Clears the map and detaches all event subscribers without taking the lock or disposing
        /// the stored connections; the priority counters keep their last values.
        /// </summary>
        public void Dispose()
        {
            _connections.Clear();
            OnConnectionAdded = null;
            OnConnectionRemoved = null;
        }

        #endregion
    }
}
