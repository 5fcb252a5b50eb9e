using Nibelung.Domain;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// Represents the connection.
    /// The responsibility of this interface is to expose the session state for a specific connection.
    /// </summary>
    public interface IConnectionInfo
    {
        ConnectionState State { get; }

        /// <summary>
        /// State and IsConnected are read-only here. State changes go through
        /// IConnectionEx.SetConnectionState.
        /// </summary>
        bool IsConnected { get; }

        bool IsHighPriority { get; }

        ConnectionHandle ConnectionHandle { get; }

        Address Address { get; }

        ConnectionParameters Parameters { get; }
    }
}
