using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts.Events;

namespace CyveZo.XPlatform.Ble.Contracts {
    /// <summary>
    /// One remote device. Services stays empty until DiscoverServices has run.
    /// </summary>
    public interface IBleDevice {
     
        /// <summary>
        /// Platform-specific identifier. Persist it only on the platform that produced it.
        /// </summary>
        Guid DeviceId { get; }
        int MtuSize { get; }
        /// <summary>
        /// Raw RSSI in dBm. SignalStrength is the bucketed form of this value.
        /// </summary>
        int Rssi { get; }
        SignalStrength SignalStrength { get; }
        string Name { get; }
        DeviceState State { get; }
        IBleManager BleManager { get; }
        IReadOnlyList<IBleService> Services { get; }
        bool IsBonded { get; }  

        /// <summary>
        /// Event for when the connection of the device is lost
        /// </summary>
        event EventHandler<DisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Event for when the MtuSize changes (on some platforms)
        /// </summary>
        event EventHandler<MtuSizeChangedEventArgs> MtuSizeChanged;

        /// <summary>
        /// Event for when the signal stregth of the device changes
        /// </summary>
        event EventHandler<SignalStrengthChangedEventArgs> SignalStrengthChanged;

        /// <summary>
        /// Event for when the name of the device changes
        /// </summary>
        event EventHandler<NameChangedEventArgs> NameChanged;

        /// <summary>
        /// Event for when the state changes
        /// </summary>
        event EventHandler<StateChangeEventArgs> StateChanged;

        /// <summary>
        /// Event triggered when a connection update has been requested
        /// </summary>
        event EventHandler<ConnectionParametersUpdateEventArgs> ConnectionParameterUpdate;

        /// <summary>
        /// Event triggered when a packet length update has been requested
        /// </summary>
        event EventHandler<PacketLengthUpdateEventArgs> PacketLengthUpdate;

        /// <summary>
        /// Connects to the device
        /// </summary>
        /// <returns>A completion indicator</returns>
        Task Connect(CancellationToken token);

        /// <summary>
        /// Disconnects from the device
        /// </summary>
        /// <returns>A completion indicator</returns>
        Task Disconnect();

        /// <summary>
        /// Negotiates the maximum transmission unit (MTU) to use with the BLE device connection.
        /// The MTU defines the max size of an individual packet sent between the client and
        /// the device. Before larger amounts of data can be transferred (e.g. through a write),
        /// the MTU size must be negotiated.
        /// </summary>
        /// <returns>The newly negotiated MTU size</returns>
        Task<int> NegotiateMtu();

        /// <summary>
        /// Discovers the services of the device on connection
        /// </summary>
        /// <returns>Enumerable of services</returns>
        Task<IEnumerable<IBleService>> DiscoverServices(params Uuid[] uuids);

        /// <summary>
        /// Discards any cached/stored services, and (typically) forces a new service discovery.
        /// Generally only useful for debugging/development. Once service changed indications
        /// are supported better (by Xamarin, Apple...) this will not be needed as much.
        /// </summary>
        Task ForgetServices();

        /// <summary>
        /// Updates the maximum packet length in the controller
        /// </summary>
        /// <param name="requestedLength">Requested length</param>
        /// <returns></returns>
        Task UpdatePacketLength(int requestedLength);

        /// <summary>
        /// Performs the bonding process. Pass completion bondingStatus depending platform (on Windows + UWP pass null, on mobiles pass CyveZo's 4-digit pin)
        /// </summary>
        /// <param name="passcode">The passcode/pin to connect with, or null to let the system decide.</param>
        /// <returns>The identity of the bonded device.</returns>
        Task<IDeviceIdentity> PerformBonding(string passcode);

        /// <summary>
        /// Opens an L2CAP Connection Oriented Channel where the Protocol/Service Multiplexer is supplied by the caller.
        /// </summary>
        /// <param name="psm">The 4-4095 ODD Protocol/Service Multiplexer on which to open the channel.</param>
        /// <returns></returns>
        Task<ICoChannel> CreateCoChannel(int psm);
    }

    /// <summary>
    /// Connecting sits between the two stable states.
    /// </summary>
    public enum DeviceState {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2
    }
}
