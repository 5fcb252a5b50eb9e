/*
 * Keeps track of the scanner's state and of the devices found during a scan, and passes dispatcher
 * events on to subscribers. The constructor registers three listeners with the dispatcher.
 * StartScanning and StopScanning send commands through the command manager and update two flags:
 * _internalIsScanning changes before the command is sent and controls whether DeviceUpdateListener
 * accepts updates, while IsScanning changes only after a successful response. The found-device
 * list is used by the listener, ResetAsync and Dispose, which touch it inside _deviceUpdateLock,
 * and disposal drops device instances and event subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Central.Master;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Ble
{
    /// <summary>
    /// Implements IBleManager on top of command and event contracts; it never talks to the radio
    /// directly, only sends commands and reacts to dispatched events.
    /// </summary>
    internal class BleManager : IBleManager, IDisposable
    {
        #region Private Members

        private readonly ICommandManager _commandManager;
        private readonly IDispatcher _eventDispatcher;
        /// <summary>
        /// Guards lookups, additions and clearing of _foundDevices between the device update
        /// listener, ResetAsync and Dispose.
        /// </summary>
        private readonly object _deviceUpdateLock;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;
        private readonly ApiLogger _apiLogger;
        /// <summary>
        /// Not readonly because ReleaseNonConnectedDevices swaps in a new list instance rather than
        /// removing entries in place.
        /// </summary>
        private List<BleDevice> _foundDevices;
        /// <summary>
        /// Gates incoming device updates; it can differ from the public IsScanning while a start or
        /// stop command is still in flight.
        /// </summary>
        private bool _internalIsScanning;
        private bool _disposed;
        public BleManagerState State { get; private set; }
        public bool IsScanning { get; private set; }

        /// <summary>
        /// Returns the current list object itself, so later additions show up in it, but a new scan
        /// can replace it with a different instance.
        /// </summary>
        public IReadOnlyList<IBleDevice> FoundDevices => _foundDevices;

        #endregion Private Members

        #region Events
        public event EventHandler<BleManagerStateChangeEventArgs> StateChanged;
        public event EventHandler<DeviceUpdateEventArgs> DeviceUpdate;
        public event EventHandler<ScanStateChangedEventArgs> ScanStateChanged;
        #endregion Events

        #region Constructor / Destructor

        /// <summary>
        /// Creates a new instance of the <see cref="BleManager"/> class.
        /// </summary>
        /// <param name="commandManager">The command manager.</param>
        /// <param name="eventDispatcher">The event dispatcher.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <exception cref="System.ArgumentNullException">commandManager
        /// or
        /// eventDispatcher</exception>
        public BleManager(ICommandManager commandManager, IDispatcher eventDispatcher, ILoggerFactory loggerFactory)
        {
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));
            _eventDispatcher = eventDispatcher ?? throw new ArgumentNullException(nameof(eventDispatcher));
            // A missing logger factory is allowed and replaced by a null factory, unlike the two
            // required dependencies above.
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _logger = _loggerFactory.CreateLogger(typeof(BleManager).Name);
            _apiLogger = new ApiLogger(_logger);

            State = BleManagerState.Uninitialized;
            _foundDevices = new List<BleDevice>();

            _deviceUpdateLock = new object();

            // Each listener is keyed by event type, which is why Dispose unregisters by type
            // argument only.
            _eventDispatcher.RegisterManagerEventListener<BleManagerStateChangedEvent>(BleManagerEventStateChangedListener);
            _eventDispatcher.RegisterManagerEventListener<ScanStateChangedEvent>(ScanStateChangedListener);
            _eventDispatcher.RegisterManagerEventListener<DeviceUpdateEvent>(DeviceUpdateListener);

            _logger.Debug("BleManager created");
        }

        #endregion Constructor / Destructor

        #region IBleManager members

        /// <summary>
        /// Starts scanning for devices.
        /// </summary>
        /// <param name="duration">The length of scan.</param>
        /// <param name="scanType">Active or passive scan.</param>
        /// <param name="serviceIds">An optional list of service IDs.</param>
        /// <exception cref="CyveZo.XPlatform.Ble.Contracts.Exceptions.BleCommandException">StartScanning failed</exception>
        /// <exception cref="InvalidOperationException">Scan is already running</exception>
        /// <exception cref="Exception"></exception>
        /// <exception cref="BleCommandException"></exception>
        public async Task StartScanning(TimeSpan duration, ScanType scanType, params Uuid[] serviceIds)
        {
            _apiLogger.LogApiEntry(nameof(StartScanning),
                $"{duration.ToString()}, {scanType}");

            // IsScanning becomes true only after a successful start response, so this guards
            // against a second start after the first has finished.
            if (IsScanning)
                throw new InvalidOperationException("Scan is already running");

            // Release all devices that are not connected when we enter a new scan
            ReleaseNonConnectedDevices();

            // Null or empty serviceIds both end up as an empty array; for example StartScanning(d,
            // t) with no ids sends ServiceIds of length zero, never null.
            Uuid[] serviceUuidArray = new Uuid[0];
            if (serviceIds != null &&
                serviceIds.Length > 0)
            {
                serviceUuidArray = serviceIds
                    .ToArray();
            }

            StartScanCommand command = new StartScanCommand
            {
                Parameters =
                {
                    ScanType = scanType,
                    Timeout = duration,
                    ServiceIds = serviceUuidArray
                }
            };

            try
            {
                // Set before sending so that device updates arriving before the start response are
                // already accepted by DeviceUpdateListener.
                _internalIsScanning = true;

                var response = await _commandManager.SendAsync<StartScanResponse>(command)
                    .ConfigureAwait(false);

                // A reply that arrives but reports failure is thrown here and then caught by the
                // general handler below, so the caller gets a BleCommandException wrapping this
                // one.
                if (!response.IsSuccess())
                    throw new BleCommandException("StartScanning failed");

                IsScanning = true;

                _logger.Debug("Scan started!");
            }
            catch (TimeoutException)
            {
                _internalIsScanning = false;
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, including a transport error, leaves IsScanning false and the
                // gate closed.
                _internalIsScanning = false;

                _logger.Error(e, $"Error starting scan: {e.Message}");
                throw new BleCommandException($"Error starting scan: {e.Message}", e);
            }
        }

        /// <summary>
        /// Stops the scanning for devices.
        /// </summary>
        /// <exception cref="CyveZo.XPlatform.Ble.Contracts.Exceptions.BleCommandException">Error stopping scan: {e.Message}</exception>
        /// <exception cref="BleCommandException"></exception>
        public async Task StopScanning()
        {
            _apiLogger.LogApiEntry(nameof(StopScanning));

            // Calling this while not scanning does nothing and sends no command.
            if (IsScanning)
            {
                var command = new StopScanCommand();
                try
                {
                    // Immediately set internal variable to ensure that all incoming DeviceUpdates are ignored
                    _internalIsScanning = false;

                    // If this fails, IsScanning stays true while updates are already being
                    // ignored, so a later StopScanning call will send the stop command again.
                    var response = await _commandManager.SendAsync<StopScanResponse>(command)
                                                   .ConfigureAwait(false);

                    if (!response.IsSuccess())
                        throw new BleCommandException("StopScanning failed");

                    IsScanning = false;

                    _logger.Debug("Scan stopped!");
                }
                catch (TimeoutException)
                {
                    // Timeouts pass through unwrapped, matching StartScanning.
                    throw;
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Error stopping scan: {e.Message}");
                    throw new BleCommandException($"Error stopping scan: {e.Message}", e);
                }
            }
        }

        /// <summary>
        /// Resets manager to a default / initial state
        /// </summary>
        /// <returns></returns>
        public Task ResetAsync()
        {
            // Only local state is reset; no stop command is sent to the scanner, and the returned
            // task is already complete.
            _internalIsScanning = false;

            lock (_deviceUpdateLock)
            {
                CleanupDevices();
            }

            // State goes back to its constructor value until the next manager state event arrives.
            State = BleManagerState.Uninitialized;
            IsScanning = false;

            return Task.CompletedTask;
        }

        #endregion

        #region private members

        private Task BleManagerEventStateChangedListener(object sender, BleManagerStateChangedEvent args)
        {
            // The previous state passed to subscribers is the locally held value, not
            // args.OldState, which is only logged; the two can differ if an event was missed.
            var oldState = State;
            State = args.NewState;

            _logger.Debug($"Manager-State-Changed event received: {args.NewState} (was {args.OldState})");

            // The arguments are built by a factory delegate, so they are created through
            // EventHelpers rather than up front.
            return EventHelpers.InvokeAsyncEvent(_logger, this,
                nameof(StateChanged), StateChanged,
                () => new BleManagerStateChangeEventArgs(oldState, State));
        }

        private Task ScanStateChangedListener(object sender, ScanStateChangedEvent args)
        {
            _logger.Debug($"Scan-State-Changed event received: {args.State}");

            return EventHelpers.InvokeAsyncEvent(_logger, this, nameof(ScanStateChanged), ScanStateChanged,
                () => new ScanStateChangedEventArgs(args.State));
        }

        private async Task DeviceUpdateListener(object sender, DeviceUpdateEvent eventArgs)
        {            
            _logger.Debug($"DeviceUpdate received for: {eventArgs.DeviceId}, Added: {eventArgs.Added}");

            // Updates that arrive after StopScanning has cleared the flag, or outside any scan,
            // are dropped without touching the list.
            if (!_internalIsScanning)
            {
                _logger.Debug($"Scan is not running (is stopping). DeviceUpdate event ignored");
                return;
            }

            BleDevice device;
            // Only the list lookup and insertion happen under the lock; the DeviceUpdate event is
            // raised after it is released so subscribers do not run while holding it.
            lock (_deviceUpdateLock)
            {
                if (eventArgs.Added)
                {
                    if (_foundDevices.Exists(d => d.DeviceId == eventArgs.DeviceId))
                    {
                        // This shouldn't happen on central
                        _logger.Warn($"DeviceUpdateListener - New Device, but device is already known in Central - Treating as a DeviceUpdate instead: {eventArgs.DeviceId}");
                        device = _foundDevices.FirstOrDefault(d => d.DeviceId == eventArgs.DeviceId);
                        // The event args object is changed in place so subscribers receive Added =
                        // false for a device they already know.
                        eventArgs.Added = false;
                    }
                    else
                    {
                        device = new BleDevice(eventArgs.DeviceId, eventArgs.Rssi, eventArgs.SignalStrength, this,
                            _commandManager, _eventDispatcher, _loggerFactory);
                        _foundDevices.Add(device);
                    }
                }
                else
                {
                    // An update for an unknown id yields null here and no event is raised.
                    device = _foundDevices.FirstOrDefault(d => d.DeviceId == eventArgs.DeviceId);
                }
            }

            if (device != null)
            {                
                await EventHelpers.InvokeAsyncEvent(_logger, this,
                    nameof(DeviceUpdate), DeviceUpdate,
                    () => new DeviceUpdateEventArgs(device, eventArgs.Added))
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Disposes every device and empties the list; both callers hold _deviceUpdateLock around
        /// it.
        /// </summary>
        private void CleanupDevices()
        {
            foreach (var device in _foundDevices)
            {
                device.Dispose();
            }
            _foundDevices.Clear();
        }

        /// <summary>
        /// Keeps every device whose state is anything other than Disconnected; for example with A
        /// connected and B and C disconnected, the list becomes [A] and B and C are disposed.
        /// </summary>
        private void ReleaseNonConnectedDevices()
        {
            var devicesToKeep = _foundDevices
                .Where(d => d.State != DeviceState.Disconnected)
                .ToList();
            // Except is lazy, but it is bound to the old list object here, so swapping
            // _foundDevices on the next line does not change which devices get disposed.
            var devicesToRelease = _foundDevices.Except(devicesToKeep);
            _foundDevices = devicesToKeep;
            foreach (var device in devicesToRelease)
            {
                device.Dispose();
            }
        }

        #endregion

        #region IDisposable support

        protected virtual void Dispose(bool disposing)
        {
            // Runs its body only once; later calls, or calls with disposing false, do nothing.
            if (disposing && !_disposed)
            {
                // Clearing the handlers stops any further StateChanged or DeviceUpdate
                // notifications to existing subscribers.
                StateChanged = null;
                DeviceUpdate = null;
                // Closes the gate first so any device update still being dispatched is ignored
                // before the devices are disposed.
                _internalIsScanning = false;
                _eventDispatcher.UnregisterManagerEventListener<BleManagerStateChangedEvent>();
                _eventDispatcher.UnregisterManagerEventListener<DeviceUpdateEvent>();

                lock (_deviceUpdateLock)
                {
                    CleanupDevices();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Finalization is suppressed after the managed cleanup above has run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
