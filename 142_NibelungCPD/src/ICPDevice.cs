using System;
using System.Threading.Tasks;
using Nibelung.CPD.Device;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base;

namespace Nibelung.CPD
{
    /// <summary>
    /// IDisposed, this interface represents a DEVICE on the PC capable of 'higher-level', application specific access to a remote Bluetooth device.
    /// </summary>
    public interface ICPDevice : IDisposable
    {
        /// <summary>
        /// Currently not functioning.
        /// </summary>
        event EventHandler<USBDisconnectEventArgs> OnUSBDisconnect;

        /// <summary>
        /// CURRENTLY NOT USED
        /// </summary>
        event EventHandler<USBResumeEventArgs> OnUSBResume;

        /// <summary>
        /// Raised as the scan list changes; handlers receive what was added or updated in
        /// ScannedDevices.
        /// </summary>
        event EventHandler<ScannedDeviceUpdateEventArgs> OnScannedDevicesUpdates;

        /// <summary>
        /// Raised when a running scan ends; the event args carry why it stopped.
        /// </summary>
        event EventHandler<ScanStoppedEventArgs> OnScanStopped;

        /// <summary>
        /// Raised when the scan period runs out rather than being stopped by a call.
        /// </summary>
        event EventHandler OnScanTimeout;

        /// <summary>
        /// Returns Information about known connections between the device and remote devices.
        /// </summary>
        IConnectionsInfo ConnectionsInfo { get; }

        /// <summary>
        /// A timeout used when opening a LL connection.
        /// <para>Use <see cref="TimeSpan.FromMilliseconds"/> to provide a timeout value.</para>
        /// </summary>
        TimeSpan ConnectionTimeout { get; set; }

        /// <summary>
        /// A list of ScannedDevice that will be populated during StartBleScan or StartClassicScan.
        /// </summary>
        DeviceCollection ScannedDevices { get; }

        /// <summary>
        /// Provides control of the LEDs when in nRF bootloader mode.
        /// </summary>
        ILedControl LED { get; }

        /// <summary>
        /// Provides access to info that is avaliable about the device.
        /// <para>May return null.</para>
        /// </summary>
        IDeviceInfo DeviceInfo { get; }

        /// <summary>
        /// Indicates that a scan is in progress.
        /// </summary>
        bool IsScanning { get; }

        /// <summary>
        /// The object that was the source for this device
        /// </summary>
        IEnumeratedDevice EnumeratedDevice { get; }

        /// <summary>
        /// An arbitrary object that can be set and read by the programmer.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Returns <code>True</code> when the current firmware on the remote device is not the
        /// expected one.
        /// </summary>
        bool NeedsFirmwareUpdate { get; }

        /// <summary>
        /// Returns 'true' if the device is initialized, 'false' otherwise.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Indicates whether the device in scanning over is using an IRK.
        /// </summary>
        bool IsUsingIrk { get; }

        #region Methods

        /// <summary>
        /// Sets the command timeout for the specified HCI command.
        /// </summary>
        /// <param name="hciCommand">The specified HCI command, for which to set the timeout.</param>
        /// <param name="commandStatusTimeout">Amount of time to wait before the (optional) Command Status event arrives. Use <see cref="TimeSpan"/> to set this as a Timespan or ms.</param>
        /// <param name="commandCompletedTimeout">Amount of time to wait before the Command Complete event arrives. Use <see cref="TimeSpan"/> to set this as a Timespan or ms.</param>
        void SetHciCommandTimeout(HciCommandType hciCommand, TimeSpan? commandStatusTimeout,
            TimeSpan? commandCompletedTimeout);
        
        /// <summary>
        /// Sets the timeout for the specified CoC command.
        /// </summary>
        /// <param name="coCCommand">The specified CoC command, for which to set the timeout.</param>
        /// <param name="timeout">The timeout to use for the command.</param>
        void SetCoCTimeout(CoCCommandType coCCommand, TimeSpan timeout);

        /// <summary>
        /// Sets all HCI command timeouts to the device's default values.
        /// </summary>
        void SetHciCommandTimeoutsToDefault();
        
        /// <summary>
        /// Must be called before scanning or connecting; IsInitialized reports whether it has run.
        /// </summary>
        void Initialize();
        
        /// <summary>
        /// baseTimeMs is a base time in milliseconds, given as a double so that fractions are
        /// allowed.
        /// </summary>
        void Initialize(double baseTimeMs);

        /// <summary>
        /// The irk lets scanning resolve private addresses; IsUsingIrk then reports true.
        /// </summary>
        void Initialize(byte[] irk);

        /// <summary>
        /// Combines an IRK with a base time in milliseconds.
        /// </summary>
        void Initialize(byte[] irk, double baseTimeMs);

        /// <summary>
        /// Cancels a connection.
        /// </summary>
        void CancelConnection();

        /// <summary>
        /// Wraps "Set Random Address". A random number, associated with the host, used with LE Advertising.
        /// </summary>
        /// <returns>The random address.</returns>
        string SetRandomLocalAddress();
        
        /// <summary>
        /// Wraps "Set Random Address". A random number, associated with the host, used with LE Advertising.
        /// </summary>
        /// <param name="address">Sets a specific random address.</param>
        string SetRandomLocalAddress(byte[] address);
        
        /// <summary>
        /// Wraps "Set Random Address". A random number, associated with the host, used with LE Advertising.
        /// </summary>
        /// <param name="address">Sets a specific random address. Address has to be a string in the format: 12:34:56:78:9A:BC</param>
        string SetRandomLocalAddress(string address);
        
        #region Start Scan Methods

        /// <summary>
        /// Starts a Bluetooth scan for BLE devices. The scan is performed in the background.
        /// </summary>
        /// <param name="once">If true, the scanning will not be restarted when done (ie only a single scan period).</param>
        /// <returns>The <see cref="ScanStatus"/> indicating success</returns>
        ScanStatus StartScanning(bool once);

        /// <inheritdoc cref="StartScanning(bool)"/>
        /// <param name="active">If true a SCAN_REQ will be sent after receiving an ADV_IND or an SCAN_RSP</param>
        ScanStatus StartScanning(bool once, bool active);

        /// <inheritdoc cref="StartScanning(bool)"/>
        /// <param name="duration">The period to scan. Values less than 10.24 seconds is allowed. Use <see cref="TimeSpan.FromMilliseconds"/>
        /// to set a value less than 10240 ms.</param>
        ScanStatus StartScanning(bool once, TimeSpan duration);
        
        /// <inheritdoc cref="StartScanning(bool, bool)"/>
        /// <inheritdoc cref="StartScanning(bool, TimeSpan)"/>
        ScanStatus StartScanning(bool once, bool active, TimeSpan duration);

        /// <inheritdoc cref="StartScanning(bool, bool, TimeSpan)"/>
        /// <param name="scanParameters">The parameters to use in the scanning (see also <see cref="StartScanParameters"/> for defaults)</param>
        ScanStatus StartScanning(StartScanParameters scanParameters);

        /// <inheritdoc cref="StartScanning(bool)"/>
        Task<ScanStatus> StartScanningAsync(bool once);

        /// <inheritdoc cref="StartScanning(bool)"/>
        /// <inheritdoc cref="StartScanning(bool, bool)"/>
        Task<ScanStatus> StartScanningAsync(bool once, bool active);

        /// <inheritdoc cref="StartScanning(bool)"/>
        /// <inheritdoc cref="StartScanning(bool, TimeSpan)"/>
        Task<ScanStatus> StartScanningAsync(bool once, TimeSpan duration);

        /// <inheritdoc cref="StartScanning(bool, bool,TimeSpan)"/>
        Task<ScanStatus> StartScanningAsync(bool once, bool active, TimeSpan duration);

        /// <inheritdoc cref="StartScanning(StartScanParameters)"/>
        Task<ScanStatus> StartScanningAsync(StartScanParameters scanParameters);
        
        #endregion

        /// <summary>
        /// Stops an ongoing scan.
        /// </summary>
        void StopScanning();
        
        /// <summary>
        /// Async form of StopScanning; await it before starting a new scan or a connection.
        /// </summary>
        Task StopScanningAsync();

        /// <summary>
        /// Pauses the scan
        /// </summary>
        /// <returns><c>true</c> if the scanning was stopped, <c>false</c> otherwise.</returns>
        bool PauseScanning();

        /// <summary>
        /// Wraps SCAN_ENABLE with filter duplicates disabled.
        /// Allows the scanning to continue after a scan was neding by StopBleScan to free the CPD for i.e. connection setup.
        /// </summary>
        void ResumeScanning();

        /// <summary>
        /// Blocks until the current scan ends and returns why it stopped; Paused is returned when
        /// PauseScanning ended it.
        /// </summary>
        ScanStopReason WaitForScan();
        
        #region Ble Connect Methods

        /// <summary>
        /// Returns the host's own Bluetooth address as a string.
        /// </summary>
        string GetLocalBluetoothAddress();
        
        /// <summary>
        /// Sets the connection policy for the adapter.
        /// </summary>
        /// <param name="numberOfHighPriorityConnections">Number of high-priority connections that the adapter should support.</param>
        /// <param name="numberOfLowPriorityConnections">Number of low priority connections that the adapter should support.</param>
        /// <param name="minConnectionInterval">The minimum connection interval that must be used when accepting a connection on the Master.</param>
        void SetConnectionPolicy(int numberOfHighPriorityConnections, int numberOfLowPriorityConnections, int minConnectionInterval);
        
        /// <summary>
        /// Sets the connection policy for the adapter.
        /// </summary>
        /// <param name="numberOfHighPriorityConnections">Number of high-priority connections that the adapter should support.</param>
        /// <param name="numberOfLowPriorityConnections">Number of low priority connections that the adapter should support.</param>
        void SetConnectionPolicy(int numberOfHighPriorityConnections, int numberOfLowPriorityConnections);

        /// <summary>
        /// Sets the BleTxPowerLevel of the connected device
        /// </summary>
        /// <param name="level">BleTxPowerLevel</param>
        void SetTxPowerLevel(TxPowerLeveldBm level);

        /// <summary>
        /// Intervals are in 1.25 ms units and supervisionTimeout is in 10 ms units, as on
        /// IBleDevice.Connect. For example, an interval of 8 is 10 ms and a timeout of 400 is 4 s.
        /// </summary>
        IBleDevice ConnectToBleDevice(string address, BleAddressType addressType, ushort minConnectionInterval,
            ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout);

        /// <summary>
        /// The disconnect handler is attached as part of the connect call, so a link lost early is
        /// still reported to it.
        /// </summary>
        IBleDevice ConnectToBleDevice(string address, BleAddressType addressType, ushort minConnectionInterval,
            ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout,
            EventHandler<DisconnectEventArgs> disconnectEventHandler);

        /// <summary>
        /// The callback is given the device so handlers can be set up as part of the connect call.
        /// </summary>
        IBleDevice ConnectToBleDevice(string address, BleAddressType addressType, ushort minConnectionInterval,
            ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout,
            EventHandlerSetupCallback eventHandlerSetupCallback);

        /// <summary>
        /// The Address value carries both the address and its type, so no separate addressType is
        /// passed.
        /// </summary>
        IBleDevice ConnectToBleDevice(Address address, ushort minConnectionInterval, ushort maxConnectionInterval,
            ushort latency, bool highPriority, ushort supervisionTimeout);

        /// <summary>
        /// Same as the Address overload, with handler setup done through the callback.
        /// </summary>
        IBleDevice ConnectToBleDevice(Address address, ushort minConnectionInterval, ushort maxConnectionInterval,
            ushort latency,
            bool highPriority, ushort supervisionTimeout, EventHandlerSetupCallback eventHandlerSetupCallback);

        /// <summary>
        /// The address is given as raw bytes instead of a string.
        /// </summary>
        IBleDevice ConnectToBleDevice(byte[] address, BleAddressType addressType, ushort minConnectionInterval,
            ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout);

        /// <summary>
        /// Raw-byte address with a disconnect handler.
        /// </summary>
        IBleDevice ConnectToBleDevice(byte[] address, BleAddressType addressType, ushort minConnectionInterval,
            ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout,
            EventHandler<DisconnectEventArgs> disconnectEventHandler);

        /// <summary>
        /// Raw-byte address with a handler setup callback.
        /// </summary>
        IBleDevice ConnectToBleDevice(byte[] address, BleAddressType addressType, ushort minConnectionInterval,
            ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout,
            EventHandlerSetupCallback eventHandlerSetupCallback);

        /// <summary>
        /// Reconnects an existing IBleDevice using new connection parameters.
        /// </summary>
        IBleDevice ConnectToBleDevice(IBleDevice bleDevice, ushort minConnectionInterval, ushort maxConnectionInterval,
            ushort latency, bool highPriority, ushort supervisionTimeout, EventHandler<DisconnectEventArgs> disconnectEventHandler);

        /// <summary>
        /// Reconnects an existing IBleDevice, with handler setup done through the callback.
        /// </summary>
        IBleDevice ConnectToBleDevice(IBleDevice bleDevice, ushort minConnectionInterval, ushort maxConnectionInterval,
            ushort latency, bool highPriority, ushort supervisionTimeout,
            EventHandlerSetupCallback eventHandlerSetupCallback);

        /// <summary>
        /// Connects by stored identity, so a device that uses resolvable private addresses can
        /// still be found.
        /// </summary>
        IBleDevice ConnectToDeviceIdentity(DeviceIdentity deviceIdentity, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency,
            bool highPriority, ushort supervisionTimeout);

        /// <summary>
        /// Connect by identity with a disconnect handler.
        /// </summary>
        IBleDevice ConnectToDeviceIdentity(DeviceIdentity deviceIdentity, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency,
            bool highPriority, ushort supervisionTimeout, EventHandler<DisconnectEventArgs> disconnectEventHandler);

        /// <summary>
        /// Connect by identity with a handler setup callback.
        /// </summary>
        IBleDevice ConnectToDeviceIdentity(DeviceIdentity deviceIdentity, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency,
            bool highPriority, ushort supervisionTimeout,
            EventHandlerSetupCallback eventHandlerSetupCallback);
        
        /// <summary>
        /// If skipBondingAfterConnect is true, bonding is not done after the connection is made.
        /// </summary>
        IBleDevice ConnectToDeviceIdentity(DeviceIdentity deviceIdentity, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency,
            bool highPriority, ushort supervisionTimeout,
            EventHandlerSetupCallback eventHandlerSetupCallback, bool skipBondingAfterConnect);

        #endregion

        #region CreateBleDevice functions

        /// <summary>DEPRECATED!!! Use ConnectTo Device instead, which auto-connects after creating the BleDevice.
        /// <para>Creates a ble device (reserves a spot in the ScannedDeviceCollection) that handles bookkeeping, i.e. monitoring HCI events.<para/>
        /// This ble device is the link to Connections and the GATT Server on the remote device.</summary>
        /// <param name="address">The device's Bluetooth address. Example "12:34:56:78:9A:BC"</param>
        /// <param name="addressType">Address type of the device. Typically Random. CPD only support 'Random' advertisements.</param>
        /// <returns>Returns a device that can be used to setup and manage a BLE connection.</returns>
        IBleDevice CreateBleDevice(string address, BleAddressType addressType);

        /// <summary>DEPRECATED!!! Use ConnectTo Device instead, which auto-connects after creating the BleDevice.
        /// <para>Creates a ble device based on the CPD's addressbook (reserves a spot in the ScannedDeviceCollection) that handles bookkeeping, i.e. monitoring HCI events.<para/>
        /// This ble device is the link to Connections and the GATT Server on the remote device.</summary>
        /// <param name="address">The device's Bluetooth address. Example "12:34:56:78:9A:BC"</param>
        /// <param name="addressType">Address type of the device. Typically Random. CPD only support 'Random' advertisements.</param>
        /// <returns>Returns a device that can be used to setup and manage a BLE connection.</returns>
        IBleDevice CreateBleDevice(byte[] address, BleAddressType addressType);

        /// <summary>DEPRECATED!!! Use ConnectTo Device instead, which auto-connects after creating the BleDevice.
        /// <para>Creates a ble device based on the CPD's addressbook (reserves a spot in the ScannedDeviceCollection) that handles bookkeeping, i.e. monitoring HCI events.<para/>
        /// This ble device is the link to Connections and the GATT Server on the remote device.</summary>
        /// <param name="address">The device's Bluetooth address.</param>
        IBleDevice CreateBleDevice(Address address);

        /// <summary>DEPRECATED!!! Use ConnectTo Device instead, which auto-connects after creating the BleDevice.
        /// <para>Creates a ble device based on the CPD's addressbook (reserves a spot in the ScannedDeviceCollection) that handles bookkeeping, i.e. monitoring HCI events.<para/>
        /// This ble device is the link to Connections and the GATT Server on the remote device.</summary>
        /// <param name="deviceIdentity">The identity of the device.</param>
        IBleDevice CreateBleDevice(DeviceIdentity deviceIdentity);

        /// <summary>
        /// Creates a new IBleDevice from an existing one and does not connect it.
        /// </summary>
        IBleDevice CreateFromBleDevice(IBleDevice bleDevice);

        #endregion

        #endregion

    }
}
