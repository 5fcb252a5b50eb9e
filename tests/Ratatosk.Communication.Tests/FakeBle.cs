using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;

namespace Ratatosk.Communication.Tests
{
    /// <summary>
    /// A connected peripheral with one service, for the parts' BLE clients to talk to.
    /// </summary>
    internal sealed class FakePeripheral : IBleDevice, IBleService
    {
        private readonly List<FakeCharacteristic> _characteristics = new List<FakeCharacteristic>();

        public FakePeripheral(Uuid serviceUuid, int mtuSize = 247)
        {
            Uuid = serviceUuid;
            MtuSize = mtuSize;
        }

        public FakeCharacteristic Add(Uuid uuid, Func<byte[]> read, Action<FakeCharacteristic, byte[]> write = null)
        {
            var characteristic = new FakeCharacteristic(uuid, this, read, write);
            _characteristics.Add(characteristic);
            return characteristic;
        }

        public Task<IEnumerable<IBleService>> DiscoverServices(params Uuid[] uuids) =>
            Task.FromResult<IEnumerable<IBleService>>(uuids.Length == 0 || uuids.Contains(Uuid) ? new IBleService[] { this } : Array.Empty<IBleService>());

        public Task<IEnumerable<IBleCharacteristic>> DiscoverCharacteristics(params Uuid[] uuids) =>
            Task.FromResult(_characteristics.Where(c => uuids.Length == 0 || uuids.Contains(c.Uuid)).Cast<IBleCharacteristic>());

        public Uuid Uuid { get; }
        public IBleDevice Device => this;
        public IReadOnlyList<IBleService> IncludedServices => Array.Empty<IBleService>();
        public IReadOnlyList<IBleCharacteristic> Characteristics => _characteristics;
        public Task<IEnumerable<IBleService>> DiscoverIncludedServices() => Task.FromResult(Enumerable.Empty<IBleService>());
        public Guid DeviceId { get; set; }
        public int MtuSize { get; }
        public int Rssi => 0;
        public SignalStrength SignalStrength => default;
        public string Name => "peripheral";
        public DeviceState State => DeviceState.Connected;
        public IBleManager BleManager => null;
        public IReadOnlyList<IBleService> Services => new IBleService[] { this };
        public bool IsBonded => true;
#pragma warning disable CS0067
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event EventHandler<MtuSizeChangedEventArgs> MtuSizeChanged;
        public event EventHandler<SignalStrengthChangedEventArgs> SignalStrengthChanged;
        public event EventHandler<NameChangedEventArgs> NameChanged;
        public event EventHandler<StateChangeEventArgs> StateChanged;
        public event EventHandler<ConnectionParametersUpdateEventArgs> ConnectionParameterUpdate;
        public event EventHandler<PacketLengthUpdateEventArgs> PacketLengthUpdate;
#pragma warning restore CS0067
        public Task Connect(CancellationToken token) => Task.CompletedTask;
        public Task Disconnect() => Task.CompletedTask;
        public Task<int> NegotiateMtu() => Task.FromResult(MtuSize);
        public Task ForgetServices() => Task.CompletedTask;
        public Task UpdatePacketLength(int requestedLength) => Task.CompletedTask;
        public Task<IDeviceIdentity> PerformBonding(string passcode) => throw new NotSupportedException();
        public Task<ICoChannel> CreateCoChannel(int psm) => throw new NotSupportedException();
    }

    /// <summary>
    /// Reads give what the read function makes; writes go to the write action, which may answer
    /// with notifications.
    /// </summary>
    internal sealed class FakeCharacteristic : IBleCharacteristic
    {
        private readonly Func<byte[]> _read;
        private readonly Action<FakeCharacteristic, byte[]> _write;

        public FakeCharacteristic(Uuid uuid, IBleService service, Func<byte[]> read, Action<FakeCharacteristic, byte[]> write)
        {
            Uuid = uuid;
            Service = service;
            _read = read;
            _write = write;
        }

        public void Notify(byte[] data) => NotificationReceived?.Invoke(this, new NotificationReceivedEventArgs(this, data));

        public Uuid Uuid { get; }
        public IBleService Service { get; }
        public IReadOnlyCollection<byte> Value => Array.Empty<byte>();
        public IReadOnlyList<IBleDescriptor> Descriptors => Array.Empty<IBleDescriptor>();
        public CharProperties Properties => default;
        public bool CanRead => _read != null;
        public bool CanWrite => _write != null;
        public bool CanWriteWithoutResponse => _write != null;
        public bool CanNotify => true;
        public bool CanIndicate => false;
        public bool NotificationsEnabled { get; private set; }
        public bool IndicationsEnabled => false;
        public event EventHandler<NotificationReceivedEventArgs> NotificationReceived;
#pragma warning disable CS0067
        public event EventHandler<IndicationReceivedEventArgs> IndicationReceived;
#pragma warning restore CS0067

        public Task<byte[]> Read() => Task.FromResult(_read());

        public Task Write(byte[] value, bool writeWithoutResponse)
        {
            _write(this, value);
            return Task.CompletedTask;
        }

        public Task EnableNotifications() { NotificationsEnabled = true; return Task.CompletedTask; }
        public Task DisableNotifications() { NotificationsEnabled = false; return Task.CompletedTask; }
        public Task EnableIndications() => Task.CompletedTask;
        public Task DisableIndications() => Task.CompletedTask;
        public Task<IEnumerable<IBleDescriptor>> DiscoverDescriptors(params Uuid[] uuids) => Task.FromResult(Enumerable.Empty<IBleDescriptor>());
    }
}
