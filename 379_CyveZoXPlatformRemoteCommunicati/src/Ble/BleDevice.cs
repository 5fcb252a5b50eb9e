/*
 * Represents one remote BLE peripheral on the central side and turns each operation (connect,
 * disconnect, MTU negotiation, service discovery, forgetting services, packet length, RSSI and
 * name queries) into a command sent through the command manager. The success flag of each response
 * decides whether state changes and whether an exception is thrown. Device events from the
 * dispatcher reach private listeners registered in the constructor; these update cached fields
 * (state, name, MTU, signal strength) and raise the matching public events. Discovered services
 * live in a list that discovery and forgetting lock on, together with a flag for a completed full
 * discovery. Dispose unregisters every listener for the device id and disposes the services.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Central.Master;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;
using DeviceId = System.Guid;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Ble
{
    /// <summary>
    /// Equality and hashing use only DeviceId, so two instances built for the same id compare equal
    /// and land in the same hash bucket.
    /// </summary>
    internal class BleDevice : IBleDevice, IDisposable, IEquatable<BleDevice>
    {
        /// <summary>
        /// Carries every command to the remote side and is also handed to each BleService this
        /// device creates.
        /// </summary>
        readonly ICommandManager _commandManager;
        /// <summary>
        /// Used to register the per-device listeners and passed on to each BleService.
        /// </summary>
        readonly IDispatcher _eventDispatcher;

        readonly ILogger _logger;
        /// <summary>
        /// Wraps _logger to record entry into the public API methods.
        /// </summary>
        readonly ApiLogger _apiLogger;
        /// <summary>
        /// Kept so that new BleService instances can create their own loggers.
        /// </summary>
        readonly ILoggerFactory _loggerFactory;

        /// <summary>
        /// Services known so far, built up over discovery calls. Discovery, UpdateServices and
        /// ForgetServices lock on this list before reading or changing it or
        /// _allServicesDiscovered.
        /// </summary>
        private readonly List<BleService> _services;
        /// <summary>
        /// True only after a successful discovery that asked for all services. ForgetServices
        /// resets it on success.
        /// </summary>
        private bool _allServicesDiscovered;

        /// <summary>
        /// Last known RSSI, seeded from the constructor and overwritten only by a successful
        /// RequestRssiValue.
        /// </summary>
        private int _rssi;
        private SignalStrength _signalStrength;
        private bool _disposed;
        /// <summary>
        /// Set only by a successful GetName response. NameChangedListener writes _name but leaves
        /// this flag alone.
        /// </summary>
        private bool _nameCached;
        private string _name;

        public DeviceId DeviceId { get; }
        /// <summary>
        /// Stays 0, the int default, until a successful NegotiateMtu or an MtuSizeChanged event
        /// sets it.
        /// </summary>
        public int MtuSize { get; private set; }

        public IBleManager BleManager { get; }

        public int Rssi
        {
            get
            {
                // While connected, each read blocks on a fresh RSSI request, so exceptions surface
                // wrapped in AggregateException by Task.Wait. A failed request leaves the previous
                // _rssi in place. In any other state the cached value is returned without a
                // command.
                if (State == DeviceState.Connected)
                    RequestRssiValue().Wait();
                return _rssi;
            }
        }

        public SignalStrength SignalStrength
        {
            get => _signalStrength;
            private set => _signalStrength = value;
        }

        public DeviceState State { get; private set; }
        /// <summary>
        /// Exposes the live list rather than a copy, whereas DiscoverServices returns snapshot
        /// arrays.
        /// </summary>
        public IReadOnlyList<IBleService> Services => _services;
        public string Name
        {
            get
            {
                // Once a GetName request has succeeded, reads never touch the remote side again
                // unless TestClearNameCached resets the flag.
                if (_nameCached)
                    return _name;
                // Blocks on the request. On failure the flag stays false, so _name keeps its
                // previous value (null, or a name from NameChangedListener) and the next read
                // retries.
                RequestDeviceName().Wait();
                return _name;
            }
            private set => _name = value;
        }

        /// <summary>
        /// Reports true for every device; no command or state is consulted.
        /// </summary>
        public bool IsBonded => true;

        public event EventHandler<MtuSizeChangedEventArgs> MtuSizeChanged;
        public event EventHandler<SignalStrengthChangedEventArgs> SignalStrengthChanged;
        public event EventHandler<NameChangedEventArgs> NameChanged;
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event EventHandler<StateChangeEventArgs> StateChanged;
        public event EventHandler<ConnectionParametersUpdateEventArgs> ConnectionParameterUpdate;
        public event EventHandler<PacketLengthUpdateEventArgs> PacketLengthUpdate;

        /// <summary>
        /// bleManager, commandManager and eventDispatcher are mandatory, while a null loggerFactory
        /// falls back to NullLoggerFactory. The device starts Disconnected, with RSSI and signal
        /// strength taken from the arguments.
        /// </summary>
        public BleDevice(DeviceId deviceId, int rssi, SignalStrength signalStrength, IBleManager bleManager, ICommandManager commandManager, IDispatcher eventDispatcher, ILoggerFactory loggerFactory)
        {
            BleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));
            _eventDispatcher = eventDispatcher ?? throw new ArgumentNullException(nameof(eventDispatcher));
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();

            _logger = _loggerFactory.CreateLogger("BleDevice");
            _apiLogger = new ApiLogger(_logger);

            _services = new List<BleService>();

            DeviceId = deviceId;
            _rssi = rssi;
            _signalStrength = signalStrength;
            State = DeviceState.Disconnected;

            // Listeners are registered during construction, so events for this DeviceId are
            // handled from here on until Dispose unregisters them.
            RegisterListeners();

            _logger.Debug($"BleDevice with Id {DeviceId} created");
        }

        public async Task Connect(CancellationToken token)
        {
            // The token is only used to annotate this log entry.
            _apiLogger.LogApiEntry(nameof(Connect), DeviceId, token == CancellationToken.None ? null : " with token");

            // Only Disconnected may connect. Connecting or Connected throw before any state change
            // or command.
            if (State != DeviceState.Disconnected)
            {
                _logger.Error($"Trying to connect device {DeviceId} in State: {State}");
                throw new ConnectionException("Can only connect a non-connected and non-connecting device");
            }

            // StateChanged fires for Disconnected→Connecting before the command goes out, so
            // listeners then see either Connecting→Connected or Connecting→Disconnected.
            await ChangeState(DeviceState.Connecting).ConfigureAwait(false);

            ConnectResponse response;
            try
            {
                var fns = new ConnectCommand { DeviceId = DeviceId };
                response = await _commandManager.SendAsync<ConnectResponse>(fns).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                // A timeout is rethrown as is, without a state change here, so State stays
                // Connecting unless an incoming event moves it.
                throw;
            }
            catch (Exception ex)
            {
                // Any other send failure returns the device to Disconnected and wraps the original
                // exception in a ConnectionException.
                _logger.Error(ex, $"Error connecting device: {ex.Message}");
                await ChangeState(DeviceState.Disconnected).ConfigureAwait(false);
                throw new ConnectionException($"Error connecting device: {ex.Message}", ex);
            }

            // A response that arrives but reports failure also goes back to Disconnected before
            // throwing.
            if (!response.IsSuccess())
            {
                await ChangeState(DeviceState.Disconnected).ConfigureAwait(false);
                throw new ConnectionException($"Connect failed");
            }

            await ChangeState(DeviceState.Connected).ConfigureAwait(false);
        }

        public async Task Disconnect()
        {
            _apiLogger.LogApiEntry(nameof(Disconnect), DeviceId);

            // Connecting is rejected here; the message directs callers to cancel the connect
            // instead.
            if (State == DeviceState.Connecting)
            {
                _logger.Error($"Trying to disconnect device {DeviceId} in State: {State}");
                throw new ConnectionException("Cannot Disconnect connecting device. Use CancellationToken instead");
            }

            // In Disconnected the method returns without sending anything.
            if (State == DeviceState.Connected)
            {
                DisconnectResponse response;
                try
                {
                    var c = new DisconnectCommand { DeviceId = DeviceId };
                    response = await _commandManager.SendAsync<DisconnectResponse>(c).ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Error disconnecting device: {ex.Message}");
                    await ChangeState(DeviceState.Disconnected).ConfigureAwait(false);
                    throw new ConnectionException($"Error disconnecting device: {ex.Message}", ex);
                }

                // The old state is passed as Connected explicitly, so the event reports
                // Connected→Disconnected even if an incoming event changed State during the await.
                await ChangeState(DeviceState.Disconnected, DeviceState.Connected).ConfigureAwait(false);

                // State has already become Disconnected, and StateChanged has fired, before a
                // failed response throws.
                if (!response.IsSuccess())
                    throw new ConnectionException("Disconnect failed");
            }
        }

        /// <summary>
        /// Needs Connected state and returns the MTU stored after negotiation.
        /// </summary>
        public async Task<int> NegotiateMtu()
        {
            _apiLogger.LogApiEntry(nameof(NegotiateMtu), DeviceId);
            EnsureConnected(nameof(NegotiateMtu));

            // Captured only for the success log line.
            var oldMtuSize = MtuSize;

            NegotiateMtuSizeResponse response;
            try
            {
                var command = new NegotiateMtuSizeCommand { DeviceId = DeviceId };
                response = await Execute(async () =>
                {
                    // MtuSize is updated inside the delegate, so the new value is already stored
                    // when Execute completes.
                    var r = await _commandManager.SendAsync<NegotiateMtuSizeResponse>(command).ConfigureAwait(false);
                    if (r.IsSuccess())
                    {
                        var currentMtuSize = MtuSize;
                        MtuSize = r.MtuSize;
                        _logger.Debug($"NegotiateMtu success: MTU Size is now {MtuSize} (was {currentMtuSize}, initial {oldMtuSize}), DeviceId={DeviceId}");
                    }
                    return r;
                }).ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is TimeoutException) && !(ex is NotConnectedException))
            {
                // The filter lets TimeoutException and NotConnectedException pass unwrapped; all
                // other failures become BleCommandException with the original as inner exception.
                _logger.Error(ex, $"Error negotiating MTU size device: {ex.Message}");
                throw new BleCommandException($"Error negotiating MTU size device: {ex.Message}", ex);
            }

            if (!response.IsSuccess())
                throw new BleCommandException("NegotiateMtu failed");

            // Returns the property, not r.MtuSize, so an MtuSizeChanged event handled in between
            // would be reflected.
            return MtuSize;
        }

        /// <summary>
        /// With no uuids this asks for every service; otherwise only for the listed ones. Known
        /// services are served from the cache when possible, and results are always snapshot
        /// arrays.
        /// </summary>
        public async Task<IEnumerable<IBleService>> DiscoverServices(params Uuid[] uuids)
        {
            // A null params array is treated like an empty one, which means all services.
            uuids ??= Array.Empty<Uuid>();
            bool askingForAll = !uuids.Any();

            _apiLogger.LogApiEntryWithUuids(nameof(DiscoverServices), DeviceId, uuids);
            EnsureConnected(nameof(DiscoverServices));

            var desiredToBeFound = uuids;


            lock (_services)
            {
                // After a full discovery no command is sent; requested uuids the device lacks are
                // simply absent from the result.
                if (_allServicesDiscovered)
                {
                    _logger.Debug(@"All services previously discovered. Returning existing list!");
                    return askingForAll ? _services.ToArray() : _services.Where(s => uuids.Contains(s.Uuid)).ToArray();
                }
            }

            // If not asking for all, but still some of the services have been found,
            // the adjust the list!
            if (!askingForAll)
            {
                lock (_services)
                {
                    IEnumerable<Uuid> alreadyDiscovered = _services.Select(s => s.Uuid);
                    // Only uuids not yet known are requested. For example, a request for {A, B}
                    // while the list holds A sends only B; if both are known, the cached list is
                    // returned and no command is sent.
                    desiredToBeFound = uuids.Except(alreadyDiscovered).ToArray();
                    if (!desiredToBeFound.Any())
                    {
                        _logger.Debug(@"The requested services previously discovered. Returning existing list!");
                        return _services.Where(s => uuids.Contains(s.Uuid)).ToArray();
                    }
                }
            }

            DiscoverServicesResponse response;
            try
            {
                var command = new DiscoverServicesCommand
                {
                    DeviceId = DeviceId
                };
                // For a full discovery this is the empty array, which is what the command carries.
                command.Parameters.ServiceIds = desiredToBeFound;

                response = await Execute(async () =>
                {
                    var r = await _commandManager.SendAsync<DiscoverServicesResponse>(command).ConfigureAwait(false);
                    // UpdateServices runs inside the delegate, so the list is already updated when
                    // Execute returns.
                    if (r.IsSuccess())
                        UpdateServices(r, askingForAll);

                    return r;
                }).ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is TimeoutException) && !(ex is NotConnectedException))
            {
                _logger.Error(ex, $"Error discovering services for device: {ex.Message}");
                throw new BleCommandException($"Error discovering services for device: {ex.Message}", ex);
            }

            if (!response.IsSuccess())
                throw new BleCommandException("DiscoverServices failed");

            _logger.Debug("Returning the discovered services!");
            // Requested services missing from the response are just left out of the result; no
            // error is raised for them.
            lock (_services)
            {
                // Create new collection to avoid InvalidOperationException due to enumeration of modification
                return askingForAll ? _services.ToArray() : _services.Where(s => uuids.Contains(s.Uuid)).ToArray();
            }
        }

        /// <summary>
        /// Merges a response into the list without removing anything and keeps existing BleService
        /// instances. For example, a list {A, B} and a response {B, C} add only C, giving {A, B,
        /// C}.
        /// </summary>
        private void UpdateServices(DiscoverServicesResponse response, bool askingForAll)
        {
            lock (_services)
            {
                IEnumerable<Uuid> existing = _services.Select(s => s.Uuid);
                // Except also drops duplicate uuids within the response, so each uuid appears at
                // most once in the list.
                Uuid[] newServices = response.Services.Except(existing).ToArray();
                if (newServices.Any())
                {
                    // Each new service gets this device plus the shared command manager,
                    // dispatcher and logger factory.
                    var toAdd = newServices.Select(s => new BleService(s, this, _commandManager, _eventDispatcher, _loggerFactory));
                    _services.AddRange(toAdd);
                }

                // Only a discovery that asked for everything enables the full-discovery fast path.
                if (askingForAll)
                {
                    _logger.Debug(@"Marking all services as discovered!");
                    _allServicesDiscovered = true;
                }
            }
        }

        /// <summary>
        /// Does not check the connection state here. On success it empties the list and clears the
        /// full-discovery flag, so the next DiscoverServices sends a command again.
        /// </summary>
        public async Task ForgetServices()
        {
            _apiLogger.LogApiEntry(nameof(ForgetServices), DeviceId);

            try
            {
                var command = new ForgetServicesCommand { DeviceId = DeviceId };
                var response = await Execute(async () =>
                {
                    var r = await _commandManager.SendAsync<ForgetServicesResponse>(command).ConfigureAwait(false);
                    if (r.IsSuccess())
                    {
                        lock (_services)
                        {
                            _services.Clear();
                            _allServicesDiscovered = false;
                        }
                    }

                    return r;
                }).ConfigureAwait(false);

                // Thrown inside the try, so the filter below catches it and callers receive it
                // wrapped in a second BleCommandException.
                if (!response.IsSuccess())
                    throw new BleCommandException("ForgetServices failed");
            }
            catch (Exception ex) when (!(ex is TimeoutException) && !(ex is NotConnectedException))
            {
                _logger.Error(ex, $"Error forgetting services for device: {ex.Message}");
                throw new BleCommandException($"Error forgetting services for device: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Sends the requested length to the remote side; no local field changes from the response.
        /// </summary>
        public async Task UpdatePacketLength(int requestedLength)
        {
            _apiLogger.LogApiEntry(nameof(UpdatePacketLength), DeviceId);
            EnsureConnected(nameof(UpdatePacketLength));

            UpdatePacketLengthResponse response;
            try
            {
                var command = new UpdatePacketLengthCommand { DeviceId = DeviceId };
                command.Parameters.RequestedLength = requestedLength;

                response = await Execute(() => _commandManager.SendAsync<UpdatePacketLengthResponse>(command))
                            .ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is TimeoutException) && !(ex is NotConnectedException))
            {
                _logger.Error(ex, $"Error updating packet length for device: {ex.Message}");
                throw new BleCommandException($"Error updating packet length for device: {ex.Message}", ex);
            }

            if (!response.IsSuccess())
                throw new BleCommandException("UpdatePacketLength failed");
        }

        /// <summary>
        /// Neither method is async, so both throw NotSupportedException when called instead of
        /// returning a faulted task.
        /// </summary>
        public Task<IDeviceIdentity> PerformBonding(string passcode) => throw new NotSupportedException();
        public Task<ICoChannel> CreateCoChannel(int psm) => throw new NotSupportedException();

        private Task DisconnectedListener(object sender, global::CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice.DisconnectedEvent args)
        {
            // State is set directly and StateChanged is not raised here; only Disconnected fires,
            // carrying the reason from the event.
            State = DeviceState.Disconnected;

            _logger.Debug($"Disconnected event received (BleDevice Id {DeviceId})");

            return EventHelpers.InvokeAsyncEvent(_logger, this, nameof(Disconnected), Disconnected, () => new DisconnectedEventArgs(args.Reason));
        }

        private async Task StateChangedListener(object sender, StateChangedEvent args)
        {
            // Captured before the assignment so the raised event carries the real previous state.
            var oldState = State;

            // A transition from Connected back to Connecting is ignored
            if (oldState == DeviceState.Connected && args.NewState == DeviceState.Connecting)
            {
                _logger.Error($"State Changed event received: Trying to go from Connected to Connecting. Ignored! (BleDevice Id {DeviceId})");
                return;
            }

            // Every transition other than the ignored one is accepted as is, including repeats of
            // the current state.
            State = args.NewState;
            _logger.Debug($"State Changed event received: State is now {State} (was: {oldState}, received: {args.NewState}) (BleDevice Id {DeviceId})");

            await EventHelpers.InvokeAsyncEvent(_logger, this, nameof(StateChanged),
                StateChanged,
                () => new StateChangeEventArgs(oldState, State)).ConfigureAwait(false);
        }

        private Task NameChangedListener(object sender, global::CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice.NameChangedEvent args)
        {
            // Goes through the private setter, which writes _name but leaves _nameCached false, so
            // a later Name read can still request and overwrite the name.
            Name = args.DeviceName;
            _logger.Debug($"Name Changed event received: Name is now '{Name}' (BleDevice Id {DeviceId})");

            return EventHelpers.InvokeAsyncEvent(_logger, this, nameof(NameChanged), NameChanged,
                () => new NameChangedEventArgs(Name));
        }

        private Task MtuSizeChangedListener(object sender, global::CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice.MtuSizeChangedEvent args)
        {
            // Logged before the assignment so the line shows both the current and the received
            // MTU.
            _logger.Debug($"MTU-Size Changed event received: MTU Size is now (C: {MtuSize}, P: {args.OldMtuSize}), received: {args.MtuSize}) (BleDevice Id {DeviceId})");
            MtuSize = args.MtuSize;

            // The previous size in the event comes from the incoming event, not from the local
            // value it replaces.
            return EventHelpers.InvokeAsyncEvent(_logger, this, nameof(MtuSizeChanged), MtuSizeChanged,
                () => new MtuSizeChangedEventArgs(MtuSize, args.OldMtuSize));
        }

        private Task SignalStrengthChangedListener(object sender, global::CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice.SignalStrengthChangedEvent args)
        {
            // Only the signal strength category changes; _rssi is untouched.
            SignalStrength = args.SignalStrength;
            _logger.Debug($"SignalStrength Changed event received: SignalStrength is now '{SignalStrength}' (BleDevice Id {DeviceId})");

            return EventHelpers.InvokeAsyncEvent(_logger, this, nameof(SignalStrengthChanged), SignalStrengthChanged,
                () => new SignalStrengthChangedEventArgs(SignalStrength));
        }

        private Task PacketLengthUpdateListener(object sender, global::CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice.PacketLengthUpdateEvent args)
        {
            // Built once, so the factory passed below hands the same instance to the event.
            var e = new PacketLengthUpdateEventArgs(args.MaxRxOctets, args.MaxTxOctets);
            _logger.Debug($"Packet Length Update event received: Packet Length is now '{e}' (BleDevice Id {DeviceId})");

            return EventHelpers.InvokeAsyncEvent(_logger, this, nameof(PacketLengthUpdate), PacketLengthUpdate, () => e);
        }

        private Task ConnectionParameterUpdateListener(object sender, global::CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice.ConnectionParameterUpdateEvent args)
        {
            // Forwarded as is; this device keeps no copy of the connection parameters.
            var e = new ConnectionParametersUpdateEventArgs(args.MinConnectionIntervalMs, args.MaxConnectionIntervalMs, args.Latency, args.SupervisionTimeoutMs);
            _logger.Debug($"Connection Parameter Update event received: Packet Length is now '{e}' (BleDevice Id {DeviceId})");

            return EventHelpers.InvokeAsyncEvent(_logger, this, nameof(ConnectionParameterUpdate), ConnectionParameterUpdate, () => e);
        }

        /// <summary>
        /// Returns 0 when the response reports failure or when any exception other than a timeout
        /// or NotConnectedException is thrown; those two propagate to the caller.
        /// </summary>
        private async Task<int> RequestRssiValue()
        {
            _logger.Debug($"RequestRssiValue: requesting RSSI value for connected device: {DeviceId}");

            // Measures the round trip for the log lines only.
            var timer = Stopwatch.StartNew();
            try
            {
                var command = new GetRssiCommand { DeviceId = DeviceId };

                var response = await Execute(async () =>
                {
                    var r = await _commandManager.SendAsync<GetRssiResponse>(command).ConfigureAwait(false);
                    if (r.IsSuccess())
                    {
                        // Stored inside the delegate so the Rssi getter reads the new value right
                        // after its Wait returns.
                        _rssi = r.Rssi;
                        _logger.Debug($"RequestRssiValue result ({timer.Elapsed.TotalMilliseconds} ms) for connect device {DeviceId}: {_rssi}");
                    }

                    return r;
                }).ConfigureAwait(false);

                if (!response.IsSuccess())
                {
                    _logger.Error($"RequestRssiValue: Error getting RSSI value for connected device {DeviceId} ({timer.Elapsed.TotalMilliseconds} ms)");
                    return 0;
                }

                return response.Rssi;
            }
            catch (Exception ex) when (!(ex is TimeoutException) && !(ex is NotConnectedException))
            {
                _logger.Error(ex, $"Error getting name for RSSI value for connected device ({DeviceId}): {ex.Message}");
            }

            return 0;
        }

        /// <summary>
        /// Returns null when the response reports failure or on any exception other than a timeout
        /// or NotConnectedException. On success it fills _name and marks it cached.
        /// </summary>
        private async Task<string> RequestDeviceName()
        {
            _logger.Debug($"RequestDeviceName: requesting device name for {DeviceId}");

            var timer = Stopwatch.StartNew();
            try
            {
                var command = new GetNameCommand { DeviceId = DeviceId };

                var response = await Execute(async () =>
                {
                    var r = await _commandManager.SendAsync<GetNameResponse>(command).ConfigureAwait(false);
                    if (r.IsSuccess())
                    {
                        _name = r.Name;
                        _nameCached = true;
                        _logger.Debug($"RequestDeviceName result ({timer.Elapsed.TotalMilliseconds} ms) for {DeviceId}: {_name}");
                    }
                    return r;
                }).ConfigureAwait(false);

                if (!response.IsSuccess())
                {
                    _logger.Error($"RequestDeviceName: Error getting device name for device {DeviceId} ({timer.Elapsed.TotalMilliseconds} ms)");
                    return null;
                }

                return response.Name;
            }
            catch (Exception ex) when (!(ex is TimeoutException) && !(ex is NotConnectedException))
            {
                _logger.Error(ex, $"Error getting name for device ({DeviceId}): {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Subscribes the seven device listeners, all keyed by this DeviceId.
        /// </summary>
        private void RegisterListeners()
        {
            _eventDispatcher.RegisterDeviceEventListener(DeviceId, new EventListener<NameChangedEvent>(NameChangedListener));
            _eventDispatcher.RegisterDeviceEventListener(DeviceId, new EventListener<MtuSizeChangedEvent>(MtuSizeChangedListener));
            _eventDispatcher.RegisterDeviceEventListener(DeviceId, new EventListener<SignalStrengthChangedEvent>(SignalStrengthChangedListener));
            _eventDispatcher.RegisterDeviceEventListener(DeviceId, new EventListener<DisconnectedEvent>(DisconnectedListener));
            _eventDispatcher.RegisterDeviceEventListener(DeviceId, new EventListener<StateChangedEvent>(StateChangedListener));
            _eventDispatcher.RegisterDeviceEventListener(DeviceId, new EventListener<ConnectionParameterUpdateEvent>(ConnectionParameterUpdateListener));
            _eventDispatcher.RegisterDeviceEventListener(DeviceId, new EventListener<PacketLengthUpdateEvent>(PacketLengthUpdateListener));
        }

        private void UnregisterListeners()
        {
            // Removes every listener for this DeviceId in one call.
            _eventDispatcher.UnregisterAllDeviceEventListeners(DeviceId);
        }

        /// <summary>
        /// Sets State and then raises StateChanged. The reported old state defaults to the current
        /// State unless the caller supplies one.
        /// </summary>
        private Task ChangeState(DeviceState newState, DeviceState? oldDeviceState = null)
        {
            var oldState = oldDeviceState ?? State;
            State = newState;
            _logger.Debug($"ChangeState: DeviceId={DeviceId} {oldState} -> {newState}");
            return EventHelpers.InvokeAsyncEvent(_logger, this, nameof(StateChanged), StateChanged, () => new StateChangeEventArgs(oldState, State));
        }

        private void EnsureConnected(string text)
        {
            // The NotConnectedException thrown here passes through the catch filters of the
            // command methods unwrapped.
            if (State != DeviceState.Connected)
            {
                string m = $"Trying to call {text} on non-connected device {DeviceId} in State: {State}";
                _logger.Error(m);
                throw new NotConnectedException(m);
            }
        }

        /// <summary>
        /// CallerMemberName fills operation with the calling method's name, so NegotiateMtu
        /// produces the label "NegotiateMtu, Id=" followed by the DeviceId.
        /// </summary>
        private Task<T> Execute<T>(Func<Task<T>> task, [CallerMemberName] string operation = null) where T : RemoteCommunication.Domain.BaseClasses.ResponseBase
        {
            return BleDeviceCommandExecutor.ExecuteWithDisconnectHandling(this, _logger, $"{operation ?? string.Empty}, Id={DeviceId}", task);
        }

        // For unit testing only
        internal void TestClearNameCached()
        {
            // The next Name read will send a GetName command again.
            _nameCached = false;
        }

        #region RefEqualityComparer

        /// <summary>
        /// Two instances with the same DeviceId are equal whatever their other state.
        /// </summary>
        public bool Equals(BleDevice other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return DeviceId.Equals(other.DeviceId);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires an exact runtime type match, so a subclass instance never equals a
            // BleDevice even with the same DeviceId.
            if (obj.GetType() != GetType())
                return false;

            return Equals((BleDevice)obj);
        }
        /// <summary>
        /// Uses the same key as Equals, keeping hashing consistent with equality.
        /// </summary>
        public override int GetHashCode() => DeviceId.GetHashCode();
        /// <summary>
        /// Resolves to the static object.Equals, which treats two nulls as equal and one null as
        /// unequal before calling the overridden Equals.
        /// </summary>
        public static bool operator ==(BleDevice left, BleDevice right) => Equals(left, right);
        public static bool operator !=(BleDevice left, BleDevice right) => !Equals(left, right);

        #endregion

        public override string ToString()
        {
            return $"Device ID: {DeviceId}";
        }

        /// <summary>
        /// Runs at most once and only when disposing is true. It unregisters listeners, disposes
        /// each service and empties the list, but it neither changes State nor sends a disconnect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                UnregisterListeners();

                foreach (BleService bleService in _services)
                    bleService.Dispose();

                _services.Clear();

                _disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
