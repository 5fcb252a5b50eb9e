/*
 * Adapts a lower-level CPD BLE device to the cross-platform IBleDeviceEx contract. It forwards
 * properties such as MTU, RSSI and name, and re-raises the device's disconnect, MTU, packet-length
 * and connection-parameter events as this class's events. Connect asks the connection type
 * selector for a priority slot and passes it to ConnectEx. ConnectEx and
 * ConnectUsingDeviceIdentity share one pattern: record the slot, hook the caller's token to cancel
 * a pending connect, raise StateChanged, and give the slot back when the link did not come up.
 * Shared state is the wrapped device, which ConnectUsingDeviceIdentity can swap, plus the held
 * priority, the discovered service wrappers and the created channels; Dispose tears all of these
 * down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.Cpd.Authentication;
using CyveZo.Ratatosk.Communication.Cpd.Ble.Helpers;
using CyveZo.Ratatosk.Helpers;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.XPlatform.Ble.Contracts.Extended;
using CyveZo.XPlatform.Logging;
using Nibelung.CPD.Device;
using Nibelung.CPD.GATT;
using Nibelung.Domain;
using DeviceState = CyveZo.XPlatform.Ble.Contracts.DeviceState;
using DisconnectedEventArgs = CyveZo.XPlatform.Ble.Contracts.Events.DisconnectedEventArgs;
using MtuSizeChangedEventArgs = CyveZo.XPlatform.Ble.Contracts.Events.MtuSizeChangedEventArgs;
using PacketLengthUpdateEventArgs = CyveZo.XPlatform.Ble.Contracts.Events.PacketLengthUpdateEventArgs;
using Uuid = CyveZo.XPlatform.Ble.Contracts.Uuid;
using IBleDevice = Nibelung.CPD.Device.IBleDevice;
using DeviceIdentity = Nibelung.CPD.Device.DeviceIdentity;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble
{
    using SignalStrength = CyveZo.XPlatform.Ble.Contracts.SignalStrength;

    public class CpdBleDevice : IBleDeviceEx, IDisposable
    {
        /// <summary>
        /// RSSI thresholds in dBm: -69 and above is Strong, -79 to -70 is Medium, anything below
        /// -79 is Weak; e.g. -75 fails the first check and passes the second, giving Medium.
        /// </summary>
        private const int BleRssiMediumThreshold = -79;
        private const int BleRssiStrongThreshold = -69;


        /// <summary>
        /// Hands out and takes back priority slots; Connect throws when it has none left to give.
        /// </summary>
        private readonly IConnectionTypeSelector _connectionTypeSelector;

        private readonly ILogger _logger;
        private readonly ILoggerFactory _loggerFactory;
        private readonly List<CpdBleService> _services;
        /// <summary>
        /// Priority taken by the latest connect attempt, or null when no slot is held;
        /// FreeUpConnectionType resets it so a slot goes back at most once.
        /// </summary>
        private bool? _priorityInUse;
        /// <summary>
        /// Registration of the caller's token for the connect in progress; it is disposed in
        /// finally so a later cancel cannot abort an established link.
        /// </summary>
        private CancellationTokenRegistration? _registeredConnectToken;

        /// <summary>
        /// Prefers the identity cached at construction or by PerformBonding, falling back to the
        /// security manager's current identity.
        /// </summary>
        internal DeviceIdentity DeviceIdentity => _deviceIdentity ?? _bleDevice.SecurityManager.DeviceIdentity;
        /// <summary>
        /// Not readonly: ConnectUsingDeviceIdentity replaces it with the newly connected device and
        /// Dispose sets it to null.
        /// </summary>
        private IBleDevice _bleDevice;
        private DeviceIdentity _deviceIdentity;

        public CpdBleDevice(IBleManager bleManager, IBleDevice device, Guid deviceId, ILoggerFactory loggerFactory) :
            this(bleManager, null, device, deviceId, loggerFactory)
        {
        }

        /// <summary>
        /// Channels from CreateCoChannel, kept so Disconnect and Dispose can dispose them.
        /// </summary>
        private readonly List<CpdCoChannel> _cpdCoChannels = new List<CpdCoChannel>();

        /// <summary>
        ///     Construct Helper for IBleDevice implementation
        /// </summary>
        /// <param name="bleManager">Ble central instance</param>
        /// <param name="connectionTypeSelector">Delegate to select ble priority</param>
        /// <param name="device">Nibelung Ble Device</param>
        /// <param name="deviceId">The DeviceID as found in an advertising</param>
        /// <param name="loggerFactory">Ble Logging factory</param>
        public CpdBleDevice(IBleManager bleManager, IConnectionTypeSelector connectionTypeSelector, IBleDevice device,
            Guid deviceId, ILoggerFactory loggerFactory)
		{
            BleManager = bleManager;
            // With no selector given, a default one is used, so _connectionTypeSelector is never
            // null.
            _connectionTypeSelector = connectionTypeSelector ?? new DefaultCpdConnectionTypeSelector();

            _bleDevice = device ?? throw new ArgumentNullException(nameof(device));
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            DeviceId = deviceId;
            _logger = _loggerFactory.CreateLogger(nameof(CpdBleDevice));
            _services = new List<CpdBleService>();
            // These four subscriptions are mirrored by the unsubscriptions in
            // ConnectUsingDeviceIdentity and Dispose; a handler added here must be added there
            // too.
            _bleDevice.OnConnectionParametersUpdateRequested += OnConnectionParametersUpdateRequested;
            _bleDevice.OnDisconnect += OnDisconnect;
            _bleDevice.OnMtuSizeChanged += OnMtuSizeChanged;
            _bleDevice.OnPacketLengthUpdate += OnPacketLengthUpdate;
            // Uses a null-conditional read here, so a device without a security manager at
            // construction leaves the cached identity null.
            _deviceIdentity = _bleDevice.SecurityManager?.DeviceIdentity;
        }

        public virtual IBleDevice NibelungBleDevice => _bleDevice;

        /// <summary>
        ///     DeviceID for managing device
        /// </summary>
        public Guid DeviceId { get; }

        /// <summary>
        ///     Ble central management object
        /// </summary>
        public IBleManager BleManager { get; }

        /// <summary>
        ///     MTU for GATT calls
        /// </summary>
        public int MtuSize => _bleDevice.MtuSize;

        /// <summary>
        ///     Current Rssi
        /// </summary>
        public int Rssi => _bleDevice.RSSI;

        /// <summary>
        ///     Signal classification according to Rssi
        /// </summary>
        public SignalStrength SignalStrength
        {
            // Reads Rssi once so both threshold comparisons use the same sample.
            get
            {
                int rssi = Rssi;
                if (rssi >= BleRssiStrongThreshold)
                {
                    return SignalStrength.Strong;
                }

                if (rssi >= BleRssiMediumThreshold)
                {
                    return SignalStrength.Medium;
                }

                return SignalStrength.Weak;
            }
        }

        /// <summary>
        ///     Advertised name
        /// </summary>
        public string Name
        {
            get
            {
                CpdLogHelper.LogApiCall(_logger, "Name");
                // The result is always wrapped in angle brackets, and becomes "<N/A>" when any
                // link in the advertising-data chain or the name itself is null.
                return "<" + (_bleDevice?.AdData?.DataTypes?.GetUnconnectedName() ?? "N/A") + ">";
            }
        }

        /// <summary>
        ///     Tech state of device (i.e. in connecting, connected etc)
        ///     Update with OnConnect and OnDisconnect
        /// </summary>
        public virtual DeviceState State => _bleDevice.IsConnected ? DeviceState.Connected : DeviceState.Disconnected;

        /// <summary>
        ///     Returns discovered (not all) services, from GATT table
        /// </summary>
        public IReadOnlyList<IBleService> Services => _services;

        public bool IsBonded => _bleDevice.SecurityManager.IsBonded;

        /// <summary>
        ///     Disconnect event
        /// </summary>
        public event EventHandler<DisconnectedEventArgs> Disconnected;

        public event EventHandler<MtuSizeChangedEventArgs> MtuSizeChanged;

        public event EventHandler<SignalStrengthChangedEventArgs> SignalStrengthChanged;

        /// <summary>
        /// Named changed
        /// </summary>
        public event EventHandler<NameChangedEventArgs> NameChanged;

        /// <summary>
        ///     State changed event due to connect or disconnect
        /// </summary>
        public event EventHandler<StateChangeEventArgs> StateChanged;

        public event EventHandler<PacketLengthUpdateEventArgs> PacketLengthUpdate;
        public event EventHandler<ConnectionParametersUpdateEventArgs> ConnectionParameterUpdate;

        /// <summary>
        ///     Simple connect function. Uses the _connectionTypeSelector for managing connection to high performance
        ///     await subscribe event for secured connections (as ConnectionType_1 may not be available)
        /// </summary>
        /// <param name="token">Cancelation token</param>
        /// <returns></returns>
        public Task Connect(CancellationToken token)
        {
            CpdLogHelper.LogApiCall(_logger, "Connect");

            // The selector returns null when no slot is free, true for a high-priority slot and
            // false for a normal one.
            bool?
                high = _connectionTypeSelector
                    .GetNextConnectionPriority();
            if (!high.HasValue)
            {
                throw new InvalidOperationException("Can only open 5 connections");
            }

            bool h = high.Value;
            // High priority asks for a 10–20 interval, normal for 30–40, both with latency 4 and a
            // 2000 ms supervision timeout; e.g. a false from the selector leads to ConnectEx(30,
            // 40, 4, false, 2 s).
            ushort minConnectionInterval = h ? (ushort)10 : (ushort)30;
            ushort maxConnectionInterval = h ? (ushort)20 : (ushort)40;
            return ConnectEx(minConnectionInterval, maxConnectionInterval, 4, h, TimeSpan.FromMilliseconds(2000), token);
        }

        /// <summary>
        ///     Ex connection to device, follow it with .Await subscribe for security connection (for example CS)
        /// </summary>
        /// <param name="minConnectionInterval"></param>
        /// <param name="maxConnectionInterval"></param>
        /// <param name="connectionLatency"></param>
        /// <param name="highPriority"></param>
        /// <param name="supervisionTimeout">Up to 65535 ms</param>
        /// <param name="token"></param>
        public async Task ConnectEx(ushort minConnectionInterval, ushort maxConnectionInterval, ushort connectionLatency, bool highPriority, TimeSpan supervisionTimeout, CancellationToken token)
        {
            CpdLogHelper.LogApiCall(_logger, $"ConnectEx({minConnectionInterval}, {maxConnectionInterval}, {connectionLatency}, {highPriority}, {supervisionTimeout})");
            // The timeout travels to the device as a ushort in milliseconds, so anything above
            // 65535 ms is rejected here instead of wrapping; e.g. 70 s throws.
            if (supervisionTimeout.TotalMilliseconds > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(supervisionTimeout));
            }

            // Set before connecting so the finally block can return the slot if the attempt fails.
            _priorityInUse = highPriority;
            // Drops any registration left from an earlier attempt before hooking the new token;
            // cancelling calls TryCancelConnect.
            _registeredConnectToken?.Dispose();
            _registeredConnectToken = token.Register(TryCancelConnect);
            // The security manager's identity is cleared before the fresh link is made.
            _bleDevice.SecurityManager.ClearIdentity();
            try
            {
                await _bleDevice.ConnectAsync(minConnectionInterval, maxConnectionInterval, connectionLatency, highPriority,
                    (ushort)supervisionTimeout.TotalMilliseconds).ConfigureAwait(false);
                // StateChanged is raised only once ConnectAsync has completed.
                await NotifyStateChanged(DeviceState.Connected).ConfigureAwait(false);

            }
            catch (Exception e)
            {
                // Any failure, including one caused by cancellation through TryCancelConnect, is
                // logged, reported as Disconnected and rethrown as ConnectionException with the
                // original as inner exception.
                _logger.Error(e, $"Error connecting device: {e.Message}");
                await NotifyStateChanged(DeviceState.Disconnected).ConfigureAwait(false);
                throw new ConnectionException($"Error connecting device: {e.Message}", e);
            }
            finally
            {
                _registeredConnectToken?.Dispose();
                _registeredConnectToken = null;
                // The slot is released only when the link is down; after a successful connect it
                // stays held until Disconnect or OnDisconnect returns it.
                if (!_bleDevice.IsConnected)
                {
                    FreeUpConnectionType();
                }
            }
        }

        public async Task ConnectUsingDeviceIdentity(DeviceIdentity deviceIdentity, ushort minConnectionInterval, ushort maxConnectionInterval, ushort connectionLatency, bool highPriority,
            TimeSpan supervisionTimeout, CancellationToken token)
        {
            CpdLogHelper.LogApiCall(_logger, $"{nameof(ConnectUsingDeviceIdentity)}({minConnectionInterval}, {maxConnectionInterval}, {connectionLatency}, {highPriority}, {supervisionTimeout})");
            if (supervisionTimeout.TotalMilliseconds > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(supervisionTimeout));
            }

            _priorityInUse = highPriority;
            _registeredConnectToken?.Dispose();
            _registeredConnectToken = token.Register(TryCancelConnect);
            try
            {
                // ConnectToDeviceIdentity is synchronous and returns a new device object, so it
                // runs on the thread pool; the token passed to Task.Run only stops it from
                // starting, while the registered TryCancelConnect targets the current device.
                IBleDevice newDevice = await Task.Run(() =>
                    _bleDevice.CpDevice.ConnectToDeviceIdentity(deviceIdentity, 
                        minConnectionInterval, 
                        maxConnectionInterval, 
                        connectionLatency,
                        highPriority, 
                        (ushort)supervisionTimeout.TotalMilliseconds,
                        null,
                        true), token).ConfigureAwait(false);
                // Handlers move from the old device object to the new one, so events keep arriving
                // and the old object no longer calls into this instance.
                _bleDevice.OnConnectionParametersUpdateRequested -= OnConnectionParametersUpdateRequested;
                _bleDevice.OnDisconnect -= OnDisconnect;
                _bleDevice.OnMtuSizeChanged -= OnMtuSizeChanged;
                _bleDevice.OnPacketLengthUpdate -= OnPacketLengthUpdate;
                _bleDevice = newDevice;
                _bleDevice.OnConnectionParametersUpdateRequested += OnConnectionParametersUpdateRequested;
                _bleDevice.OnDisconnect += OnDisconnect;
                _bleDevice.OnMtuSizeChanged += OnMtuSizeChanged;
                _bleDevice.OnPacketLengthUpdate += OnPacketLengthUpdate;
                // The existing service wrappers were built on the old device object, so they are
                // dropped and DiscoverServices has to run again.
                _services.Clear();
                await NotifyStateChanged(DeviceState.Connected).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error connecting device: {e.Message}");
                await NotifyStateChanged(DeviceState.Disconnected).ConfigureAwait(false);
                throw new ConnectionException($"Error connecting device: {e.Message}", e);
            }
            finally
            {
                _registeredConnectToken?.Dispose();
                _registeredConnectToken = null;
                // After a successful swap this checks the new device; after a failure it checks
                // the original one.
                if (!_bleDevice.IsConnected)
                {
                    FreeUpConnectionType();
                }
            }
        }

        /// <summary>
        ///     OnDisconnect is followed by a disconnect callback when done
        /// </summary>
        /// <returns></returns>
        public virtual async Task Disconnect()
        {
            CpdLogHelper.LogApiCall(_logger, "Disconnect");

            // Returns after logging instead of throwing when the device is not connected, so
            // calling Disconnect twice is harmless.
            if (State != DeviceState.Connected)
            {
                _logger.Error($"Trying to disconnect device {DeviceId} in State: {State}");
                return;
            }

            if (!_bleDevice.IsConnected)
            {
                _logger.Error($"Trying to disconnect device {DeviceId} that is disconnected but marked as in Connected state");
                return;
            }

            try
            {
                await _bleDevice.DisconnectAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error in Disconnect: {e.Message}");
                throw new ConnectionException($"Error disconnecting device: {e.Message}", e);
            }
            finally
            {
                // Runs even when DisconnectAsync throws: channels are disposed, the slot is
                // returned and StateChanged reports Disconnected before the ConnectionException
                // propagates.
                FreeUpCpdCoChannels();
                FreeUpConnectionType();
                await NotifyStateChanged(DeviceState.Disconnected).ConfigureAwait(false);
            }
        }

        public virtual async Task<int> NegotiateMtu()
        {
            CpdLogHelper.LogApiCall(_logger, "NegotiateMtu");

            try
            {
                // Returns the MTU the device reports; subscribers to MtuSizeChanged hear of a
                // change only through OnMtuSizeChanged.
                return await _bleDevice.NegotiateMTUAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error in NegotiateMtu: {e.Message}");
                throw;
            }
        }

        public async Task<IEnumerable<IBleService>> DiscoverServices(params Uuid[] uuids)
        {
            CpdLogHelper.LogApiCall(_logger, "DiscoverServices");

            try
            {
                // Converts the requested UUIDs to the device library's type; an empty parameter
                // list means all services are discovered.
                global::Nibelung.Domain.Uuid[] cpdUuids = uuids.Select(uuid => uuid.GetAsNibelungUuid()).ToArray();
                ServiceCollection services;
                if (cpdUuids.Any())
                {
                    services = await _bleDevice.DiscoverServicesAsync(cpdUuids).ConfigureAwait(false);
                }
                else
                {
                    services = await _bleDevice.DiscoverServicesAsync().ConfigureAwait(false);
                }

                var pendingDiscoveryServices = new List<CpdBleService>();
                foreach (IService service in services)
                {
                    Uuid serviceUuid = service.Uuid.GetAsXPlatformUuid();
                    // Filters again on the cross-platform UUIDs; with no UUIDs requested, every
                    // returned service passes.
                    if (!uuids.Any() || uuids.Contains(serviceUuid))
                    {
                        // Services already wrapped are skipped, so repeated discovery keeps the
                        // existing wrappers and adds no duplicates.
                        if (!_services.Exists(s => s.Uuid == serviceUuid))
                        {
                            var cpdService = new CpdBleService(service, this, _loggerFactory);
                            pendingDiscoveryServices.Add(cpdService);
                        }
                    }
                }

                // New wrappers are collected first and appended only after the loop, so an
                // exception part way leaves _services unchanged.
                _services.AddRange(pendingDiscoveryServices);
                if (cpdUuids.Any())
                {
                    // Returns a deferred Where over the live list, so it includes matches from
                    // earlier discoveries and reflects later changes when it is enumerated.
                    return _services.Where(s => uuids.Contains(s.Uuid));
                }

                return _services;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error discovering services: {e.Message}");
                throw;
            }
        }

        public async Task ForgetServices()
        {
            CpdLogHelper.LogApiCall(_logger, "ForgetServices");

            try
            {
                // Yields so the caller gets control back before the synchronous forget and clear
                // run.
                await Task.Yield();
                _bleDevice.ForgetServices();
                _services.Clear();
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error Forgetting services: {e.Message}");
                throw;
            }
        }

        public async Task UpdatePacketLength(int requestedLength)
        {
            CpdLogHelper.LogApiCall(_logger, "UpdatePacketLength");
            try
            {
                await _bleDevice.UpdatePacketLengthAsync(requestedLength).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error in UpdatePacketLength: {e.Message}");
                throw;
            }
        }

        public Task<ICoChannel> CreateCoChannel(int psm)
        {
            CpdLogHelper.LogApiCall(_logger, "CreateCoChannel");
            try
            {
                // The channel is built synchronously with the given psm and tracked so it is
                // disposed on Disconnect or Dispose.
                var coChannel = new CpdCoChannel(this, _bleDevice, psm);
                _cpdCoChannels.Add(coChannel);
                return Task.FromResult<ICoChannel>(coChannel);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error creating CoChannel: {e.Message}");
                throw;
            }
        }

        public Task<IDeviceIdentity> PerformBonding(string passcode)
        {
            CpdLogHelper.LogApiCall(_logger, "PerformBonding");

            // An encrypted link counts as already bonded: the current identity is cached and
            // returned without running bonding.
            if (_bleDevice.SecurityManager.IsEncrypted)
            {
                _logger.Debug("Ble bonding skipped as nodes are already bonded");
                var identity = new CpdDeviceIdentity(_bleDevice.SecurityManager.DeviceIdentity);
                _deviceIdentity = _bleDevice.SecurityManager.DeviceIdentity;
                return Task.FromResult<IDeviceIdentity>(identity);
            }

            try
            {
                _bleDevice.SecurityManager.UseSecureConnections = false;
                // Bonding runs with UseSecureConnections set to false; the resulting identity is
                // cached so DeviceIdentity keeps returning it.
                _deviceIdentity = _bleDevice.SecurityManager.PerformBonding(passcode);
                return Task.FromResult<IDeviceIdentity>(new CpdDeviceIdentity(_deviceIdentity));

            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error performing bonding: {e.Message}");
                throw;
            }
        }

        public void Dispose()
        {
            // Only the managed cleanup path exists; SuppressFinalize follows the standard dispose
            // pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Notify state change
        /// </summary>
        /// <param name="newState"></param>
        private Task NotifyStateChanged(DeviceState newState)
        {
            // The old state is taken as the opposite of newState, not read from stored state,
            // while the new state in the arguments is the live State; e.g.
            // NotifyStateChanged(Disconnected) reports Connected → current State.
            DeviceState oldState = newState == DeviceState.Connected ? DeviceState.Disconnected : DeviceState.Connected;
            _logger.Debug($"ChangeState: {oldState} -> {newState}");
            return EventHelpers.AsyncInvokeUserEvent(_logger, this, nameof(StateChanged), StateChanged, () => new StateChangeEventArgs(oldState, State));
        }

        private void FreeUpCpdCoChannels()
        {
            // Disposes every tracked channel and then empties the list; called from both
            // Disconnect and Dispose.
            foreach (var coChannel in _cpdCoChannels)
            {
                coChannel.Dispose();
            }

            _cpdCoChannels.Clear();
        }

        private void FreeUpConnectionType()
        {
            // Null means no slot is held or it was already returned, so a second call, for example
            // from OnDisconnect after Disconnect, does nothing.
            if (_priorityInUse == null)
            {
                return;
            }

            bool highPriorityinUse = _priorityInUse.Value;

            // Cleared before the selector is called so the same slot is never freed twice.
            _priorityInUse = null;
            _connectionTypeSelector.FreeConnectionPriority(highPriorityinUse);
        }

        private void TryCancelConnect()
        {
            try
            {
                // Only a connection that is still pending is cancelled; errors are logged at debug
                // level and swallowed because this runs as a token callback.
                if (!_bleDevice.IsConnected)
                {
                    _bleDevice.CancelConnection();
                }
            }
            catch (Exception e)
            {
                _logger.Debug(e, $"TryCancelConnect() failed: {e.Message}");
            }
        }

        public override string ToString()
        {
            // Falls back to the address when the name is null or empty; SignalStrength is padded
            // to 14 characters and RSSI to 3.
            string shownName = string.IsNullOrEmpty(Name) ? $"<{_bleDevice.Address}>" : Name;
            return
                $"{_bleDevice.Address}, SignalStrength: {SignalStrength,14}, RSSI: {Rssi,3}, Id: {DeviceId}, Name: '{shownName}'";
        }

        private void Dispose(bool disposing)
        {
            // With disposing false there is nothing to release, because only managed objects are
            // held.
            if (!disposing)
            {
                return;
            }

            // Service wrappers are disposed here, then the channels, before the device itself.
            foreach (CpdBleService service in _services)
            {
                service.Dispose();
            }

            _services.Clear();
            FreeUpCpdCoChannels();
            if (_bleDevice != null)
            {
                _bleDevice.OnConnectionParametersUpdateRequested -= OnConnectionParametersUpdateRequested;
                _bleDevice.OnDisconnect -= OnDisconnect;
                _bleDevice.OnMtuSizeChanged -= OnMtuSizeChanged;
                _bleDevice.OnPacketLengthUpdate -= OnPacketLengthUpdate;
            }

            // Clearing the events drops the references to all subscribers.
            Disconnected = null;
            MtuSizeChanged = null;
            SignalStrengthChanged = null;
            NameChanged = null;
            StateChanged = null;
            PacketLengthUpdate = null;
            ConnectionParameterUpdate = null;
            ((IDisposable)_bleDevice)?.Dispose();
            // After this line any member that reads _bleDevice throws NullReferenceException.
            _bleDevice = null;
        }

        #region EventHandlers

        private void OnPacketLengthUpdate(object sender, global::Nibelung.CPD.Device.PacketLengthUpdateEventArgs e)
        {
            _logger.Debug($"{nameof(OnPacketLengthUpdate)} event received: {e}");
            // Re-raised as PacketLengthUpdate carrying the maximum receive and transmit octets.
            EventHelpers.InvokeUserEvent(_logger, this, nameof(PacketLengthUpdate), PacketLengthUpdate, () => new PacketLengthUpdateEventArgs(e.MaxRxOctets, e.MaxTxOctets));
        }

        private void OnMtuSizeChanged(object sender, global::Nibelung.CPD.Device.MtuSizeChangedEventArgs e)
        {
            _logger.Debug($"{nameof(OnMtuSizeChanged)} event received: {e}");
            // Re-raised as MtuSizeChanged carrying the new and the previous MTU.
            EventHelpers.InvokeUserEvent(_logger, this, nameof(MtuSizeChanged), MtuSizeChanged, () => new MtuSizeChangedEventArgs(e.MtuSize, e.OldMtuSize));
        }

        private void OnDisconnect(object sender, global::Nibelung.CPD.Device.DisconnectEventArgs e)
        {
            _logger.Debug($"Device {DeviceId} disconnected. Reason: {e.Reason}");
            // Order is Disconnected first, then slot release, then StateChanged; Wait blocks the
            // device's event thread until the async StateChanged handlers finish.
            EventHelpers.InvokeUserEvent(_logger, this, nameof(Disconnected), Disconnected, () => new DisconnectedEventArgs(e.Reason));
            FreeUpConnectionType();
            NotifyStateChanged(DeviceState.Disconnected).Wait();
        }

        private void OnConnectionParametersUpdateRequested(object sender, global::Nibelung.CPD.Device.ConnectionUpdateParametersEventArgs e)
        {
            _logger.Debug($"OnConnectionParametersUpdateRequested event received: {e}");

            // The arguments are built once, outside the lambda, so the same object can be read
            // after the handlers have set CancelUpdate.
            var eventArgs = new ConnectionParametersUpdateEventArgs(e.MinConnectionIntervalMs, e.MaxConnectionIntervalMs,
                e.Latency, e.SupervisionTimeoutMs);

            bool hasHandler = EventHelpers.InvokeUserEvent(_logger, this,
                nameof(ConnectionParameterUpdate), ConnectionParameterUpdate, () => eventArgs);
            // A handler's CancelUpdate is copied back to the device's event only when a handler
            // ran; otherwise e.CancelUpdate keeps whatever value the device gave it.
            if (hasHandler)
            {
                _logger.Debug(
                    $"ConnectionParameterUpdate user handler returned: CancelUpdate = {eventArgs.CancelUpdate}");
                e.CancelUpdate = eventArgs.CancelUpdate;
            }
            else
            {
                _logger.Debug("ConnectionParameterUpdate does not have a user handler. Ignored!");
            }
        }

        #endregion EventHandlers

        #region Equality

        protected bool Equals(CpdBleDevice other)
        {
            // Equality rests on DeviceId alone, so two wrappers with the same id are equal even
            // when they hold different device objects.
            return DeviceId.Equals(other.DeviceId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact runtime type match, so a subclass instance never equals a base
            // instance with the same DeviceId.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((CpdBleDevice)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same DeviceId that Equals compares, so equal devices always share a hash
            // code.
            return DeviceId.GetHashCode();
        }

        #endregion Equality
    }
}
