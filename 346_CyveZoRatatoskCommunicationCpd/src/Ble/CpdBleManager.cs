using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nibelung.CPD;
using Nibelung.CPD.Device;
using Nibelung.CPD.Exceptions;
using Nibelung.Domain;
using Nibelung.Domain.DataTypes;
using CyveZo.Ratatosk.Communication.Cpd.Authentication;
using CyveZo.Ratatosk.Communication.Cpd.Ble.Helpers;
using CyveZo.Ratatosk.Communication.Cpd.Exceptions;
using CyveZo.Ratatosk.Helpers;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.Logging;
using ICPDevice = Nibelung.CPD.ICPDevice;
using IBleDevice = Nibelung.CPD.Device.IBleDevice;
using Uuid = Nibelung.Domain.Uuid;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble
{
    /// <summary>
    ///     This is the NoahLink specific implementation of IBleManager using CPD.
    /// </summary>
    public class CpdBleManager : IBleManager, IDisposable
    {
        #region Private members

        /// <summary>
        /// Keyed by ActualAddress. Compound changes are made under _deviceUpdateLock even though
        /// the dictionary is concurrent, so that check-then-add and copy-then-clear stay atomic.
        /// </summary>
        private readonly ConcurrentDictionary<Address, CpdBleDevice> _devices;
        private readonly object _deviceUpdateLock;
        private readonly ILogger _logger;
        private readonly ILoggerFactory _loggerFactory;
        private Func<IBleDevice, bool> _detectionFilter;

        /// <summary>
        /// Null until the first StartScanning; an empty set means no service filter.
        /// </summary>
        private HashSet<Uuid> _deviceFilterList;

        #endregion

        #region Constructors (used to create the ICPDevice instance used by this class)

        /// <summary>
        ///     This constructor takes the path to the NoahLink device to use.
        /// </summary>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <param name="devicePath">The path of the NoahLink device to use.</param>
        public CpdBleManager(ILoggerFactory loggerFactory, string devicePath)
            : this(FindDeviceFromDevicePath(devicePath), loggerFactory)
        {
        }

        /// <summary>
        ///     This constructor takes the path to the NoahLink device to use.
        /// </summary>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <param name="devicePath">The path of the NoahLink device to use.</param>
        /// <param name="detectionFilter">A filter method to block undesireable devices.</param>
        public CpdBleManager(ILoggerFactory loggerFactory, string devicePath,
            Func<IBleDevice, bool> detectionFilter)
            : this(FindDeviceFromDevicePath(devicePath), loggerFactory, detectionFilter)
        {
        }

        /// <summary>
        ///     This constructor takes directly the DevicePath to use and let a CPDevice
        ///     deal with it.
        /// </summary>
        /// <param name="device">
        ///     The device to instantiate the CPDevice from.
        /// </param>
        /// <param name="loggerFactory">The logger factory.</param>
        public CpdBleManager(IEnumeratedDevice device, ILoggerFactory loggerFactory)
            : this(device, loggerFactory, null)
        {
        }

        /// <summary>
        ///     This constructor takes directly the DevicePath to use and let a CPDevice
        ///     deal with it.
        /// </summary>
        /// <param name="device">
        ///     The device to instantiate the CPDevice from.
        /// </param>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <param name="detectionFilter">A filter method to block undesireable devices.</param>
        public CpdBleManager(IEnumeratedDevice device, ILoggerFactory loggerFactory,
            Func<IBleDevice, bool> detectionFilter)
            : this(CreateCpDevice(device), loggerFactory, detectionFilter)
        {
        }

        /// <summary>
        /// Whether or not to dispose all non-connected devices when starting a new scan. Default is true.
        /// </summary>
        public bool DisposeOnStartScan { get; set; } = true;

        /// <summary>
        ///     Main constructor that takes a CPDevice instance
        /// </summary>
        /// <param name="cpDevice">
        ///     an instance of a ICPDevice that the wrapper will use.
        /// </param>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <param name="detectionFilter">A filter method to block undesireable devices.</param>
        public CpdBleManager(ICPDevice cpDevice, ILoggerFactory loggerFactory, Func<IBleDevice, bool> detectionFilter)
        {
            NibelungCpdDeviceInstance = cpDevice ?? throw new ArgumentNullException(nameof(cpDevice));

            // A missing factory is replaced so that _logger is never null.
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _detectionFilter = detectionFilter;
            _logger = _loggerFactory.CreateLogger(nameof(CpdBleManager));
            _deviceUpdateLock = new object();
            _devices = new ConcurrentDictionary<Address, CpdBleDevice>();

            ConnectionTypeSelector = new DefaultCpdConnectionTypeSelector();

            NibelungCpdDeviceInstance.OnUSBDisconnect += UsbDisconnect;
            NibelungCpdDeviceInstance.OnScanStopped += OnScanStopped;

            // Set to Off before Initialize, so a USB disconnect raised during initialization sends
            // no StateChanged event, because UsbDisconnect only acts when State is not Off.
            State = BleManagerState.Off;

            // Initialize sits outside the try below, so an exception from it propagates out of the
            // constructor.
            if (!NibelungCpdDeviceInstance.IsInitialized)
            {
                NibelungCpdDeviceInstance.Initialize();
            }

            try
            {
                State = BleManagerState.On;
                SendStateChangedEvent(BleManagerState.Off, BleManagerState.On);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error initializing CPDevice instance: {ex.Message}");
            }

            _logger.Debug("CpdBleManager created");
        }

        #endregion

        #region IBleManager implementation

        /// <summary>
        ///     Starts scanning for BLE devices. The DeviceUpdate event MUST be used in order to get the result
        ///     of the command.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <param name="scanType">Type of scanning [passive, active]</param>
        /// <param name="serviceUuids">The UUIDs of the services we want to scan for with this call</param>
        public virtual async Task StartScanning(TimeSpan duration, ScanType scanType, params CyveZo.XPlatform.Ble.Contracts.Uuid[] serviceUuids)
        {
            CpdLogHelper.LogApiCall(_logger, "StartScanning");

            // Store the fetch filtering parameters
            _deviceFilterList = serviceUuids == null || serviceUuids.Length == 0
                ? new HashSet<Uuid>()
                : new HashSet<Uuid>(serviceUuids.Select(uuid => uuid.GetAsNibelungUuid()));

            // Remove delegate in case we are already scanning
            NibelungCpdDeviceInstance.OnScannedDevicesUpdates -= ScannedDevicesUpdates;
            // Removing the handler first keeps exactly one subscription when StartScanning is
            // called again during a scan; removing an unsubscribed handler does nothing.
            NibelungCpdDeviceInstance.OnScannedDevicesUpdates += ScannedDevicesUpdates;

            if (_logger.IsDebugEnabled)
            {
                // With no filter this logs "<all>".
                var filterString = _deviceFilterList.Any() ? string.Join(", ", _deviceFilterList) : "<all>";
                _logger.Info($"StartScanning with filter: {filterString}");
            }

            try
            {
                // Devices whose State is Disconnected are dropped and disposed before the new
                // scan, so a device seen again is re-added with a new Guid; connected devices are
                // kept.
                if (DisposeOnStartScan)
                {
                    ReleaseNonConnectedDevices();
                }

                var active = scanType == ScanType.Active;
                // active is true only for ScanType.Active.
                await NibelungCpdDeviceInstance.StartScanningAsync(false, active, duration).ConfigureAwait(false);
                // Scanning is reported only after StartScanningAsync completed without throwing.
                await SendScanStateChangedEventAsync(ScanState.Scanning).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Remove delegate in case of failure
                NibelungCpdDeviceInstance.OnScannedDevicesUpdates -= ScannedDevicesUpdates;
                _logger.Error(ex, $"Error starting scanning: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        ///     Stops scanning for BLE devices
        /// </summary>
        public virtual async Task StopScanning()
        {
            CpdLogHelper.LogApiCall(_logger, "StopScanning");

            try
            {
                // Unsubscribed before stopping, so updates arriving during the stop are not
                // reported. If StopScanningAsync throws, the handler stays removed and no
                // NotScanning event is sent.
                NibelungCpdDeviceInstance.OnScannedDevicesUpdates -= ScannedDevicesUpdates;
                await NibelungCpdDeviceInstance.StopScanningAsync().ConfigureAwait(false);
                await SendScanStateChangedEventAsync(ScanState.NotScanning).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error stopping scanning: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        ///     Dispose this object along with the underlying resources and objects
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     The current state of this manager (Powered Off, Powered On)
        /// </summary>
        public virtual BleManagerState State { get; private set; }

        /// <summary>
        ///     A copy of the currently found devices
        /// </summary>
        public virtual IReadOnlyList<CyveZo.XPlatform.Ble.Contracts.IBleDevice> FoundDevices
        {
            get
            {
                lock (_deviceUpdateLock)
                {
                    // Returns a snapshot taken under the lock; later adds and removals do not
                    // change it.
                    return _devices.Values.ToList();
                }
            }
        }

        /// <summary>
        ///     Indicator for whether a scan is in progress or not
        /// </summary>
        public virtual bool IsScanning
        {
            // Must not be read after Dispose, because NibelungCpdDeviceInstance is then null.
            get { return NibelungCpdDeviceInstance.IsScanning; }
        }

        #endregion

        #region CPD specific members

        /// <summary>
        ///     A strategy that determines what connection type to use for connecting to the device (based on the
        ///     device type being connected to).
        ///     This defaults to DefaultCpdConnectionTypeSelector
        /// </summary>
        public virtual IConnectionTypeSelector ConnectionTypeSelector { get; }

        /// <summary>
        ///     The underlying NibelungCpdDeviceInstance (the BLE device itself)
        /// </summary>
        public ICPDevice NibelungCpdDeviceInstance { get; private set; }

        #endregion

        #region Events

        /// <summary>
        ///     Event that is fired when state changes
        /// </summary>
        public event EventHandler<BleManagerStateChangeEventArgs> StateChanged;

        /// <summary>
        ///     Event that is fired when a device scan state has changed
        /// </summary>
        public event EventHandler<ScanStateChangedEventArgs> ScanStateChanged;

        /// <summary>
        ///     Event that is fired when a device is updated (or discovered for the first time).
        /// </summary>
        public event EventHandler<DeviceUpdateEventArgs> DeviceUpdate;

        #endregion

        /// <summary>
        /// Creates a wrapper and stores it under the device's ActualAddress, replacing any entry
        /// with that address; the stored wrapper is returned.
        /// </summary>
        public virtual CyveZo.XPlatform.Ble.Contracts.IBleDevice AddNibelungDevice(IBleDevice nibelungDevice)
        {
            if (nibelungDevice == null)
            {
                throw new ArgumentNullException(nameof(nibelungDevice));
            }

            // A new Guid is created on every call, so the same address gets a new id each time it
            // is re-added.
            var deviceId = Guid.NewGuid();
            var device = new CpdBleDevice(this, ConnectionTypeSelector, nibelungDevice, deviceId, _loggerFactory);
            lock (_deviceUpdateLock)
            {
                // The lock is re-entrant on the same thread, so this is safe when
                // ScannedDevicesUpdates calls in while already holding _deviceUpdateLock.
                _devices[nibelungDevice.ActualAddress] = device;
            }

            return device;
        } 

        #region Private Methods

        private bool CheckDeviceFilter(IBleDevice bleDevice)
        {
            // True for both null (no scan started yet) and an empty set (StartScanning had no
            // UUIDs): every device is accepted.
            if (_deviceFilterList?.Any() != true)
            {
                // The list is empty or not set - all services are allowed.
                return true;
            }

            // Only these four advertisement types are consulted, and the first UUID found in the
            // filter accepts the device.
            var incomplete16BitServiceUID = bleDevice.AdData.DataTypes.GetByType<IncompleteUuid16DataType>();
            if (incomplete16BitServiceUID != null)
            {
                foreach (var uuid in incomplete16BitServiceUID.SelectMany(x => x.RawUuids))
                {
                    if (_deviceFilterList.Contains(uuid))
                    {
                        return true;
                    }
                }
            }

            var incomplete128BitServiceUID = bleDevice.AdData.DataTypes.GetByType<IncompleteUuid128DataType>();
            if (incomplete128BitServiceUID != null)
            {
                foreach (var uuid in incomplete128BitServiceUID.SelectMany(x => x.RawUuids))
                {
                    if (_deviceFilterList.Contains(uuid))
                    {
                        return true;
                    }
                }
            }

            var complete128BitServiceUID = bleDevice.AdData.DataTypes.GetByType<CompleteUuid128DataType>();
            if (complete128BitServiceUID != null)
            {
                foreach (var uuid in complete128BitServiceUID.SelectMany(x => x.RawUuids))
                {
                    if (_deviceFilterList.Contains(uuid))
                    {
                        return true;
                    }
                }
            }

            var serviceData = bleDevice.AdData.DataTypes.GetByType<ServiceData16DataType>();
            if (serviceData != null)
            {
                foreach (var uuid in serviceData.Select(x => x.Uuid))
                {
                    if (_deviceFilterList.Contains(uuid))
                    {
                        return true;
                    }
                }
            }

            // There were filters set, but no services were found to match the filter.
            return false;
        }

        private static CPDevice CreateCpDevice(IEnumeratedDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            try
            {
                // The CPDevice constructor sets its default connection policy.
                return new CPDevice(device);
            }
            catch (NoNoahLINKWirelessFoundException ex)
            {
                throw new NoahLinkWirelessException("No NoahLINK Wireless attached", ex);
            }
            catch (MultipleNoahLINKWiressException ex)
            {
                throw new NoahLinkWirelessException("More than one NoahLINK Wireless attached", ex);
            }
        }

        /// <summary>
        ///     Locates device based on path
        /// </summary>
        /// <param name="devicePath">The specified device path to the device.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if devicePath parameter is null</exception>
        private static IEnumeratedDevice FindDeviceFromDevicePath(string devicePath)
        {
            if (devicePath == null)
            {
                throw new ArgumentNullException(nameof(devicePath));
            }

            using (var dle = new DeviceEnumerator())
            {
                // The path comparison ignores case, and the first match wins.
                var device =
                    dle.EnumerateDevices().FirstOrDefault(
                        d => d.Win32DevicePath.Equals(devicePath, StringComparison.OrdinalIgnoreCase));

                if (device == null)
                {
                    throw new InvalidOperationException("Unknown or unavailable device-path specified: " + devicePath);
                }

                return device;
            }
        }

        private void SendStateChangedEvent(BleManagerState oldState, BleManagerState newState)
        {
            _logger.Debug($"Sending StateChanged event: {oldState} -> {newState}");
            // The event args carry the current State plus oldState, and newState is only logged,
            // so State must be assigned before this is called.
            EventHelpers.InvokeUserEvent(_logger, this, nameof(StateChanged), StateChanged,
                () => new BleManagerStateChangeEventArgs(State, oldState));
        }

        private void SendScanStateChangedEvent(ScanState state)
        {
            _logger.Debug($"Sending ScanStateChanged event: {state}");
            EventHelpers.InvokeUserEvent(_logger, this, nameof(ScanStateChanged), ScanStateChanged,
                () => new ScanStateChangedEventArgs(state));
        }

        private Task SendScanStateChangedEventAsync(ScanState state)
        {
            _logger.Debug($"Sending ScanStateChanged event: {state}");
            // Awaited by StartScanning and StopScanning; the event handler OnScanStopped uses the
            // synchronous variant.
            return EventHelpers.AsyncInvokeUserEvent(_logger, this, nameof(ScanStateChanged), ScanStateChanged,
                () => new ScanStateChangedEventArgs(state));
        }

        private void ReleaseNonConnectedDevices()
        {
            List<CpdBleDevice> nonConnectedDevices;

            lock (_deviceUpdateLock)
            {
                // Any state other than Disconnected counts as connected and is kept.
                var connectedDevices = _devices.Where(d => d.Value.State != DeviceState.Disconnected).ToList();
                nonConnectedDevices = _devices
                    .Except(connectedDevices)
                    .Select(d => d.Value).ToList();

                nonConnectedDevices.ForEach(d =>
                {
                    // Removed by the same ActualAddress that AddNibelungDevice used as the key.
                    _devices.TryRemove(d.NibelungBleDevice.ActualAddress, out _);
                });
            }
            // Disposal runs outside the lock, after the devices have already left the dictionary.
            nonConnectedDevices.ForEach(d => d.Dispose());
        }

        private void ReleaseAllDevices()
        {
            List<CpdBleDevice> devices;
            
            // Copy out and clear devices while holding the device update lock
            lock (_deviceUpdateLock)
            {
                devices = _devices.Values.ToList();
                _devices.Clear();
            }

            // Now actually dispose of the devices, do this outside the lock as we have already checked the device out.
            devices.ForEach(d => d.Dispose());
        }

        /// <summary>
        ///     Dispose of the managed and unmanaged resources held by this manager.
        /// </summary>
        /// <param name="disposing">Flag indicating whether the method call is due to a call to Dispose</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Devices are released and handlers removed before the CPD instance is disposed,
                // so no scan, disconnect or stop callback reaches this manager afterwards.
                ReleaseAllDevices();
                _deviceFilterList?.Clear();
                _detectionFilter = null;

                if (NibelungCpdDeviceInstance != null)
                {
                    NibelungCpdDeviceInstance.OnScannedDevicesUpdates -= ScannedDevicesUpdates;
                    NibelungCpdDeviceInstance.OnUSBDisconnect -= UsbDisconnect;
                    NibelungCpdDeviceInstance.OnScanStopped -= OnScanStopped;
                    NibelungCpdDeviceInstance.Dispose();
                    // Cleared so a second Dispose skips this block; ReleaseAllDevices on an empty
                    // dictionary does nothing.
                    NibelungCpdDeviceInstance = null;
                }
            }
        }

        private void ScannedDevicesUpdates(object sender, ScannedDeviceUpdateEventArgs e)
        {
            CpdBleDevice device;
            _logger.Debug($"Received DeviceUpdateEvent for device: {e.BleDevice.Address}, Added: {e.Added}");
            try
            {
                // First check if the discovered device matches the service UUID filter
                if (!CheckDeviceFilter(e.BleDevice))
                {
                    _logger.Debug($"Device just not match filter {e.BleDevice.ActualAddress}. Rejecting!");
                    return;
                }

                // Next check if the device is considered a desired device, this is a user "device type" based filter to
                // track only the explicitly desired device types. To avoid scanning for Service UUIDs of device types we do not
                // truly care about.
                if (_detectionFilter?.Invoke(e.BleDevice) == false)
                {
                    _logger.Debug(
                        $"Skip this device: {e.BleDevice.Address} as it is filtered out by the current filter");
                    return;
                }

                // The existence check and the add happen under one lock, so two Added updates for
                // the same address cannot both create a device.
                lock (_deviceUpdateLock)
                {
                    if (e.Added)
                    {
                        // This can happen when the device was unknown to CPD but discovered in ScanUpdate (e.g. experienced problems connecting earlier, timed out etc). We simply ignore it if already added
                        if (_devices.ContainsKey(e.BleDevice.ActualAddress))
                        {
                            // A repeated Added update for a known address is dropped without a
                            // DeviceUpdate event.
                            return;
                        }

                        device = (CpdBleDevice)AddNibelungDevice(e.BleDevice);
                    }
                    else
                    {
                        // An update for an address not in the list is logged and dropped.
                        if (!_devices.TryGetValue(e.BleDevice.ActualAddress, out device))
                        {
                            _logger.Error($"ScannedDevicesUpdates: Updating device is unknown! {e.BleDevice.ActualAddress}");
                            return;
                        }
                        _logger.Debug($"UpdateProperties: {e.BleDevice.Address} (RSSI: {e.BleDevice.RSSI})");
                    }
                }

                // Raised outside the lock so listener code never runs while _deviceUpdateLock is
                // held; device is the instance found or created above.
                EventHelpers.InvokeUserEvent(_logger, this, nameof(DeviceUpdate), DeviceUpdate,
                    () => new DeviceUpdateEventArgs(device, e.Added));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Exception in DeviceUpdated handler: {ex.Message}");
                // Rethrown, so the exception reaches the code that raised OnScannedDevicesUpdates.
                throw;
            }
        }

        private void OnScanStopped(object sender, ScanStoppedEventArgs e)
        {
            _logger.Debug($"Received OnScanStopped event {e.Reason}");
            // Sent whatever the stop reason is.
            SendScanStateChangedEvent(ScanState.NotScanning);
        }

        private void UsbDisconnect(object sender, USBDisconnectEventArgs e)
        {
            _logger.Error($"CPD detected Noahlink Wireless disconnects from the bus: {e.Reason}");
            // Only one Off event is sent per transition. State is set to On only in the
            // constructor.
            if (State != BleManagerState.Off)
            {
                State = BleManagerState.Off;
                SendStateChangedEvent(BleManagerState.On, BleManagerState.Off);
            }
        }

        #endregion
    }
}
