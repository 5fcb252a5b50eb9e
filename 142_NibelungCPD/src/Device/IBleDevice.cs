using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Nibelung.CPD.Device.COC;
using Nibelung.CPD.GATT;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base.L2CAP;

namespace Nibelung.CPD.Device
{
    /// <summary>
    /// A remote BLE device and its connection.
    /// </summary>
    public interface IBleDevice : IDisposable
    {
        /// <summary>
        /// The CPD device that this connection is based on.
        /// </summary>
        ICPDevice CpDevice { get; }

        /// <summary>
        /// Internal Id of the devie. 0xFF means the device is invalid.
        /// </summary>
        Int32 DeviceId { get; }

        /// <summary>
        /// Current ATT MTU in bytes. Payloads are limited to MtuSize minus 3; for example, an MTU
        /// of 23 gives 20 bytes.
        /// </summary>
        Int32 MtuSize { get; }

        /// <summary>
        /// True once an MTU exchange has finished.
        /// </summary>
        Boolean MtuSizeNegotiated { get; }

        /// <summary>
        /// Indicates if the initiator requested HighPriority. 
        /// i.e. <c><see cref="ConnectionParameters"/>.HighPriority</c> from connection initiation.
        /// </summary> 
        Boolean IsHighPriority { get; }

        /// <summary>
        /// The kinds of advertisement seen from this device.
        /// </summary>
        AdvertisementTypes Advertisement { get; }

        /// <summary>
        /// Count of advertisements received from this device.
        /// </summary>
        Int32 AdvertisementsReceived { get; }

        /// <summary>
        /// Decoded advertising data.
        /// </summary>
        [CLSCompliant(false)]
        IAdData AdData { get; }

        /// <summary>
        /// Permanent BT address of the device. Equal to Address When not using IRK.
        /// </summary>
        Address ActualAddress { get; } 

        /// <summary>
        /// Temporary BT address of the device. Equal to ActualAddress When not using IRK.
        /// </summary>
        String Address { get; } 

        /// <summary>
        /// The address type of Address.
        /// </summary>
        BleAddressType AddressType { get; }

        /// <summary>
        /// The advertised name.
        /// </summary>
        String DeviceName { get; }

        /// <summary>
        /// The GAP appearance value.
        /// </summary>
        Int32 DeviceAppearance { get; }

        /// <summary>
        /// Returns a collection of Services. A service has to be discovered for it to be included in the collection.
        /// Initially the collection is empty.
        /// </summary>
        ServiceCollection Services { get; }

        /// <summary>
        /// A Security Manager for this connection.
        /// </summary>
        ISecurityManager SecurityManager { get; }

        /// <summary>
        /// True while the link is up.
        /// </summary>
        Boolean IsConnected { get; }

        /// <summary>
        /// The last signal strength seen.
        /// </summary>
        Int32 RSSI { get; }

        /// <summary>
        /// Amount of time to wait for a CoC Connection (5000 default).
        /// </summary>
        TimeSpan CoCConnectTimeout { get; set; }

        /// <summary>
        /// An arbitrary Object that can be set and read by the programmer.
        /// </summary>
        Object Tag { get; set; }

        #region Events

        /// <summary>
        /// Raised when the link is lost or closed.
        /// </summary>
        event EventHandler<DisconnectEventArgs> OnDisconnect;

        /// <summary>
        /// Raised when the data length changes.
        /// </summary>
        event EventHandler<PacketLengthUpdateEventArgs> OnPacketLengthUpdate;

        /// <summary>
        /// Raised when new connection parameters take effect.
        /// </summary>
        event EventHandler<ConnectionUpdatedEventArgs> OnConnectionParametersUpdated;

        /// <summary>
        /// Raised when the remote device asks for new parameters.
        /// </summary>
        event EventHandler<ConnectionUpdateParametersEventArgs> OnConnectionParametersUpdateRequested;

        /// <summary>
        /// Raised after an MTU change; the args tell which side started it.
        /// </summary>
        event EventHandler<MtuSizeChangedEventArgs> OnMtuSizeChanged;

        /// <summary>
        /// Called when the remote device opens a CoC.
        /// </summary>
        CoCConnectionRequestDelegate OnCoCConnectionRequest { get; set; }

        #endregion

        #region Methods

        #region CoC methods
        /// <summary>
        /// Initiates a Connection Oriented Channel at the specified PSM using the specified parameters.
        /// The max supported ATT PDU size by the server will be assumed to be the same as the
        /// GATT Client's max ATT PDU Size, i.e. ATT_MTU-3.
        /// Virtual Channel acceptor (in device) will be registered to the Peer Port.
        /// </summary>
        /// <param name="slavePsm"></param>
        /// <param name="sduSize"></param>
        /// <param name="initialCredits"></param>
        /// <returns></returns>
        ICoChannel CreateCoChannel( UInt16 slavePsm, UInt16 sduSize, UInt16 initialCredits );

        /// <summary>
        /// Initiates a Connection Oriented Channel at the specified PSM using the specified parameters.
        /// Virtual Channel acceptor (in device) will be registered to the Peer Port.
        /// </summary>
        /// <param name="slavePsm"></param>
        /// <param name="sduSize"></param>
        /// <param name="pduSize"></param>
        /// <param name="initialCredits"></param>
        /// <returns></returns>
        ICoChannel CreateCoChannel( UInt16 slavePsm, UInt16 sduSize, UInt16 pduSize, UInt16 initialCredits );

        /// <summary>
        /// Uses a PDU size of ATT_MTU minus 3 and calls back on incoming SDUs.
        /// </summary>
        ICoChannel CreateCoChannel( UInt16 slavePsm, UInt16 sduSize, UInt16 initialCredits,
            CoCDataReceivedDelegate incomingDataCallback );

        /// <summary>
        /// Also calls back when send credits become available.
        /// </summary>
        ICoChannel CreateCoChannel( UInt16 slavePsm, UInt16 sduSize, UInt16 initialCredits,
            CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback );

        /// <summary>
        /// Explicit PDU size with data and credit callbacks.
        /// </summary>
        ICoChannel CreateCoChannel( UInt16 slavePsm, UInt16 sduSize, UInt16 pduSize, UInt16 initialCredits,
            CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback );

        /// <summary>
        /// Also takes a handler for the channel closing.
        /// </summary>
        ICoChannel CreateCoChannel(UInt16 slavePsm, UInt16 sduSize, UInt16 pduSize, UInt16 initialCredits,
            CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback, 
            EventHandler<CoChannelDisconnectEventArgs> onDisconnectHandler);

        #endregion

        /// <summary>
        /// Returns the connection parameters of this connection.
        /// </summary>
        /// <returns></returns>
        ConnectionParameters GetConnectionParameters();
        /// <summary>
        /// Updates the packet length on the controller CPU
        /// </summary>        
        /// <param name="requestedLength">The requested length</param>
        /// <exception cref="Exception">Thrown when a timeout occurs</exception>
        void UpdatePacketLength( Int32 requestedLength );
        
        /// <summary>
        /// Updates the packet length on the controller CPU asynchronously
        /// </summary>        
        /// <param name="requestedLength">The requested length</param>
        /// <exception cref="Exception">Thrown when a timeout occurs</exception>
        Task UpdatePacketLengthAsync( Int32 requestedLength );

        /// <summary>
        /// Connects to a Bluetooth device.
        /// </summary>
        /// <param name="minConnectionInterval">Minimum connection interval to request (in 1.25ms units)</param>
        /// <param name="maxConnectionInterval">Maximum connection interval to request (in 1.25ms units)</param>
        /// <param name="latency">Latency/slave-latency to request</param>
        /// <param name="highPriority">Digital Fast (10ms) or Analog mode (30ms)</param>
        /// <param name="supervisionTimeout">Supervision timeout to request (in 10ms units)</param>
        void Connect(
            UInt16 minConnectionInterval,
            UInt16 maxConnectionInterval,
            UInt16 latency,
            Boolean highPriority,
            UInt16 supervisionTimeout);
        
        /// <summary>
        /// Connects to a Bluetooth device.
        /// </summary>
        /// <param name="minConnectionInterval">Minimum connection interval to request (in 1.25ms units)</param>
        /// <param name="maxConnectionInterval">Maximum connection interval to request (in 1.25ms units)</param>
        /// <param name="latency">Latency/slave-latency to request</param>
        /// <param name="highPriority">Digital Fast (10ms) or Analog mode (30ms)</param>
        /// <param name="supervisionTimeout">Supervision timeout to request (in 10ms units)</param>
        Task ConnectAsync(
            UInt16 minConnectionInterval,
            UInt16 maxConnectionInterval,
            UInt16 latency,
            Boolean highPriority,
            UInt16 supervisionTimeout);
        
        /// <summary>
        /// Cancels a connection.
        /// </summary>
        void CancelConnection();

        /// <summary>
        /// Disconnects from a Bluetooth device.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Disconnects from a Bluetooth device.
        /// </summary>
        Task DisconnectAsync();

        /// <summary>Update the connection parameters for this connection, as defined (for initiation)  in the Bluetooth Specification.
        /// <para>Not always accepted by the stack or remote device, meaning it will be up to date when the updateRequested event fires.</para></summary>
        /// <param name="minConnectionInterval">Minimum connection interval (in 1.25ms units)</param>
        /// <param name="maxConnectionInterval">Maximum connection interval (in 1.25ms units)</param>
        /// <param name="latency">Latency/slave-latency to request</param>
        /// <param name="supervisionTimeout">Supervision timeout (in 10ms units)</param>
        void UpdateConnectionParameters(
            UInt16 minConnectionInterval,
            UInt16 maxConnectionInterval,
            UInt16 latency,
            UInt16 supervisionTimeout);

        /// <summary>
        /// Discovers a specific service on the remote device.  After the service has been discovered,
        /// the service object will be updated to reflect the characteristic properties of the discovered service.</br>
        /// If the service was not found on the remote device, the method returns <c>null</c>
        /// </summary>
        /// <param name="uuid">The service UUID expected to be found. Comparison is by value. Not case sensitive.</param>
        /// <exception cref="ArgumentException">If the uuid is not recognized as a valid Uuid or string representation thereof.</exception>
        /// <returns>if found, a fully discovered service object, otherwise null. </returns>
        [CLSCompliant(false)]
        IService DiscoverService( Uuid uuid );

        /// <summary>
        /// Discovers a specific service on the remote device.  After the service has been discovered,
        /// the service object will be updated to reflect the characteristic properties of the discovered service.</br>
        /// If the service was not found on the remote device, the method returns <c>null</c>
        /// </summary>
        /// <param name="uuid">The service UUID expected to be found. Comparison is by value. Not case sensitive.</param>
        /// <exception cref="ArgumentException">If the uuid is not recognized by the constructor of <c>Uuid</c> as a valid string representation of a Uuid.</exception>
        /// <returns>if found, a fully discovered service object, otherwise null. </returns>
        [CLSCompliant(false)]
        IService DiscoverService( String uuid );

        /// <summary>
        /// Discovers a specific service on the remote device.  After the service has been discovered,
        /// the service object will be updated to reflect the characteristic properties of the discovered service.</br>
        /// If the service was not found on the remote device, the method returns <c>null</c>
        /// </summary>
        /// <param name="uuid">The service UUID expected to be found. Comparison is by value. Not case sensitive.</param>
        /// <returns>if found, a fully discovered service object, otherwise null. </returns>
        [CLSCompliant(false)]
        Task< IService > DiscoverServiceAsync( Uuid uuid );

        /// <summary>
        /// Discovers a specific service on the remote device.  After the service has been discovered,
        /// the service object will be updated to reflect the characteristic properties of the discovered service.</br>
        /// If the service was not found on the remote device, the method returns <c>null</c>
        /// </summary>
        /// <param name="uuid">The service UUID expected to be found. Comparison is by value. Not case sensitive.</param>
        /// <exception cref="ArgumentException">If the uuid is not recognized by the constructor of <c>Uuid</c> as a valid string representation of a Uuid.</exception>
        /// <returns>if found, a fully discovered service object, otherwise null. </returns>
        [CLSCompliant(false)]
        Task< IService > DiscoverServiceAsync( String uuid );

        /// <summary>
        /// Discovers all services on the remote device.  After the services have been discovered,
        /// the services will be updated to reflect the characteristics of each service. 
        /// </summary>
        ServiceCollection DiscoverServices();

        /// <summary>
        /// Discovers all services on the remote device.  After the services have been discovered,
        /// the services will be updated to reflect the characteristics of each service.  
        /// </summary>
        /// <returns>A Task that can be tracked.</returns>
        Task< ServiceCollection > DiscoverServicesAsync();

        /// <summary>
        /// Discovers a specific set of services on the remote device.  This method essentially performs
        /// DiscoverService (see above) several times in a row. If the service was not found on the remote device, the method returns <c>null</c>
        /// </summary>
        /// <param name="uuids">UUIDs of services to be found. All comparisons are by value. </param>
        /// <returns>if found, a fully discovered service object, otherwise null. </returns>
        ServiceCollection DiscoverServices( IEnumerable< Uuid > uuids );

        /// <summary>
        /// Discovers a specific set of services on the remote device.  This method essentially performs
        /// DiscoverService (see above) several times in a row.
        /// </summary>
        /// <param name="uuids">UUIDs of services to be found. All comparisons are by value. </param>
        /// <returns>if found, a fully discovered service object, otherwise null. </returns>
        ServiceCollection DiscoverServices( params Uuid[ ] uuids );

        /// <summary>
        /// Discovers a specific set of services on the remote device.  This method essentially performs
        /// DiscoverService (see above) several times in a row.
        /// </summary>
        /// <param name="uuids">UUIDs of services to be found. All comparisons are by value. </param>
        /// <returns>if found, a fully discovered service object, otherwise null. </returns>
        Task< ServiceCollection > DiscoverServicesAsync( IEnumerable< Uuid > uuids );

        /// <summary>
        /// Discovers a specific set of services on the remote device.  This method essentially performs
        /// DiscoverService (see above) several times in a row.
        /// </summary>
        /// <param name="uuids">UUIDs of services to be found. All comparisons are by value. </param>
        /// <returns>if found, a fully discovered service object, otherwise null. </returns>
        Task< ServiceCollection > DiscoverServicesAsync( params Uuid[ ] uuids );

        /// <summary>
        /// Discovers a specific set of services on the remote device.
        /// This method essentially performs DiscoverService (see above) several times in a row.
        /// </summary>
        /// <param name="uuids">Strings representations of UUIDs of services to be found. All string comparisons are case insensitive.</param>
        /// <exception cref="ArgumentException">If a uuid is not recognized by the constructor of <c>Uuid</c> as a valid string representation of a Uuid.</exception>
        /// <returns>The discovered services.</returns>
        ServiceCollection DiscoverServices( IEnumerable< String > uuids );

        /// <summary>
        /// Drops the discovered services; Services is then empty until discovery runs again.
        /// </summary>
        void ForgetServices();

        /// <summary>
        /// Runs an MTU exchange and returns the MTU that results.
        /// </summary>
        Int32 NegotiateMTU();

        /// <summary>
        /// Async form of NegotiateMTU.
        /// </summary>
        Task<Int32> NegotiateMTUAsync();

        /// <summary>
        /// Removes every handler attached to the public events.
        /// </summary>
        void ClearAllPublicHandlers();

        /// <summary>
        /// Redeclared here so that it is part of the interface contract.
        /// </summary>
        Int32 GetHashCode();

        /// <summary>
        /// Number of operations waiting in the queue.
        /// </summary>
        Int32 GetQueueSize();


        /// <summary>
        /// Blocks until queued writes finish.
        /// </summary>
        void WaitPendingWriteOperations();

        /// <summary>
        /// Stops waiting when the token is cancelled.
        /// </summary>
        void WaitPendingWriteOperations(CancellationToken cancellationToken);

        /// <summary>
        /// Returns false if the timeout passes first.
        /// </summary>
        Boolean WaitPendingWriteOperations(TimeSpan timeout);

        /// <summary>
        /// Waits with a timeout and can be cancelled by the token.
        /// </summary>
        Boolean WaitPendingWriteOperations(TimeSpan timeout, CancellationToken cancellationToken);

        /// <summary>
        /// Timeout given in milliseconds.
        /// </summary>
        Boolean WaitPendingWriteOperations(Int32 millisecondsTimeout);

        /// <summary>
        /// Timeout in milliseconds, with a token that can cancel the wait.
        /// </summary>
        Boolean WaitPendingWriteOperations(Int32 millisecondsTimeout, CancellationToken cancellationToken);

        #endregion
    }
}
