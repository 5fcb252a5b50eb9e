/*
 * Reports whether a connection is live without keeping that connection alive. It holds only a weak
 * reference, so once the connection object has been collected, IsConnected yields false and
 * ToString prints Disconnected instead of the connection's State.
 */
using System;
using System.Diagnostics;
using CyveZo.Nibelung.Communication.Base;

// ReSharper disable once CheckNamespace
namespace Nibelung.CPD.Device
{
    internal class ConnectionStatus : IConnectionStatus
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WeakReference<IConnection> _connection;

        public bool IsConnected
        {
            [DebuggerStepThrough]
            get => _connection.TryGetTarget(out IConnection con) && con.IsConnected;
        }

        public ConnectionStatus(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            _connection = new WeakReference<IConnection>(connection);
        }

        public override string ToString() => $"State: {(_connection.TryGetTarget(out var con) ? con.State.ToString() : "Disconnected")}";
    }
}
