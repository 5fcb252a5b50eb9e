using System;
using System.ComponentModel;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// Represents the connection.
    /// The responsibility of this interface is to expose the session state for a specific connection.
    /// </summary>
    public interface IConnection : IConnectionInfo, IDisposable
    {
        event EventHandler<OnL2CapSignallingEventArgs> OnL2CapSignalling;

        event EventHandler<OnDisconnectEventArgs> OnDisconnect;

        /// <summary>
        /// Event is fired when connection parameters are updated.
        /// </summary>
        event EventHandler<ConnectionUpdatedEventArgs> OnConnectionParametersUpdated;

        event EventHandler<MtuSizeChangedEventArgs> OnMtuSizeChange;

        event EventHandler<SecurityRequestEventArgs> OnSecurityRequest;

        bool ThrottleEvents { get; set; }

        /// <summary>
        /// The type argument must implement IController. No class constraint applies here, unlike
        /// the factory getters.
        /// </summary>
        T GetController<T>() where T: IController;

        /// <summary>
        /// Ends the link with an HCI error code as the reason. The flag decides whether the caller
        /// waits for the disconnect.
        /// </summary>
        DisconnectionResponse Disconnect(HciErrorCode reason, bool waitForDisconnect);
        /// <summary>
        /// Raising and clearing the disconnect event are public members, so code outside the
        /// implementation can trigger them.
        /// </summary>
        void FireOnDisconnect(HciErrorCode reason, string reasonText);

        /// <summary>
        /// Takes event args and returns event args. The caller should use the returned object
        /// rather than assume its argument was updated.
        /// </summary>
        OnL2CapSignallingEventArgs FireOnL2CapSignallingUpdateConnection(OnL2CapSignallingEventArgs eventArgs);
        void ClearOnDisconnect();
    }

    /// <summary>
    /// This is the intentional 'ExtensionPoint' for classes within the CommunicationLayer.
    /// It should not be used outside the communication layer and the real implementations (typically the NibelungSession).
    /// </summary>
    public interface IConnectionEx : IConnection
    {
        /// <summary>
        /// Hidden from editor completion. Per the summary, only the communication layer and the
        /// session implementation should change state through it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        ConnectionState SetConnectionState(ConnectionState state);
    }

    /// <summary>
    /// Responsible for creating the IConnection, but not registering it.
    /// </summary>
    public interface IConnectionFactory
    {
        /// <summary>
        /// Priority is fixed at creation, because IConnectionInfo exposes IsHighPriority without a
        /// setter. Registration is left to the caller.
        /// </summary>
        IConnection CreateConnection(ConnectionHandle connectionHandle, Address address, bool isHighPriority);
    }

    /// <summary>
    /// Responsible for knowing which connections are active.
    /// </summary>
    public interface IConnectionList
    {
        IConnectionsInfo ConnectionsInfo { get; }

        bool Any();

        event EventHandler<ConnectionAdddedEventArgs> OnConnectionAdded;
        event EventHandler<ConnectionRemovedEventArgs> OnConnectionRemoved;

        /// <summary>
        /// Three lookups, two by handle and one by address. The caller picks the one that fits how
        /// a missing connection should be handled.
        /// </summary>
        IConnection GetConnection(ConnectionHandle connectionHandle);

        IConnection TryGetConnection(ConnectionHandle connectionHandle);

        IConnection TryGetConnectionByAddress(Address address);

        string GetStats();
    }

    /// <summary>
    /// Responsible for exposing information about which BLE connections are active.
    /// </summary>
    public interface IConnectionsInfo
    {
        int NumberOfHighPriorityConnections { get; }

        int NumberOfLowPriorityConnections { get; }

        int NumberOfConnections { get; }
    }
}
