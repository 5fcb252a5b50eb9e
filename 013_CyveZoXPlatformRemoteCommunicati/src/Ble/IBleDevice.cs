/*
 * Contract for a remote BLE device, identified by a Guid, linked to its IBleManager and holding
 * its discovered services. Connect can be cancelled through its token while Disconnect takes none,
 * and DiscoverServices accepts optional UUID filters. Link changes arrive as events whose args
 * carry states, MTU sizes, a disconnect reason byte or packet lengths; only
 * ConnectionParameterUpdate args have a writable member, CancelUpdate.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public interface IBleDevice
    {
        Guid DeviceId { get; }

        int MtuSize { get; }

        int Rssi { get; }

        SignalStrength SignalStrength { get; }

        string Name { get; }

        DeviceState State { get; }

        IBleManager BleManager { get; }

        IReadOnlyList<IBleService> Services { get; }

        event EventHandler<DisconnectedEventArgs> Disconnected;

        event EventHandler<MtuSizeChangedEventArgs> MtuSizeChanged;

        event EventHandler<SignalStrengthChangedEventArgs> SignalStrengthChanged;

        event EventHandler<NameChangedEventArgs> NameChanged;

        event EventHandler<StateChangeEventArgs> StateChanged;

        event EventHandler<ConnectionParametersUpdateEventArgs> ConnectionParameterUpdate;

        event EventHandler<PacketLengthUpdateEventArgs> PacketLengthUpdate;

        Task Connect(CancellationToken token);

        Task Disconnect();

        Task<int> NegotiateMtu();

        Task<IEnumerable<IBleService>> DiscoverServices(params Uuid[] uuids);

        Task ForgetServices();

        Task UpdatePacketLength(int requestedLength);
    }
}
