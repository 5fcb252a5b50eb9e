using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using NLog;
using Nibelung.CPD.Device;
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.Factory;
using Nibelung.CPD.Helpers;
using Nibelung.CPD.Internal;
using Nibelung.Domain;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Communication.Base.HCI.Events;
using DisconnectEventArgs = Nibelung.CPD.Device.DisconnectEventArgs;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Device;
using CyveZo.Nibelung.GAP;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.HCI.Domain;
using CyveZo.Nibelung.HCI.Manager.LoadBalancer;
using CyveZo.Nibelung.HCI.Manager.LoadBalancer.Allocators;
using CyveZo.Nibelung.NoahLink;
using CyveZo.Nibelung.SMP;

namespace Nibelung.CPD
{
    /// <summary>
    /// This is the main class and you must at a minimum instantiate an instance. 
    /// Next up call either of the overloads of the <see cref="Initialize()"/> method. 
    /// </summary>
    public sealed class CPDevice : ICPDeviceEx, ICPDevice, IDisposable, ICPDExenderHost
    {
        /// <summary>
        /// Internal consumers can access this Interface through an internal interface <see cref="ICPDeviceEx"/>
        /// </summary>
        /// <typeparam name="T">Type of interface required</typeparam>
        /// <returns>The inspected interface</returns>
        [DebuggerStepThrough]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        T ICPDeviceEx.GetByType<T>()
        {
            Type t = typeof(T);

            // The factory is handed out only after initialization. The extender and test methods
            // may be null or handed out before it.
            if (t == typeof(INibelungAbstractFactory))
            {
                ((ICPDExenderHost)this).EnsureInitialized();
                return _factory as T;
            }

            if (t == typeof(ICPDExtender))
            {
                return _extender as T;
            }
            if (t == typeof(TestMethods))
            {
                return _testMethods as T;
            }

            return default(T);
        }

        /// <summary>
        /// Internal consumers can access this method through an internal interface <see cref="ICPDeviceEx"/>
        /// </summary>
        /// <param name="connection">An open connection to convert to a <see cref="IBleDevice"/></param>
        /// <returns>The created IBleDevice instance</returns>
        [DebuggerStepThrough]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        IBleDevice ICPDeviceEx.NibelungConnectionToBleDevice(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            ((ICPDExenderHost)this).EnsureInitialized();

            // The new device gets the next id from the scanned repository, so ids stay unique
            // across scanned and user-created devices.
            BleDevice bleDevice = _internalFactory.CreateBleDevice(_controller, connection.Address, HasRandomLocalAddress, _scannedDeviceRepository.CreateGetNextDeviceId());
            // Attaches the existing connection instead of opening a new one.
            bleDevice.ConnectExistingOpenConnection(connection);
            // Tracked so Dispose of this instance also disposes it.
            _userCreatedDevices.AddDevice(bleDevice);

            return bleDevice;
        }

        /// <summary>
        /// The major / minor version of the firmware that is required for certain commands to be valid.
        /// If current version of NoahLink Wireless is below specified firmware version an exception will be thrown.
        /// </summary>
        /// <param name="neededVersion">
        /// Minimum firmware version needed<br/>
        /// 1.1 = Version 1, Revision 1 <br/>
        /// 2.0 = Version 2, Revision 0 (Full BLE) <br/>
        /// 2.1 = Version 2, Revision 1
        /// </param>
        /// <param name="missingText">Additional text on why version number is required </param>
        /// <exception cref="FirmwareVersionException">
        /// If current firmware on NoahLink Wireless is below specified firmware version
        /// </exception>
        public void NeedFirmwareVersion(Version neededVersion, string missingText)
        {
            // Compares against the PIC firmware version reported by the enumerated device.
            if (_enumeratedDeviceEx.DeviceInfo.PicInfo.Version < neededVersion)
            {
                string message = $"NoahLINK Wireless firmware version {neededVersion} or higher needed {missingText}.";
                Logger.Error(message);
                throw new FirmwareVersionException(message);
            }
        }

        /// <summary>
        /// Event for when connection to NoahLink Wireless is terminated unexpectedly.<br/>
        /// Fires when NoahLink Wireless is unplugged while in use.<br/>
        /// A NoahLink Wireless that is available for use could have been unplugged and then plugged in
        /// between two initialization sessions. Therefore, to keep track of when started/stopped, use the USB connected¨/disconnected
        /// functions as they will them reflected when calling <see cref="DeviceInfo.IsAvailable"/>.<br/>
        /// <br/>
        /// After a USB disconnect event, the CPDevice instance must be either disposed or reinitialized in order to be usable again.<br/>
        /// If the instance wasn't <c>Initialized</c> before the USB disconnect occurred, the CPDevice instance may be disposed or left untouched.<br/>
        /// <br/>
        /// Be aware that calling intializing or deinitializing in CPD methods called in subscriptions to this event will lead to deadlocks and/or access violations.
        /// </summary>
        public event EventHandler<USBDisconnectEventArgs> OnUSBDisconnect;

        /// <summary>
        /// Event for when the connection to the NoahLink Wireless has been resumed and is again valid.<br/>
        /// Notice that any ongoing operations have been terminated or timed-out already!
        /// </summary>
        public event EventHandler<USBResumeEventArgs> OnUSBResume;

        /// <summary>
        /// Event that fires when scan returns list of devices discovered.
        /// </summary>
        /// <remarks>
        /// After a USB disconnect event, the CPD instance <b>must</b> be either disposed or reinitialized in order to be usable again.<br/>
        /// </remarks>
        public event EventHandler<ScannedDeviceUpdateEventArgs> OnScannedDevicesUpdates;

        /// <summary>
        /// Event that fires when scan is stopped. This can happen because:<br/>
        /// - StartScanning have been called with a scan timeout set and the scan timer expires.<br/>
        /// - StopScan have been called.<br/>
        /// - NoahLink Wireless was unplugged.
        /// - NoahLink Wireless have been paused <br/>
        /// - Successfully connected to some device and scan have automatically been stopped. This requires the version of the firmware on the 
        /// NoahLink Wireless to be higher than 2.0.0.19564 
        /// </summary>
        /// <remarks>
        /// After a USB disconnect event, the CPD instance <b>must</b> be either disposed or reinitialized in order to be usable again.<br/>
        /// </remarks>
        public event EventHandler<ScanStoppedEventArgs> OnScanStopped;

        /// <summary>
        /// Fires when scanning times out occurs
        /// </summary>
        /// <remarks>
        /// After a USB disconnect event, the CPD instance <b>must</b> be either disposed or reinitialized in order to be usable again.<br/>
        /// </remarks>
        public event EventHandler OnScanTimeout;

        /// <summary>
        /// Get statistical informations about open connections
        /// </summary>
        public IConnectionsInfo ConnectionsInfo => _connectionsInfo ?? throw new InvalidOperationException("Must be initialized first");

        /// <summary>
        /// Timeout until ‘LE Create Connection’ is considered to have failed.<br/>
        /// Note that the <c>CommandStatusTimeout</c> is also used for ‘LE Create Connection’, so if the <c>CommandStatusTimeout</c> is larger 
        /// than <paramref name="value"/> then the <c>CommandStatusTimeout</c> value is taken into account instead. This is taken into account 
        /// both when <c>Connect..</c> and when creating <see cref="IBleDevice"/> with <see cref="CPDevice.CreateBleDevice(string, Nibelung.CPD.Device.BleAddressType)"/> are called.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="value"/> is outside valid range of 1 to 10 secs</exception>
        public TimeSpan ConnectionTimeout
        {
            [DebuggerStepThrough]
            get => _connectionTimeout;

            [DebuggerStepThrough]
            set
            {
                // The timeout is read when the options are built during Initialize, so it cannot
                // change afterwards.
                EnsureNotInitialized();

                // Accepts 1 to 10 seconds, per the message below.
                if (!ParameterValidators.ValidateConnectionTimeout(value))
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "ConnectionTimeout outside valid range of 1 to 10 secs.");
                }

                _connectionTimeout = value;
                Logger.Debug("ConnectionTimeout override: ConnectionTimeout set to {0}", _connectionTimeout);
            }
        }

        /// <summary>
        /// Collection of discovered devices. <br/>
        /// Is read-only, but supports clearing the collection via the <see cref="DeviceCollection.Clear()"/> method.
        /// </summary>
        public DeviceCollection ScannedDevices => new DeviceCollection(_scannedDeviceRepository.ScannedDevices, _scannedDeviceRepository.ClearScannedDevices);

        /// <summary>
        /// Control the NoahLink Wireless LEDS that otherwise are controlled by Connect / Disconnect etc.
        /// </summary>
        public ILedControl LED => _enumeratedDeviceEx.LED;

        /// <summary>
        /// Information about the connected NoahLink Wireless hardware and software (COM port is not valid for NoahLink Wireless).
        /// </summary>
        public IDeviceInfo DeviceInfo => _enumeratedDeviceEx.DeviceInfo;

        /// <summary>
        /// Tells if scan is currently active or not.
        /// </summary>
        public bool IsScanning => _scanner?.IsScanning ?? false;

        /// <summary>
        /// NoahLink Wireless from which this CPD instance was initiated
        /// </summary>
        public IEnumeratedDevice EnumeratedDevice => _enumeratedDeviceEx;

        /// <summary>
        /// Property for allowing user to tag an instance of CPD with any given data
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// The current firmware on the NoahLink Wireless is of a version where upgrading to a supported version is recommended
        /// </summary>
        public bool NeedsFirmwareUpdate => _enumeratedDeviceEx.NeedsFirmwareUpdate;

        /// <summary>
        /// Tells if CPD and and the NoahLink Wireless device have been initialized and is ready to communicate
        /// </summary>
        public bool IsInitialized => _controller != null && !_usbDisconnected && !_IsInPowerSaveMode;

        /// <summary>
        /// Is true if CPD instance was initialized using an Identity Resolving Key.
        /// </summary>
        public bool IsUsingIrk
        {
            // True only when at least one byte of the key is non-zero. Both a null key and a key
            // of only zero bytes count as no IRK.
            [DebuggerStepThrough]
            get => _irk?.Any(i => i != 0) ?? false;
        }

        /// <summary>
        /// True if a random address has been set (either generated or set by user, but not generated from IRK)
        /// </summary>
        private bool HasRandomLocalAddress => _randomAddress != null;

        /// <summary>
        /// Time between each time a set of BLE connection therein may have to transmit or receive data to finish.
        /// </summary>
        internal double CurrentSchedulingBaseTimeMs { get; private set; }

        /// <summary>
        /// The time when, and if, the scan operation was stopped
        /// </summary>
        internal DateTime LastScanStop { get; private set; }

        /// <summary>
        /// Creates a new instance of the CPD communication layers based on the default NoahLink Wireless device. 
        /// </summary>
        /// <exception cref="CPDException">Thrown, if device enumeration or opening or the creation of the instances fails</exception>
        public CPDevice() : this(null, null)
        {
        }

        /// <summary>
        /// Creates a new instance of the CPD communication layers using the supplied NoahLink Wireless device, which
        /// may have been obtained from any of HID enumeration or CyveZo Unite enumeration.
        /// </summary>
        /// <param name="enumeratedDevice">The NoahLink Wireless device to use for opening. </param>
        /// <exception cref="CPDException">Thrown, if device opening or the creation of the instances fails</exception>
        public CPDevice(IEnumeratedDevice enumeratedDevice) : this(enumeratedDevice, null)
        {
        }

        /// <summary>
        /// Use for unit testing injection purposes.
        /// </summary>
        /// <param name="enumeratedDevice"></param>
        /// <param name="cpdNibelungFactory"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public CPDevice(IEnumeratedDevice enumeratedDevice, ICPDNibelungFactory cpdNibelungFactory)
        {
            _objectId = GlobalObjectId.GetObjectId(this);
            ApiLoggingHelpers.LogApiCall(Logger, "CPDevice constructor. CPDevice instance: Object-Id: 0x{0:X4}", _objectId);

            // Interlocked keeps the count exact across threads, so only the first instance in the
            // process writes the startup dump.
            if (Interlocked.Increment(ref _instanceCounter) == 1)
            {
                DumpStartupInfo();
            }

            _specificCommandStatusTimeOut = new Dictionary<CommandOpcode, TimeSpan>();
            _specificCommandCompletedTimeOut = new Dictionary<CommandOpcode, TimeSpan>();

            _cpdNibelungFactory = cpdNibelungFactory ?? new DefaultCPDNibelungFactory();

            // Records whether the caller supplied the device. DisposeDevice uses this to choose
            // between disposing and only closing.
            _wasInitializedWithDevice = enumeratedDevice != null;
            _enumeratedDeviceEx = GetAcquireEnumeratedDevice(enumeratedDevice);
            IDevice usbDevice = _enumeratedDeviceEx.GetUsbDevice();
            // Records whether the caller's USB device was already initialized. DisposeDevice then
            // leaves such a device open.
            _wasInitializedWithInitializedDevice = (usbDevice != null && usbDevice.IsInitialized);

            _waitForDevicesHandlerToFinishLock = new object();
            _internalFactory = new CpdInternalFactory(this);
            _scannedDeviceRepository = new ScannedDeviceRepository(_internalFactory);
            _testMethods = new TestMethods(this);
            _userCreatedDevices = new UserCreatedDevices();
            _connectionTimeout = CpdInternalConsts.HciCommands.DefaultCreateConnectionCommandCompleteTimeout;

            CurrentSchedulingBaseTimeMs = DefaultSchedulingBaseTimeMs;
            // -1 means no custom base time was given. It must be set before the
            // SetConnectionPolicy call below, because ValidateConnectionPolicyParameters compares
            // against it.
            _baseTimeInMs = -1;

            // Default policy of 2 high-priority connections, 0 low-priority and a 10 ms minimum
            // interval. This gives a high-priority CE length of 16 / 2 - 0 - 1 = 7 units. The
            // total of 2 stays under the limit that would need a firmware check. _controller is
            // still null here, so the open-connection check is skipped.
            SetConnectionPolicy(2, 0, 10);
            LastScanStop = DateTime.Now;
        }

        /// <summary>
        /// Internal consumers can access this method through an internal interface <see cref="ICPDeviceEx"/>
        /// </summary>
        /// <param name="connectionHandle">Connection to find queue size of</param>
        /// <returns>Number of packets in queue or <c>0</c> if connection isn't in queue</returns>
        internal int GetAttSendQueueSize(ConnectionHandle connectionHandle)
        {
            return (_factory?.AttLayer?.GetSendQueueSize(connectionHandle)).GetValueOrDefault();
        }

        private IEnumeratedDeviceEx GetAcquireEnumeratedDevice(IEnumeratedDevice enumeratedDevice)
        {
            var enumeratedDeviceEx = (enumeratedDevice ?? GetDefaultDevice()) as IEnumeratedDeviceEx;
            if (enumeratedDeviceEx == null)
            {
                throw new CPDException("Enumerated device is not compatible");
            }

            // An unavailable device fails early. Being in use elsewhere gets its own exception
            // type.
            if (!enumeratedDeviceEx.IsAvailable)
            {
                if (enumeratedDeviceEx.AvailableReason == AvailableReason.AlreadyConnected)
                {
                    throw new AlreadyConnectedException("Enumerated device is not available (device is already in use)");
                }

                // Falls back to "n/a" when the device gives no reason text.
                string reason = string.IsNullOrEmpty(enumeratedDeviceEx.AvailableReasonText) ? "n/a" : enumeratedDeviceEx.AvailableReasonText;
                throw new CPDException("Enumerated device is not available (" + reason + ")");
            }

            // The factory validates the device after the availability check and can reject it for
            // its own reasons.
            ValidateDeviceResult validation = _cpdNibelungFactory.ValidateEnumeratedDevice(enumeratedDeviceEx);
            if (validation != ValidateDeviceResult.IsValid)
            {
                throw new CPDException("Enumerated device is not compatible. Reason: {0}", validation.MapInvalidReason());
            }

            return enumeratedDeviceEx;
        }

        /// <summary>
        /// Use for unit testing injection purposes.
        /// </summary>
        /// <param name="cpdNibelungFactory"></param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public static CPDevice Create(ICPDNibelungFactory cpdNibelungFactory)
        {
            return new CPDevice(null, cpdNibelungFactory);
        }

        /// <summary>
        /// Use for unit testing injection purposes.
        /// </summary>
        /// <param name="enumeratedDevice"></param>
        /// <param name="cpdNibelungFactory"></param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public static CPDevice Create(IEnumeratedDevice enumeratedDevice, ICPDNibelungFactory cpdNibelungFactory)
        {
            return new CPDevice(enumeratedDevice, cpdNibelungFactory);
        }

        /// <summary>
        /// Initialize NoahLink Wireless and enter BLE scanning mode. The initialization includes generating a random Bluetooth address for 
        /// the NoahLink Wireless to use when connecting.
        /// </summary>
        public void Initialize()
        {
            DoInitialize(null, -1.0);
        }

        /// <summary>
        /// Initialize NoahLink Wireless and enter BLE scanning mode. The initialization includes generating a random Bluetooth address for 
        /// the NoahLink Wireless to use when connecting.
        /// This implementation also changes the base for the connection interval settings when communicating over BLE
        /// </summary>
        /// <param name="baseTimeMs">
        /// Time between each time a set of BLE connection therein may have to transmit or receive data to finish. 
        /// The time should be specified in milliseconds. If this variable is left out or set negative it will be ignored.<br/>
        /// If given value is smaller than 10 then it will by adjusted to 10.<br/>
        /// Must be larger than or equal to any value specified in <see cref="SetConnectionPolicy(int, int, int)"/> 
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="baseTimeMs"/> is set and it is larger than 20 ms</exception>
        public void Initialize(double baseTimeMs)
        {
            DoInitialize(null, baseTimeMs);
        }

        /// <summary>
        /// Initialize NoahLink Wireless and enter BLE scanning mode using a specific IRK. In addition to the scanning mode, the connection interval settings 
        /// for BLE will have reduced base-time units, allowing for smaller intervals and latency from the BLE communication.
        /// </summary>
        /// <param name="irk">
        /// 128 bit key to use as random Bluetooth address for NoahLink Wireless. If null is passed instead of IRK, IRK will contain 16 zeroes. 
        /// In that case IRK is effectively disabled and connections from devices with random Bluetooth address resolving to this address won't succeed.
        /// </param>
        public void Initialize(byte[] irk)
        {
            if (irk != null)
            {
                Helpers.ValidationHelpers.CheckValidIrk(irk);
            }

            DoInitialize(irk, -1.0);
        }

        /// <summary>
        /// Initialize NoahLink Wireless and enter BLE scanning mode using a specific IRK. In addition to the scanning mode, the connection interval settings 
        /// for BLE will have reduced base-time units, allowing for smaller intervals and latency from the BLE communication.
        /// This implementation also changes the base for the connection interval settings when communicating over BLE
        /// </summary>
        /// <param name="irk">
        /// 128 bit key to use as random Bluetooth address for NoahLink Wireless. If null is passed instead of IRK, IRK will contain 16 zeroes. 
        /// In that case IRK is effectively disabled and connections from devices with random Bluetooth address resolving to this address won't succeed.
        /// </param>
        /// <param name="baseTimeMs">
        /// Time between each time a set of BLE connection therein may have to transmit or receive data to finish. 
        /// The time should be specified in milliseconds. If this variable is left out or set negative it will be ignored.<br/>
        /// If given value is smaller than 10 then it will by adjusted to 10.<br/>
        /// Must be larger than or equal to any value specified in <see cref="SetConnectionPolicy(int, int, int)"/>
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="baseTimeMs"/> is set and it is larger than 20 ms</exception>
        public void Initialize(byte[] irk, double baseTimeMs)
        {
            if (irk != null)
            {
                Helpers.ValidationHelpers.CheckValidIrk(irk);
            }

            DoInitialize(irk, baseTimeMs);
        }

        /// <summary>
        /// Set timeout for a particular HCI command type. If a value is not set for a command, the general timeout value is applied.
        /// </summary>
        /// <remarks>
        /// <para><b>Must be set before call to <see cref="Initialize()"/>.</b></para>
        /// <para>
        /// NoahLink Wireless executes in two stages: First it gets an acknowledgment from the receiver, corresponding to ‘Command Status’, 
        /// and then after the command has completed, it gets the ‘Command Complete’. 
        /// If the firmware has not returned something within the appropriate timeout, the host software will abort 
        /// current command and release the application thread running.
        /// </para><para>
        /// A general timeout is defined which applies to all commands not specifically mentioned. This general timeout is 350 ms.
        /// </para><para>
        /// Be aware that when communicating with devices much farther away than normal, (or when causing the radio signal to be attenuated heavily), 
        /// the ‘Command Complete’ timeout at its default value on most commands must be extended to avoid command timeouts.
        /// </para>
        /// <para>
        /// ‘LE Create Connection’ has additional timeout which is useful for multiple connections. This timeout is independent of ‘Command Status’ timeout, 
        /// which should be left at its general value, even when having a non-responsive receiver. You do not need to adjust this timeout setting unless you 
        /// are in a crowded environment with many BLE connections active in parallel and which are not using connection intervals strictly synchronized 
        /// with NoahLink Wireless. This can cause connection request problems.
        /// The default value for this timeout is 5 seconds. The value should not be set to less than 3.5s. The value must be at least 1s larger than the total 
        /// connection interval (four times the maximum connection interval). <b>Therefore it in practise be important to set this timeout if adjusting connection interval.</b>
        /// </para>
        /// <para>
        /// Values larger than <see cref="CpdInternalConsts.HciCommands.MaxHciTimeoutAllowed"/> or smaller than <see cref="CpdInternalConsts.HciCommands.MinHciTimeoutAllowed"/> will result in an <see cref="ArgumentOutOfRangeException"/>
        /// </para>
        /// </remarks>
        /// <param name="hciCommand">Which command to set time out for</param>
        /// <param name="commandStatusTimeout">How long to wait for receiving a Command Status event.</param>
        /// <param name="commandCompletedTimeout">How long to wait for receiving a Command Complete event.</param>
        public void SetHciCommandTimeout(HciCommandType hciCommand, TimeSpan? commandStatusTimeout, TimeSpan? commandCompletedTimeout)
        {
            EnsureNotInitialized();

            Logger.Debug($"SetHciCommandTimeout({hciCommand}, commandStatusTimeout: {commandStatusTimeout}, commandCompletedTimeout: {commandCompletedTimeout})");

            if (hciCommand == HciCommandType.ControllerOnlyCommands)
            {
                // Controller-only commands take a single timeout. The completed value wins over
                // the status value, and if both are null nothing changes.
                var timeout = (commandCompletedTimeout != null) ? commandCompletedTimeout : commandStatusTimeout;
                if (timeout != null)
                {
                    ValidateHciTimeout(hciCommand.ToString(), "Command Completed", timeout.Value);
                    // The same value is later used for both the status and the complete timeout of
                    // every controller-only opcode.
                    _specificCommandCompletedControllerOnlyTimeout = new TimeSpan(timeout.Value.Ticks);
                }
            }
            else
            {
                // One command type can expand to several opcodes, and each of them gets the same
                // timeouts.
                var opcodes = hciCommand.ToCommandOpcode();

                foreach (var opcode in opcodes)
                {
                    // A null timeout leaves any earlier value for that opcode in place. Only
                    // SetHciCommandTimeoutsToDefault removes stored values.
                    if (commandStatusTimeout != null)
                    {
                        ValidateHciTimeout(hciCommand.ToString(), "Command Status", commandStatusTimeout.Value);
                        _specificCommandStatusTimeOut[opcode] = commandStatusTimeout.Value;
                    }

                    if (commandCompletedTimeout != null)
                    {
                        ValidateHciTimeout(hciCommand.ToString(), "Command Completed", commandCompletedTimeout.Value);
                        _specificCommandCompletedTimeOut[opcode] = commandCompletedTimeout.Value;
                    }
                }
            }

        }

        /// <summary>
        /// Sets the timeouts of a specific <see cref="CommandOpcode"/>
        /// </summary>
        /// <param name="commandOpcode">Command to set time out for</param>
        /// <param name="commandStatusTimeout">How long to wait for receiving a Command Status event.</param>
        /// <param name="commandCompletedTimeout">How long to wait for receiving a Command Complete event.</param>
        public void SetHciCommandTimeoutEx(CommandOpcode commandOpcode, TimeSpan? commandStatusTimeout, TimeSpan? commandCompletedTimeout)
        {
            // Checked before EnsureNotInitialized, so a null opcode reports an argument error even
            // after Initialize.
            if (commandOpcode == null)
            {
                throw new ArgumentNullException(nameof(commandOpcode));
            }

            EnsureNotInitialized();

            Logger.Debug($"SetHciCommandTimeoutEx({commandOpcode.Name}, commandStatusTimeout: {commandStatusTimeout}, commandCompletedTimeout: {commandCompletedTimeout})");

            if (commandStatusTimeout != null)
            {
                ValidateHciTimeout(commandOpcode.Name, "Command Status", commandStatusTimeout.Value);
                _specificCommandStatusTimeOut[commandOpcode] = commandStatusTimeout.Value;
            }

            if (commandCompletedTimeout != null)
            {
                ValidateHciTimeout(commandOpcode.Name, "Command Completed", commandCompletedTimeout.Value);
                _specificCommandCompletedTimeOut[commandOpcode] = commandCompletedTimeout.Value;
            }
        }

        /// <summary>
        /// After a command has been sent to NoahLink Wireless, the host (CPD) expects to get one or more responses back that will contain an <c>OK</c> outcome.<br/>
        /// This method will allow you to change the timeout for a given CoC communication command (currently CoC send or disconnecting from a <c>LE2CAP CoC</c>).<br/>
        /// Currently the default timeout for these commands are set to 1 second and it is the replies from NoahLINK that times out, not the actual
        /// device (e.g. NoahLINK doesn't receive a reply from the remote device).<br/>
        /// This can be useful e.g. when sending large data loads at a large ready chunk at a time.
        /// </summary>
        /// <param name="coCCommand">Command to set timeout for</param>
        /// <param name="timeout">Timeout value, must be between <see cref="CpdInternalConsts.CoCCommands.MinCoCTimeoutAllowed"/> and <see cref="CpdInternalConsts.CoCCommands.MaxCoCTimeoutAllowed"/>ms</param>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="timeout"/> is outside of specified time boundaries</exception>
        public void SetCoCTimeout(CoCCommandType coCCommand, TimeSpan timeout)
        {
            EnsureNotInitialized();

            Logger.Debug($"SetCoCTimeout({coCCommand}, timeout: {timeout})");

            TimeSpan minTimeout = CpdInternalConsts.CoCCommands.MinCoCTimeoutAllowed;
            TimeSpan maxTimeout = CpdInternalConsts.CoCCommands.MaxCoCTimeoutAllowed;

            // Both bounds are inclusive. A value exactly equal to the minimum or the maximum is
            // accepted.
            if (timeout < minTimeout || timeout > maxTimeout)
            {
                throw new ArgumentOutOfRangeException($"Command: {coCCommand}", $"Timeout must be between {minTimeout.TotalMilliseconds} ms and {maxTimeout.TotalMilliseconds} ms (is {timeout.TotalMilliseconds})");
            }

            switch (coCCommand)
            {
                case CoCCommandType.Send:
                    _coCSendTimeout = new TimeSpan(timeout.Ticks);
                    break;
                case CoCCommandType.Disconnect:
                    _coCDisconnectTimeout = new TimeSpan(timeout.Ticks);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(coCCommand), coCCommand, null);
            }
        }

        /// <summary>
        /// Set the timeout for HCI commands back to their defaults
        /// </summary>
        public void SetHciCommandTimeoutsToDefault()
        {
            EnsureNotInitialized();

            Logger.Debug("SetHciCommandTimeoutsToDefault()");

            // Also resets ConnectionTimeout, because that value feeds the LeCreateConnection
            // override built at initialization.
            _connectionTimeout = CpdInternalConsts.HciCommands.DefaultCreateConnectionCommandCompleteTimeout;
            _specificCommandCompletedControllerOnlyTimeout = null;
            _specificCommandStatusTimeOut.Clear();
            _specificCommandCompletedTimeOut.Clear();
        }

        /// <summary>
        /// Cancels a possibly ongoing Bluetooth connection command (e.g. connecting to a device).
        /// </summary>
        public void CancelConnection()
        {
            // After Dispose this does nothing, and it sends a cancel only when a connect is
            // actually in progress.
            if (!_disposed)
            {
                if (_controller.Hci.ConnectInProgress)
                {
                    try
                    {
                        // Checked inside the try, so a USB disconnect is reported through the same
                        // remap-and-rethrow path as HCI errors.
                        EnsureNotUsbDisconnected();

                        _controller.Hci.CancelPendingConnect();
                    }
                    catch (Exception ex)
                    {
                        // Converts low-level exceptions to the library's own types before
                        // rethrowing.
                        ExceptionMapper.RemapNibelungExceptions(ex);
                        // Rethrows while keeping the original stack trace.
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    }
                }
            }
        }

        private void ValidateHciTimeout(string command, string commandType, TimeSpan value)
        {
            TimeSpan minTimeout = CpdInternalConsts.HciCommands.MinHciTimeoutAllowed;
            TimeSpan maxTimeout = CpdInternalConsts.HciCommands.MaxHciTimeoutAllowed;

            if (value < minTimeout || value > maxTimeout)
            {
                throw new ArgumentOutOfRangeException($"Command: {command} ({commandType})", $"Timeout must be between {minTimeout.TotalMilliseconds} ms and {maxTimeout.TotalMilliseconds} ms (is {value.TotalMilliseconds})");
            }
        }

        private void DoInitialize(byte[] irk, double baseTime)
        {
            // The controller exists only after a first Initialize, so its presence tells
            // re-initialization apart from first-time initialization.
            bool isReinitialize = _controller != null;

            // Re-initialization exists only to switch the IRK. Without an IRK in use, a second
            // Initialize call is refused.
            if (isReinitialize && !IsUsingIrk)
            {
                throw new InvalidOperationException("Can only reinitialize if IRK was in use");
            }

            bool hasIrk = irk != null;

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                string extra = isReinitialize ? "Preparing to re-initialize with new IRK" : "First-time initialization";
                string irkText = hasIrk ? irk.DebugBufferToString() : "<no IRK>";
                ApiLoggingHelpers.LogApiCall(Logger, $"Initialize(IRK: {irkText}, baseTimeMs: {baseTime}ms) - {extra}");
            }

            // Compatibility is checked only on first initialization, because on re-initialization
            // this instance already holds the device as unavailable to others.
            if (!isReinitialize && !IsDeviceBleCompatible(_enumeratedDeviceEx))
            {
                throw new IncompatibleNoahLINKWirelessException("NoahLINK not BLE compatible");
            }

            // Must run before anything else touches the controller. On re-initialization it
            // disconnects every open device and clears the scan list while the old address is
            // still in effect.
            PrepareSetIrk(irk, isReinitialize);

            // Opens the USB device only once. Later calls reuse the existing _device.
            GetDevice();

            // Base time is validated before the first-time setup in HandleReInitialize, so an
            // invalid value throws before the device is initialized or marked as in use.
            ValidateBaseTime(baseTime);

            // Builds the factory and controller on first initialization only. Scheduling,
            // addressing and the scanner below all need _controller set.
            HandleReInitialize(isReinitialize);

            // Runs after the controller exists, because SetSchedulingRate sends an HCI command.
            InitializeScheduling(baseTime);

            // The own address is set after scheduling and before the scanner is created, so
            // scanning and connecting use the new address.
            HandleSetAddressFromIrk(isReinitialize);

            // A new scanner is created on every Initialize, so it carries the extender and
            // callbacks of the current setup.
            ConfigureDeviceScanner();
        }

        private void ConfigureDeviceScanner()
        {
            _scanner = new DeviceScanner(this, this, _extender) { OnScanTimeout = FireScanTimeoutEvent, OnScanDeviceFound = OnScanDeviceFound };
        }

        private void GetDevice()
        {
            if (_device == null)
            {
                _device = _enumeratedDeviceEx.GetUsbDevice();
                if (_device == null)
                {
                    throw new CPDException("CPDeviceFactory returned null device");
                }
            }
        }

        private static bool IsDeviceBleCompatible(IEnumeratedDevice enumeratedDeviceEx)
        {
            return enumeratedDeviceEx != null && enumeratedDeviceEx.IsAvailable && enumeratedDeviceEx.DeviceInfo != null && enumeratedDeviceEx.DeviceInfo.IsBle;
        }

        private void HandleSetAddressFromIrk(bool isReinitialize)
        {
            if (IsUsingIrk)
            {
                SetRandomAddressFromIrk();
            }
            // If client has called SetRandomLocalAddress before initializing, use this address instead of generating one
            else if (!isReinitialize)
            {
                ValidateSetBluetoothAddress();
            }
        }

        /// <summary>
        /// Tasks to do on first-time initialization of the NoahLink Wireless
        /// </summary>
        /// <param name="isReinitialize"></param>
        private void HandleReInitialize(bool isReinitialize)
        {
            if (!isReinitialize)
            {
                // The USB device must be initialized before the factory is built on top of it.
                _device.Initialize();
                // Marks the enumerated device as in use, so other instances get
                // AlreadyConnectedException from GetAcquireEnumeratedDevice.
                SetEnumeratedDeviceIsAvailable(AvailableReason.AlreadyConnected, "Used by CPD instance");
                // Reads the firmware and serial number from the enumerated device, which is
                // available before the factory is built.
                DumpInitializeInfo();

                NibelungOptions options = BuildNibelungOptions();
                InitializeFactory(options);

                InitializeNibelung();
            }
        }

        private void InitializeScheduling(double baseTime)
        {
            // Only -1 leaves the scheduling rate alone. Any other value has already passed the
            // 10–20 ms check. Nothing is sent when the value equals the current base time.
            if (baseTime != -1 && baseTime != CurrentSchedulingBaseTimeMs)
            {
                _baseTimeInMs = baseTime;
                SetSchedulingRate(baseTime);
                CurrentSchedulingBaseTimeMs = baseTime;
            }
        }

        private void InitializeNibelung()
        {
            Logger.Debug("Firing up Nibelung");

            // The controller must be connected before event handlers and the default indication
            // handler are attached to its layers.
            _controller.ConnectAndInitialize();
            // A reset of all connections clears the scanned device list through
            // HciOnResetAllConnections.
            _controller.Hci.OnResetAllConnections += HciOnResetAllConnections;
            // Incoming indications that no one else handles are acknowledged by
            // DefaultIndicationHandler.
            _controller.Att.DefaultIndicationHandler = DefaultIndicationHandler;

            // The extender is created only after the controller is up, because it is built from
            // the started factory.
            _extender = _cpdNibelungFactory.CreateExtender(_factory, this);

            // Hooks USB unplug and Windows power events. These drive the disconnect and power-save
            // flags that EnsureNotUsbDisconnected checks.
            SetupSystemManagement();

            // LEDs are enabled through HCI on BLE hardware and through the raw device otherwise.
            if (_enumeratedDeviceEx.DeviceInfo.IsBle)
            {
                _enumeratedDeviceEx.EnableLedsBle(_controller.Hci);
            }
            else
            {
                _enumeratedDeviceEx.EnableLedsLegacy(_device);
            }

            if (_enumeratedDeviceEx.DeviceInfo.IsBle)
            {
                _controller.HciEvents.OnLeDataLengthChange += FireOnLeDataLengthChangeEvent;
                // The event mask depends on IsUsingIrk. It must be set after the IRK has been
                // stored by PrepareSetIrk.
                SetEventMask();
            }
        }

        private void InitializeFactory(NibelungOptions options)
        {
            Logger.Debug("Initializing factory");

            // The factory is built from the opened device and the options collected before
            // Initialize. Later changes to those options have no effect.
            _factory = _cpdNibelungFactory.GetNibelungFactory(_device, options);
            // Taken before Start, so ConnectionsInfo is available as soon as the factory exists.
            _connectionsInfo = _factory.ConnectionList.ConnectionsInfo;

            _factory.Start();

            if (_factory == null)
            {
                throw new InvalidOperationException("Unable to acquire factory instance");
            }

            _controller = _factory.Controller;

            if (_controller == null)
            {
                throw new InvalidOperationException("Unable to acquire BLE controller instance");
            }

            // Test-only buffer split. It is applied only when both high and low counts were given
            // through TestMethods.SetConnectionBuffers.
            TestMethods.ConnectionBufferPriorities bufferPriorities = _testMethods.GetConnectionBuffers();
            if (bufferPriorities != null)
            {
                _factory.SetBufferAllocationStrategy(new ConfigurableAllocator(bufferPriorities.HighPriorityBuffers, bufferPriorities.LowPriorityBuffers));
            }
        }

        private void DumpInitializeInfo()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("=== CPD Initialized with NoahLINK Wireless: ===\r\n" +
                             "\t" + new string('=', 70) + "\r\n" +
                             "\t  Firmware Version: {0}  (nRF Version: {1})\r\n" +
                             "\t  Serial Number   : {2}\r\n" +
                             "\t" + new string('=', 70),
                    _enumeratedDeviceEx.DeviceInfo.FirmwareVersion, _enumeratedDeviceEx.DeviceInfo.NrfVersion,
                    _enumeratedDeviceEx.DeviceInfo.SerialNumber ?? "<n/a>");
            }
        }

        private void ValidateBaseTime(double baseTime)
        {
            // Set baseTime internals from parameters - also validates and fails instanziation afterwards
            if (baseTime != -1)
            {
                // Setting a base time needs a minimum firmware version. The check runs before the
                // range checks, so old firmware fails here first.
                NeedFirmwareVersion(CpdInternalConsts.FirmwareVersions.VersionNeededForSchedulingRate, "in order to set BLE scheduling base-time");

                // Only 10 to 20 ms is accepted. The lower bound is the default base time.
                if (baseTime < DefaultSchedulingBaseTimeMs || baseTime > 20.0)
                {
                    throw new ArgumentOutOfRangeException(nameof(baseTime), "Scheduling base time must be between 10-20 ms");
                }

                // The base time may not be shorter than the policy minimum interval.
                // SetConnectionPolicy enforces the mirror rule through _baseTimeInMs.
                if (baseTime < _minConnectionInterval)
                {
                    throw new ArgumentException("Must be larger than or equal to min-connection-interval specified by SetConnectionPolicy", nameof(baseTime));
                }
            }
        }

        private void PrepareSetIrk(byte[] irk, bool isReinitialize)
        {
            // A random address set by the user cannot be combined with an IRK. The check applies
            // only while _irk is still null, that is before the first Initialize. After that, _irk
            // always holds an array.
            if (HasRandomLocalAddress && _irk == null && irk != null)
            {
                Logger.Error("Cannot use a custom Random Local Address together with IRK");
                throw new InvalidOperationException("Cannot use a custom Random Local Address together with IRK");
            }

            if (isReinitialize)
            {
                PrepareReInitialize();
            }

            // A null IRK is stored as a 16-byte array of zeroes. IsUsingIrk then reports false,
            // and _irk is never null after the first Initialize.
            _irk = irk ?? new byte[16];
        }

        private void HciOnResetAllConnections(object sender, EventArgs e)
        {
            Logger.Debug("OnResetAllConnections received");
            // After a controller-wide reset, the scanned entries no longer match live connections,
            // so they are dropped.
            ScannedDevices.Clear();
        }

        #region System management / USB detect

        private void SetupSystemManagement()
        {
            _factory.AirLinkBusManager.OnAirLinkUSBEvent += OnAirLinkPlugUnplugEvent;
            // Monitoring watches both plug-in and removal. If it fails to start, the instance
            // keeps running but will not notice an unplug.
            if (!_factory.AirLinkBusManager.StartMonitor(MonitorFlags))
            {
                Logger.Warn("CPD is running without BUS Listener!");
            }

            // Subscribes to a process-wide static event. Dispose removes the handler so the
            // instance is not kept alive by it.
            SystemEvents.PowerModeChanged += OnPowerModeChangedEvent;
        }

        #endregion USB detect

        private NibelungOptions BuildNibelungOptions()
        {
            NibelungOptionsBuilder ob = new NibelungOptionsBuilder();
            if (_withoutAfh)
            {
                ob.WithoutFeatures(FeatureFlags.Afh);
            }
            if (_withoutScanReportMerge)
            {
                ob.WithoutFeatures(FeatureFlags.MergeScanReports);
            }
            // Signalling is on unless the test override disabled it.
            ob.WithL2CapSignallingMode(_withoutSignalling ? L2CapSignallingMode.Off : L2CapSignallingMode.On);
            ob.WithAsynchronousIo(_withAsynchronousIo);
            // Reboot is always bypassed. This is not a configurable option.
            ob.WithBypassReboot(true);
            SetTimeoutValues(ob);

            NibelungOptions options = ob.Build();
            return options;
        }

        private void SetTimeoutValues(NibelungOptionsBuilder ob)
        {
            // The general and controller-only defaults are applied first. The user's per-opcode
            // values and CoC timeouts are set on the builder after them.
            SetDefaultTimeoutValues(ob);
            foreach (var commandTimeout in _specificCommandStatusTimeOut)
            {
                ob.SetHciCommandStatusTimeout(commandTimeout.Value, commandTimeout.Key);
            }
            foreach (var commandTimeout in _specificCommandCompletedTimeOut)
            {
                ob.SetHciCommandCompleteTimeout(commandTimeout.Value, commandTimeout.Key);
            }

            if (_coCSendTimeout != null)
            {
                ob.WithCoCSendTimeout(_coCSendTimeout.Value);
            }

            if (_coCDisconnectTimeout != null)
            {
                ob.WithCoCDisconnectTimeout(_coCDisconnectTimeout.Value);
            }
        }

        private void SetDefaultTimeoutValues(NibelungOptionsBuilder ob)
        {
            ob.WithHciCommandResponseTimeout(CpdInternalConsts.HciCommands.HciCommandTimeout);
            SetLoweredTimeoutForNlwOnlyCommands(ob);
            SetCustomTimeouts(ob);
        }

        private void SetLoweredTimeoutForNlwOnlyCommands(NibelungOptionsBuilder ob)
        {
            (TimeSpan commandStatusTimeout, TimeSpan commandCompleteTimeout) = _specificCommandCompletedControllerOnlyTimeout == null
                ? (CpdInternalConsts.HciCommands.DefaultCommandStatusTimeoutForNlwOnlyCommands, CpdInternalConsts.HciCommands.DefaultCommandCompletedTimeoutForNlwOnlyCommands)
                : (_specificCommandCompletedControllerOnlyTimeout.Value, _specificCommandCompletedControllerOnlyTimeout.Value);

            // Applies to every registered opcode marked as controller-only, not to a fixed list.
            foreach (CommandOpcode controllerOnlyCommand in CommandOpcode.GetRegisteredOpcodes().Where(c => c.ControllerOnlyCommand))
            {
                Logger.Debug($"BuildNibelungOptions: Lowering timeout for {controllerOnlyCommand.Name} to {commandStatusTimeout} / {commandCompleteTimeout}");
                ob.SetHciCommandTimeout(commandStatusTimeout, commandCompleteTimeout, controllerOnlyCommand);
            }
        }

        private void SetCustomTimeouts(NibelungOptionsBuilder ob)
        {
            // Writes the current ConnectionTimeout into the shared override table before the loop
            // reads it. The loop therefore passes this instance's value for LeCreateConnection to
            // the builder.
            CommandTimeoutOverrides.Overrides[CommandOpcode.LeCreateConnection] = new CommandTimeoutOverrides.TimeoutOverride(CpdInternalConsts.HciCommands.DefaultCreateConnectionCommandStatusTimeout, _connectionTimeout);

            foreach (KeyValuePair<CommandOpcode, CommandTimeoutOverrides.TimeoutOverride> overrideSetting in CommandTimeoutOverrides.Overrides)
            {
                // Entries with two timeouts set status and complete separately. Single-timeout
                // entries pass only the status value.
                if (overrideSetting.Value.IsSingleTimeout == false)
                {
                    ob.SetHciCommandTimeout(overrideSetting.Value.StatusTimeout, overrideSetting.Value.CompleteTimeout, overrideSetting.Key);
                }
                else
                {
                    ob.SetHciCommandTimeout(overrideSetting.Value.StatusTimeout, overrideSetting.Key);
                }
            }
        }

        #region Re-initialization

        private void PrepareReInitialize()
        {
            // Disconnects every device known to this instance, scanned or user-created, before the
            // address changes.
            foreach (IBleDevice device in AllOpenDevices())
            {
                try
                {
                    // Only connected devices are disconnected. A failure is logged and the loop
                    // goes on, so one faulty device cannot block re-initialization.
                    if (device.IsConnected)
                    {
                        device.Disconnect();
                    }
                }
                catch (Exception e)
                {
                    BleDevice bleDevice = device as BleDevice;
                    Logger.Warn(e, "Could not disconnect device with Connection Handle {0}", bleDevice == null ? /* should never happen */ "-" : bleDevice.ConnectionHandle.ToString());
                }
            }

            // Scan results gathered under the old address are dropped.
            ScannedDevices.Clear();
        }
        #endregion Re-initialization

        private void SetEventMask()
        {
            LeEventMasks mask = LeEventMasks.LEConnectionCompleteEvent | LeEventMasks.LEAdvertisingReportEvent | LeEventMasks.LEConnectionUpdateCompleteEvent |
                                LeEventMasks.LEReadRemoteUsedFeaturesCompleteEvent | LeEventMasks.LELongTermKeyRequestEvent | LeEventMasks.LEDataLengthChangeEvent;

            if (IsUsingIrk)
            {
                // When using an IRK, the enhanced connection complete event is used instead of the connection complete event
                mask = mask & ~LeEventMasks.LEConnectionCompleteEvent | LeEventMasks.LEEnhancedConnectionCompleteEvent;
            }

            _controller.Hci.LeSetEventMask(mask);
        }

        /// <summary>
        /// Generates a Non-Resolvable Private address and uses it as NoahLinks Bluetooth address
        /// </summary>
        /// <returns>A string containing 6 bytes seperated by <c>:</c></returns>
        public string SetRandomLocalAddress()
        {
            // The address is written to the controller during Initialize, so it must be chosen
            // before that.
            EnsureNotInitialized();

            _randomAddress = SecurityAddressHelpers.GenerateNonResolvablePrivateAddress();

            Logger.Debug($"Non-Resolvable Private address generated by user: {_randomAddress}");

            return _randomAddress.AddressBytesAsString();
        }

        /// <summary>
        /// Set NoahLinks Bluetooth address to the provided parameter
        /// </summary>
        /// <param name="address">What to set it to</param>
        /// <returns>A string containing 6 bytes seperated by <c>:</c></returns>
        public string SetRandomLocalAddress(byte[] address)
        {
            // Same rule as EnsureNotInitialized. The address is only applied during Initialize.
            if (_controller != null)
            {
                throw new InvalidOperationException("SetRandomLocalAddress must be called before Initialize");
            }

            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (address.Length != 6)
            {
                throw new ArgumentException("Must be 6 bytes", nameof(address));
            }

            Address btAddress = new Address(AddressType.RandomDeviceAddress, address);

            // Only static random and non-resolvable private addresses are accepted. Resolvable
            // addresses are produced only from an IRK.
            if (!btAddress.IsStaticRandomAddress && !btAddress.IsNonResolvablePrivateAddress)
            {
                throw new ArgumentException("Must be a Static Random or Non-Resolvable Private address", nameof(address));
            }

            _randomAddress = btAddress;

            Logger.Debug("Static Random address set by user: {0}", _randomAddress);

            return _randomAddress.AddressBytesAsString();
        }

        /// <summary>
        /// Set NoahLinks Bluetooth address to the provided parameter
        /// </summary>
        /// <param name="address">What to set it to. </param>
        /// <returns>A string containing 6 bytes seperated by <c>:</c></returns>
        /// <exception cref="ArgumentNullException">If <paramref name="address"/> is <c>null</c></exception>
        /// <exception cref="ArgumentException">If <paramref name="address"/> is not a valid address</exception>
        public string SetRandomLocalAddress(string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // Address type doesn't really matter here as we're parsing a static random or a non-resolvable private address
            // Both of which ignores the AddressType byte
            AddressWithoutType btAddress;
            try
            {
                btAddress = AddressWithoutType.Parse(address);
            }
            catch (Exception e)
            {
                throw new ArgumentException("Invalid address", nameof(address), e);
            }

            // Parsing only checks the format. The 6-byte overload then checks the length, the
            // random address kind and the not-initialized state.
            return SetRandomLocalAddress(btAddress.ToByteArray());
        }

        #region Scanning

        /// <summary>
        /// Start scanning for active or passive BLE devices
        /// </summary>
        /// <param name="once">If true, scanning will stop as soon as <see cref="ICPDExender.MaxDevicesAllowed"/> BLE devices have been found.</param>
        /// <returns>Indication of success or failure of starting the scanning task. If scanning for BLE devices is already running, <see cref="ScanStatus.AlreadyStarted"/> is returned.</returns>
        /// <exception cref="ShuttingDownException">If Dispose is called while this method is awaiting dispatcher</exception>
        /// <exception cref="OperationCanceledException">If this method called by <see cref="StartScanningAsync(bool)"/> while awaiting dispatcher</exception>
        /// <exception cref="CPDException">If no BLE connection has been initialized.</exception>
        public ScanStatus StartScanning(bool once)
        {
            return StartScanning(once, true, CpdConsts.WaitIndefinitely);
        }

        /// <summary>
        /// Start scanning for active or passive BLE devices
        /// </summary>
        /// <param name="once">If true, scanning will stop as soon as <see cref="ICPDExender.MaxDevicesAllowed"/> BLE devices have been found.</param>
        /// <param name="active">If true, scanning will also send a scan-request to the BLE device, which allows for some more information sent back.</param>
        /// <returns>Indication of success or failure of starting the scanning task. If scanning for BLE devices is already running, <see cref="ScanStatus.AlreadyStarted"/> is returned.</returns>
        /// <exception cref="ShuttingDownException">If Dispose is called while this method is awaiting dispatcher</exception>
        /// <exception cref="OperationCanceledException">If this method called by <see cref="StartScanningAsync(bool)"/> while awaiting dispatcher</exception>=
        /// <exception cref="CPDException">If no BLE connection has been initialized.</exception>
        public ScanStatus StartScanning(bool once, bool active)
        {
            return StartScanning(once, active, CpdConsts.WaitIndefinitely);
        }

        /// <summary>
        /// Start scanning for active or passive BLE devices
        /// </summary>
        /// <param name="once">If true, scanning will stop as soon as <see cref="ICPDExender.MaxDevicesAllowed"/> BLE devices have been found.</param>
        /// <param name="duration">It true, a timer is started when scan begins. The timer is reset each time a BLE device is discovered.
        /// If the timer is not terminated by shutting down the scan or by starting a scan operation, the scan will end due to a scan 
        /// timeout error when the timer expires. If set to <c>null</c>, scanning will continue until scan is stopped. 
        /// It is advised against setting <paramref name="duration"/> to <c>null</c> if scan parameters are indefinite (by <param name="once"/> = false). This will 
        /// render CPD scan finding BLE devices indefinitely.
        /// </param>
        /// <returns>Indication of success or failure of starting the scanning task. If scanning for BLE devices is already running, <see cref="ScanStatus.AlreadyStarted"/> is returned.</returns>
        /// <exception cref="ShuttingDownException">If Dispose is called while this method is awaiting dispatcher</exception>
        /// <exception cref="OperationCanceledException">If this method called by <see cref="StartScanningAsync(bool)"/> while awaiting dispatcher</exception>
        /// <exception cref="CPDException">If no BLE connection has been initialized.</exception>
        public ScanStatus StartScanning(bool once, TimeSpan duration)
        {
            return StartScanning(once, true, duration);
        }

        /// <summary>
        /// Start scanning for active or passive BLE devices
        /// </summary>
        /// <param name="once">If true, scanning will stop as soon as <see cref="ICPDExender.MaxDevicesAllowed"/> BLE devices have been found.</param>
        /// <param name="active">If true, scanning will also send a scan-request to the BLE device, which allows for some more information sent back.</param>
        /// <param name="duration">It true, a timer is started when scan begins. The timer is reset each time a BLE device is discovered.
        /// If the timer is not terminated by shutting down the scan or by starting a scan operation, the scan will end due to a scan 
        /// timeout error when the timer expires. If set to <c>null</c>, scanning will continue until scan is stopped. 
        /// It is advised against setting <paramref name="duration"/> to <c>null</c> if scan parameters are indefinite (by <param name="once"/> = false). This will 
        /// render CPD scan finding BLE devices indefinitely.
        /// </param>
        /// <returns>Indication of success or failure of starting the scanning task. If scanning for BLE devices is already running, <see cref="ScanStatus.AlreadyStarted"/> is returned.</returns>
        /// <exception cref="ShuttingDownException">If Dispose is called while this method is awaiting dispatcher</exception>
        /// <exception cref="OperationCanceledException">If this method called by <see cref="StartScanningAsync(bool)"/> while awaiting dispatcher</exception>
        /// <exception cref="CPDException">If no BLE connection has been initialized.</exception>
        public ScanStatus StartScanning(bool once, bool active, TimeSpan duration)
        {
            return StartScanning(new StartScanParameters(once, active, duration));
        }

        /// <summary>
        /// Start scanning for active or passive BLE devices
        /// </summary>
        /// <param name="scanParameters">Parameters of scanning such as  active – ie send scan request and once – ie scan until one device is found. 
        /// In addition the minimum scan time and maximum scan time can be specified (or left out for endless. Scanning parameters like active/once can be independently updated from now on if scan is already in progress using StartScanning or StartScanningAync. Scan timing parameters always require full reinitiation of scanning.</param>
        /// <returns>Indication of success or failure of starting the scanning task. If scanning for BLE devices is already running, <see cref="ScanStatus.AlreadyStarted"/> is returned.</returns>
        /// <exception cref="ShuttingDownException">If Dispose is called while this method is awaiting dispatcher</exception>
        /// <exception cref="OperationCanceledException">If this method called by <see cref="StartScanningAsync(bool)"/> while awaiting dispatcher</exception>
        /// <exception cref="CPDException">If no BLE connection has been initialized.</exception>
        public ScanStatus StartScanning(StartScanParameters scanParameters)
        {
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger, string.Format("StartScanning({0})", scanParameters));
            }

            ((ICPDExenderHost)this).EnsureInitialized();

            // The scanner decides the AlreadyStarted result. This method only guards
            // initialization.
            return _scanner.StartScanning(scanParameters);
        }

        /// <summary>
        /// Starts a <see cref="Task"/> for scanning in the background for active or passive BLE devices. <br/>
        /// This method should be used if the actual discovery of BLE devices is used rather than synchronous call <see cref="StartScanning(StartScanParameters)"/> since this function will
        /// return immediately after having started a modality scanning system. Using this method in conjunction with 
        /// event handler <see cref="OnScannedDevicesUpdates"/>, is the preferred approach for successfully performing background scanning and dynamically connecting to devices or displaying newly discovered devices.<br/>
        /// The value of <c>once</c> is evaluated for each scan event. This means that if once is set to true, scanning is stopped when the first device is discovered, 
        /// whereafter once is set to false, so that more devices may be discovered. This option allows the user to connect to a first known device whereafter the scanning can be resumed for discovery of other devices.
        /// </summary>
        /// <param name="once">If true, scanning will stop as soon as <see cref="ICPDExender.MaxDevicesAllowed"/> BLE devices have been found.</param>
        /// <returns>
        /// The <see cref="ScanStatus"/> is returned and the result is <c>ScanStatus.Scanning</c> if the scanning task was started successfully (both when starting in stopped mode and when starting in paused mode).<br/> 
        /// If called from pause mode, it returns <c>ScanStatus.PausedWithoutScanning</c> and if a result other than this is obtained an error has occurred. If scanning for BLE devices is already running, 
        /// <see cref="ScanStatus.AlreadyStarted"/> is returned.<br/>
        /// It is not possible to wait for the async to complete, but by using the event handler <see cref="OnScanStopped"/>, it is possible to be notified of the final result.
        /// </returns>
        /// <exception cref="ShuttingDownException">If Dispose is called while this method is awaiting dispatcher</exception>
        /// <exception cref="OperationCanceledException">If this method called by within prior or subsequent calls of <see cref="StopScanningAsync"/> while awaiting dispatcher</exception>
        /// <exception cref="CPDException">If no BLE connection has been initialized.</exception>
        public Task<ScanStatus> StartScanningAsync(bool once)
        {
            return StartScanningAsync(once, true, CpdConsts.WaitIndefinitely);
        }

        /// <summary>Starts the scanning</summary>
        /// <param name="once">If true, scanning will stop as soon as <see cref="ICPDExender.MaxDevicesAllowed"/> BLE devices have been found.</param>
        /// <param name="active">If true, scanning will also send a scan-request to the BLE device, which allows for some more information sent back.</param>
        /// <returns>
        /// The <see cref="ScanStatus"/> is returned and the result is <c>ScanStatus.Scanning</c> if the scanning task was started successfully (both when starting in stopped mode and when starting in paused mode).<br/> 
        /// If called from pause mode, it returns <c>ScanStatus.PausedWithoutScanning</c> and if a result other than this is obtained an error has occurred. If scanning for BLE devices is already running, 
        /// <see cref="ScanStatus.AlreadyStarted"/> is returned.<br/>
        /// It is not possible to wait for the async to complete, but by using the event handler <see cref="OnScanStopped"/>, it is possible to be notified of the final result.
        /// </returns>
        /// <exception cref="ShuttingDownException">If Dispose is called while this method is awaiting dispatcher</exception>
        /// <exception cref="OperationCanceledException">If this method called by within prior or subsequent calls of <see cref="StopScanningAsync()"/> while awaiting dispatcher</exception>
        /// <exception cref="CPDException">If no BLE connection has been initialized.</exception>
        public Task<ScanStatus> StartScanningAsync(bool once, bool active)
        {
            return StartScanningAsync(once, active, CpdConsts.WaitIndefinitely);
        }

        /// <summary>
        /// Start scanning for active or passive BLE devices
        /// </summary>
        /// <param name="once">If true, scanning will stop as soon as <see cref="ICPDExender.MaxDevicesAllowed"/> BLE devices have been found.</param>
        /// <param name="duration">It true, a timer is started when scan begins. The timer is reset each time a BLE device is discovered.
        /// If the timer is not terminated by shutting down the scan or by starting a scan operation, the scan will return the status 
        /// "<c>ScanStopReason.Timeout</c>" when the timer expires. If set to <c>null</c>, scanning will continue until scan is stopped.
        /// It is advised against setting <paramref name="duration"/> to <c>null</c> if scan parameters are indefinite (by <param name="once"/> = false). This will 
        /// render CPD scan finding BLE devices indefinitely.
        /// </param>
        /// <returns>Indication of success or failure of starting the scanning task. If scanning for BLE devices is already running, <see cref="ScanStatus.AlreadyStarted"/> is returned.</returns>
        /// <exception cref="ShuttingDownException">If Dispose is called while this method is awaiting dispatcher</exception>
        /// <exception cref="OperationCanceledException">If this method called by within prior or subsequent calls of <see cref="StopScanningAsync()"/> while awaiting dispatcher</exception>
        /// <exception cref="CPDException">If no BLE connection has been initialized.</exception>
        public Task<ScanStatus> StartScanningAsync(bool once, TimeSpan duration)
        {
            return StartScanningAsync(once, true, duration);
        }

        /// <summary>
        /// Start scanning for active or passive BLE devices
        /// </summary>
        /// <param name="once">If true, scanning will stop as soon as <see cref="ICPDExender.MaxDevicesAllowed"/> BLE devices have been found.</param>
        /// <param name="active">If true, scanning will also send a scan-request to the BLE device, which allows for some more information sent back.</param>
        /// <param name="duration">It true, a timer is started when scan begins. The timer is reset each time a BLE device is discovered.
        /// If the timer is not terminated by shutting down the scan or by starting a scan operation, the scan will return the 
        /// status "<c>ScanStopReason.Timeout</c>"when the timer expires. If set to <c>null</c>, scanning will continue until scan is stopped. 
        /// It is advised against setting <paramref name="duration"/> to <c>null</c> if scan parameters are indefinite (by <param name="once"/> = false). This will 
        /// render CPD scan finding BLE devices indefinitely.
        /// </param>
        /// <returns>Indication of success or failure of starting the scanning task. If scanning for BLE devices is already running, <see cref="ScanStatus.AlreadyStarted"/> is returned.</returns>
        /// <exception cref="ShuttingDownException">If Dispose is called while this method is awaiting dispatcher</exception>
        /// <exception cref="OperationCanceledException">If this method called by within prior or subsequent calls of <see cref="StopScanningAsync()"/> while awaiting dispatcher</exception>
        /// <exception cref="CPDException">If no BLE connection has been initialized.</exception>
        public Task<ScanStatus> StartScanningAsync(bool once, bool active, TimeSpan duration)
        {
            // Goes straight to the scanner, without the API logging and initialization check of
            // the StartScanParameters overload.
            return _scanner.StartScanningAsync(new StartScanParameters(once, active, duration));
        }

        /// <summary>
        /// Starts a <see cref="Task"/> for scanning in the background for active or passive BLE devices. <br/>
        /// This method should be used if the actual discovery of BLE devices is used rather than synchronous call <see cref="StartScanning(StartScanParameters)"/> since this function will
        /// return immediately after having started a modality scanning system. Using this method in conjunction with 
        /// event handler <see cref="OnScannedDevicesUpdates"/>, is the preferred approach for successfully performing background scanning and dynamically connecting to devices or displaying newly discovered devices.<br/>
        /// The value of <c>once</c> is evaluated for each scan event. This means that if once is set to true, scanning is stopped when the first device is discovered, 
        /// whereafter once is set to false, so that more devices may be discovered. This option allows the user to connect to a first known device whereafter the scanning can be resumed for discovery of other devices.
        /// </summary>
        /// <param name="scanParameters">Parameters of scanning such as  active – ie send scan request and once – ie scan until one device is found. 
        /// In addition the minimum scan time and maximum scan time can be specified (or left out for endless. Scanning parameters like active/once can be independently updated from now on if scan is already in progress using StartScanning or StartScanningAync. Scan timing parameters always require full reinitiation of scanning.</param>
        /// <returns>
        /// The <see cref="ScanStatus"/> is returned and the result is <c>ScanStatus.Scanning</c> if the scanning task was started successfully (both when starting in stopped mode and when starting in paused mode).<br/> 
        /// If called from pause mode, it returns <c>ScanStatus.PausedWithoutScanning</c> and if a result other than this is obtained an error has occurred. If scanning for BLE devices is already running, 
        /// <see cref="ScanStatus.AlreadyStarted"/> is returned.<br/>
        /// It is not possible to wait for the async to complete, but by using the event handler <see cref="OnScanStopped"/>, it is possible to be notified of the final result.
        /// </returns>
        /// <exception cref="ShuttingDownException">If Dispose is called while this method is awaiting dispatcher</exception>
        /// <exception cref="OperationCanceledException">If this method called by within prior or subsequent calls of <see cref="StopScanningAsync"/> while awaiting dispatcher</exception>
        /// <exception cref="CPDException">If no BLE connection has been initialized.</exception>
        public Task<ScanStatus> StartScanningAsync(StartScanParameters scanParameters)
        {
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger, string.Format("StartScanningAsync({0})", scanParameters));
            }

            ((ICPDExenderHost)this).EnsureInitialized();

            return _scanner.StartScanningAsync(scanParameters);
        }

        /// <summary>
        /// Stop scanning for passive BLE devices, which have been started using <see cref="StartScanning(bool)"/>. 
        /// After a USB disconnect event, the CPD instance <b>must</b> be either disposed or reinitialized in order to be usable again.<br/>
        /// If user initiated event <see cref="OnScanStopped"/> is assigned, this menthod will call the assigned method before returning.
        /// </summary>
        /// <remarks>
        /// <remarks>This API is not thread-safe and should be called from the calling thread context</remarks>
        /// </remarks>
        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        public void StopScanning()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "StopScanning()");

            // The stop event fires only if a scan was active, so repeated calls raise no further
            // events.
            if (IsScanning)
            {
                _scanner?.StopScanning(ScanStopReason.UserStopped);
                LastScanStop = DateTime.Now;
                FireScanStoppedEvent(ScanStopReason.UserStopped);
            }
        }

        /// <summary>
        /// Stop scanning for passive BLE devices, which have been started using <see cref="StartScanning(bool)"/>. 
        /// After a USB disconnect event, the CPD instance <b>must</b> be either disposed or reinitialized in order to be usable again.<br/>
        /// If user initiated event <see cref="OnScanStopped"/> is assigned, this menthod will call the assigned method before returning.
        /// </summary>
        /// <remarks>
        /// This API is not thread-safe and should be called from the calling thread context
        /// </remarks>
        public async Task StopScanningAsync()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "StopScanningAsync()");

            // Copied once so a concurrent Dispose cannot null the field between the check and the
            // call.
            DeviceScanner scanner = _scanner;
            if (scanner != null)
            {
                // ContinueWith runs whether the stop completed normally or faulted, so
                // LastScanStop and the stop event are always updated after the stop task ends.
                await scanner.StopScanningAsync(ScanStopReason.UserStopped).ContinueWith(_ =>
                {
                    LastScanStop = DateTime.Now;
                    FireScanStoppedEvent(ScanStopReason.UserStopped);
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Pause scanning (if the feature is supported). 
        /// Pausing the scan will free the USB for other usage, but scanning is otherwise in a ready state 
        /// that is quick to enter. The return value of the method will indicate if the pause was successful or not.
        /// If so, you can call the <see cref="ResumeScanning"/> method to pick up where you paused.
        /// </summary>
        /// <returns>True if the pause was successful, false otherwise.</returns>
        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        public bool PauseScanning()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "PauseScanning()");

            // Returns false instead of throwing when the device is unplugged, in power-save mode
            // or not initialized.
            if (!IsInitialized)
            {
                return false;
            }

            DeviceScanner scanner = _scanner;
            if (scanner == null)
            {
                return false;
            }

            bool scanPauseOnScanInProgress = scanner.PauseScanning();

            // The stop event fires only when a running scan was actually paused.
            if (scanPauseOnScanInProgress)
            {
                FireScanStoppedEvent(ScanStopReason.Paused);
            }

            return scanPauseOnScanInProgress;
        }

        /// <summary>
        /// Resume (earlier) paused scanning. 
        /// </summary>
        public void ResumeScanning()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "ResumeScanning()");

            ((ICPDExenderHost)this).EnsureInitialized();

            _scanner?.ResumeScanning();
        }

        /// <summary>
        /// Call this method immediately after <see cref="StopScanning()"/> or <see cref="StopScanningAsync()"/> to wait for the 
        /// scan operations to close down. 
        /// </summary>
        /// <returns>
        /// - <see cref="ScanStopReason.None"/> The returning is initiated by the <see cref="CPDevice"/> instance no longer in is being used<br/>
        /// - <see cref="ScanStopReason.Paused"/> Call was made to <see cref="CPDevice.PauseScanning"/> <br/>
        /// - <see cref="ScanStopReason.UserStopped"/> Call was made to <see cref="CPDevice.StopScanning"/> <br/>
        /// - <see cref="ScanStopReason.NoahLinkDisconnected"/> The NoahLink Wireless, it is in use, got disconnected <br/>
        /// - <see cref="ScanStopReason.Timeout"/> The scan timed out (timing and whether it was at all enabled was set in the 
        /// </returns>
        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        public ScanStopReason WaitForScan()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "WaitForScan()");

            // After Dispose this returns None. Otherwise it throws unless a scan is running.
            if (!_disposed)
            {
                EnsureScanRunning();
                return _scanner.WaitForScan();
            }

            return ScanStopReason.None;
        }

        #endregion

        /// <summary>
        /// Gets NoahLinks Bluetooth address as a string
        /// </summary>
        /// <returns>The address or <c>null</c> if the address could not be read</returns>
        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        public string GetLocalBluetoothAddress()
        {
            // A random address set before Initialize is returned without needing a controller.
            // Only the public-address case requires Initialize.
            if (_randomAddress == null)
            {
                ((ICPDExenderHost)this).EnsureInitialized();

                ReadBDAddrResponse readBluetoothAddressResponse = _controller.Hci.ReadBluetoothControllerAddress();
                // A failed read returns null instead of throwing.
                if (readBluetoothAddressResponse.IsSuccess)
                {
                    return readBluetoothAddressResponse.BdAddr.AddressBytesAsString();
                }

                return null;
            }
            return _randomAddress.AddressBytesAsString();
        }

        /// <summary>
        /// Set a policy for enforcing priority scheduling system to maximize performance.
        /// By specificing the number of maximum low and high priority connections all devices users wish to connect to later on will adhere to this setting.
        /// CPD will use a scheduling policy where high-priority connections have shorter connection interval and low priority connections have somewhat longer intervals.
        /// Connections are always scheduled with the connection interval value specified and if there are too many connections active simultaneously some may drop.
        /// High priority connections are created using <see cref="ConnectToBleDevice(IBleDevice, ushort, ushort, ushort, bool, ushort, EventHandlerSetupCallback)"/> or <see cref="ConnectToBleDevice(byte[], BleAddressType, ushort, ushort, ushort, bool, ushort)"/> with
        /// ‘highPriority’ set to true.
        /// </summary>
        /// <remarks>
        /// This method should not be confused with <see cref="CyveZo.Nibelung.Communication.Base.HCI.HciBaseDevice.BufferAllocator"/>, which is a software method for controlling how many packet buffers should be assigned to each high-/low-priority connection.
        /// </remarks>
        /// <param name="numberOfHighPriorityConnections">Max number of high priority connections. Value range: 0-2</param>
        /// <param name="numberOfLowPriorityConnections">Max number of low priority connections. Value range: 0-5</param>
        public void SetConnectionPolicy(int numberOfHighPriorityConnections, int numberOfLowPriorityConnections)
        {
            SetConnectionPolicy(numberOfHighPriorityConnections, numberOfLowPriorityConnections, 10);
        }

        /// <summary>
        /// Set a policy for enforcing priority scheduling system to maximize performance.
        /// By specificing the number of maximum low and high priority connections all devices users wish to connect to later on will adhere to this setting.
        /// CPD will use a scheduling policy where high-priority connections have shorter connection interval and low priority connections have somewhat longer intervals.
        /// Connections are always scheduled with the connection interval value specified and if there are too many connections active simultaneously some may drop.
        /// High priority connections are created using <see cref="ConnectToBleDevice(IBleDevice, ushort, ushort, ushort, bool, ushort, EventHandlerSetupCallback)"/> or <see cref="ConnectToBleDevice(byte[], BleAddressType, ushort, ushort, ushort, bool, ushort)"/> with
        /// ‘highPriority’ set to true.
        /// </summary>
        /// <remarks>
        /// This method should not be confused with <see cref="CyveZo.Nibelung.Communication.Base.HCI.HciBaseDevice.BufferAllocator"/>, which is a software method for controlling how many packet buffers should be assigned to each high-/low-priority connection.
        /// </remarks>
        /// <param name="numberOfHighPriorityConnections">Max number of high priority connections. Value range: 0-2</param>
        /// <param name="numberOfLowPriorityConnections">Max number of low priority connections. Value range: 0-5</param>
        /// <param name="minConnectionInterval">Minimum connection interval in milliseconds of any kind of connection, decided by the BLE device that forms the connection.
        /// Specifying a longer interval here will also require you to specify a longer timeout for the connection interval setting as well.
        /// See further in description in <see cref="SetHciCommandTimeout(HciCommandType, TimeSpan?, TimeSpan?)"/></param>
        public void SetConnectionPolicy(int numberOfHighPriorityConnections, int numberOfLowPriorityConnections, int minConnectionInterval)
        {
            // The logging helper is checked first so the argument list is built only when API
            // logging is on.
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger, "SetConnectionPolicy(high-prio-connections: {0}, low-prio-connections: {1}, min-conn-interval: {2})", numberOfHighPriorityConnections, numberOfLowPriorityConnections, minConnectionInterval);
            }

            ValidateConnectionPolicyParameters(numberOfHighPriorityConnections, numberOfLowPriorityConnections, minConnectionInterval);

            ComputePolicySettings(numberOfHighPriorityConnections, numberOfLowPriorityConnections, minConnectionInterval);

            Logger.Debug("Max CE Lengths computed: Low-priority [{0}], High-priority [{1}]", _lowPriorityMaxCeLength, _highPriorityMaxCeLength);

            if (_maxNumberOfLowPriorityConnections > 0 && _lowPriorityMaxCeLength < 1)
            {
                Logger.Error("Low-priority calculated to be below 1");
            }

            if (_maxNumberOfHighPriorityConnections > 0 && _highPriorityMaxCeLength < 1)
            {
                Logger.Error("High-priority calculated to be below 1");
            }
        }

        private void ValidateConnectionPolicyParameters(int numberOfHighPriorityConnections, int numberOfLowPriorityConnections, int minConnectionInterval)
        {
            // The policy minimum interval is at least 10 ms, which matches the default base time.
            if (minConnectionInterval < 10)
            {
                throw new ArgumentOutOfRangeException(nameof(minConnectionInterval));
            }

            ValidateTotalConnections(numberOfHighPriorityConnections, numberOfLowPriorityConnections);

            // The base time set at Initialize may not be shorter than the policy minimum interval.
            // -1 means no base time was set.
            if (_baseTimeInMs != -1 && _baseTimeInMs < minConnectionInterval)
            {
                throw new ArgumentException("Must be less than or equal to baseTime specified in Initialize call", nameof(minConnectionInterval));
            }

            // Before Initialize the policy can always be changed. After it, only while no
            // connection is open.
            if (_controller != null)
            {
                if (_connectionsInfo?.NumberOfConnections > 0)
                {
                    throw new InvalidOperationException("SetConnectionPolicy must be called before any connections are created");
                }
            }
        }

        private void ValidateTotalConnections(int numberOfHighPriorityConnections, int numberOfLowPriorityConnections)
        {
            if (numberOfHighPriorityConnections < 0 || numberOfHighPriorityConnections > 2)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfHighPriorityConnections));
            }

            if (numberOfLowPriorityConnections < 0 || numberOfLowPriorityConnections > 5)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfLowPriorityConnections));
            }

            // High and low together must be between 1 and 5. Each count is also bounded
            // separately: 0–2 high, 0–5 low.
            int numberOfConnectionsTotal = numberOfLowPriorityConnections + numberOfHighPriorityConnections;

            if (numberOfConnectionsTotal < 1)
            {
                throw new ArgumentException("The minimum number of combined connections allowed is 1");
            }

            if (numberOfConnectionsTotal > 5)
            {
                throw new ArgumentException("The maximum number of combined connections allowed is 5");
            }

            // More than two connections in total need a newer firmware. NeedFirmwareVersion throws
            // otherwise.
            if (numberOfConnectionsTotal > 2)
            {
                NeedFirmwareVersion(CpdInternalConsts.FirmwareVersions.VersionNeededForMoreThanTwoConnections, "in order to create more than two simultaneously connections");
            }
        }

        private void ComputePolicySettings(int numberOfHighPriorityConnections, int numberOfLowPriorityConnections, int minConnectionInterval)
        {
            _maxNumberOfHighPriorityConnections = numberOfHighPriorityConnections;
            _maxNumberOfLowPriorityConnections = numberOfLowPriorityConnections;
            _minConnectionInterval = minConnectionInterval;

            // The interval is converted to 0.625 ms units because the CE lengths below are counted
            // in those units. Example: 10 ms / 0.625 = 16 units, 12 ms = 19.2 units.
            double minConnectionIntervalInUnits = (minConnectionInterval) / 0.625;

            // Low-priority connections always get a CE length of 1 unit, or 0 when the policy
            // allows none. That value is also subtracted from each high-priority share below.
            _lowPriorityMaxCeLength = _maxNumberOfLowPriorityConnections == 0 ? 0 : 1;
            if (numberOfHighPriorityConnections > 0)
            {
                // Splits the policy interval evenly among the high-priority connections, then
                // takes off one unit for the low-priority slot and one unit of margin. Example: a
                // 10 ms interval is 16 units. With 2 high and 0 low, each high-priority connection
                // gets 16 / 2 - 0 - 1 = 7. With 2 high and 3 low, it gets 16 / 2 - 1 - 1 = 6. The
                // (int) cast drops any fraction.
                _highPriorityMaxCeLength = (int)(minConnectionIntervalInUnits / numberOfHighPriorityConnections - _lowPriorityMaxCeLength - 1);
            }
            else
            {
                _highPriorityMaxCeLength = 1; // Unused; only so we won't have it be zero should someone call one connection priority with zero high priority connections
            }

            if (_maxNumberOfLowPriorityConnections > 0 && _lowPriorityMaxCeLength < 1)
            {
                _lowPriorityMaxCeLength = 1;
            }

            if (_maxNumberOfHighPriorityConnections > 0 && _highPriorityMaxCeLength < 1)
            {
                _highPriorityMaxCeLength = 1;
            }
        }

        /// <summary>
        /// Internal for CPD to query how long the CE lengths
        /// should be for the different priorities of connections
        /// </summary>
        /// <param name="highPriority">Which connection priority are we making CE length calculations for</param>
        /// <returns><c>Maximum CE length</c> for specific connection priority</returns>
        internal int GetMaxCeLength(bool highPriority)
        {
            // A test override replaces both priorities' CE lengths with one value.
            if (_testMethods.MaxCeLength != null)
            {
                return _testMethods.MaxCeLength.Value; // Test parameter overrides
            }

            return highPriority ? _highPriorityMaxCeLength : _lowPriorityMaxCeLength;
        }

        /// <summary>
        /// Internal method
        /// </summary>
        /// <param name="highPriority">Which connection priority are we checking for</param>
        /// <returns><c>true</c> if a connection of given priority can be created within the limits of <see cref="SetConnectionPolicy(int, int, int)"/></returns>
        internal bool CanCreateConnection(bool highPriority)
        {
            // After Dispose no connection is allowed. _factory is gone by then.
            if (_disposed)
            {
                return false;
            }

            var connections = _factory.ConnectionList;
            if (highPriority)
            {
                // A limit of 0 for a priority refuses every connection of that priority.
                if (connections.ConnectionsInfo.NumberOfHighPriorityConnections >= _maxNumberOfHighPriorityConnections)
                {
                    return false;
                }
            }
            else
            {
                if (connections.ConnectionsInfo.NumberOfLowPriorityConnections >= _maxNumberOfLowPriorityConnections)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Internal method
        /// </summary>
        /// <param name="highPriority">Which connection priority are we checking for</param>
        /// <param name="minConnectionIntervalMs">The connection interval we are trying to create</param>
        /// <returns><c>true</c> if a connection of given priority can be scheduled within the limits of <see cref="SetConnectionPolicy(int, int, int)"/></returns>
        internal bool CanUseConnectionInterval(bool highPriority, int minConnectionIntervalMs)
        {
            var connections = _factory.ConnectionList;

            if (highPriority)
            {
                // High-priority connections only need to meet the policy minimum, whatever number
                // already exist.
                if (minConnectionIntervalMs < _minConnectionInterval)
                {
                    return false;
                }
            }
            else
            {
                // A low-priority connection needs an interval of at least (existing low-priority
                // connections × policy minimum). Example: with 2 low-priority connections open and
                // a policy minimum of 10 ms, a new one must ask for at least 20 ms. With none
                // open, any interval passes.
                if (minConnectionIntervalMs < connections.ConnectionsInfo.NumberOfLowPriorityConnections * _minConnectionInterval)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Controls the power level with which NoahLINK Wireless transmits.
        /// Values are 1-255 and the value corresponds to the default first value of the lowest 
        /// byte of the §5.2.4.2 TX Power Level and Status response where the actual measured level 
        /// is found. For the time being, this value will be a so called <c>dBm</c>.<br/>
        /// Requires the firmware version to be 2.0.0.19760 or later.
        /// 
        /// </summary>
        /// <param name="level"> The power level to set to</param>
        /// <exception cref="CPDException">
        /// Throws following exceptions 
        /// <c>CommunicationTimeOutException</c>
        /// <c>CpdException</c> if command fails
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Throws an exceptions if level is outside the bounds supported by the firmware or the firmware version does not support setting the 
        /// power mode
        /// </exception>
        public void SetTxPowerLevel(TxPowerLeveldBm level)
        {
            // Rejects integer values cast to the enum that are not named members, before any
            // device access.
            if (Enum.IsDefined(typeof(TxPowerLeveldBm), level) == false)
            {
                throw new ArgumentException($"Power level, {level}, is invalid. Level must be defined in TxPowerLeveldBm", nameof(level));
            }

            ((ICPDExenderHost)this).EnsureInitialized();

            // Checked after initialization, because the firmware version is read from the device
            // info.
            NeedFirmwareVersion(CpdInternalConsts.FirmwareVersions.VersionNeededToSetTxPowerLevel, "in order to set transmission power level");

            HciStatusResponse cpdBleDeviceBluetoothControllerTxPowerLevelResponse = _controller.Hci.SetTxPowerLevel(level);

            if (!cpdBleDeviceBluetoothControllerTxPowerLevelResponse.IsSuccess)
            {
                throw new CPDException("TX power level command failed.");
            }
        }

        /// <summary>
        /// Initializes a new BLE connection. The for the NoahLink Wireless scanning to function then takes the 
        /// connection parameters into consideration (since they may differ from the previous connection parameters). 
        /// If the connection is initialized during active or passive scanning, the scanning operation will be adjusted based 
        /// on the connection interval. 
        /// </summary>
        /// <param name="address">The address we will be connecting to</param>
        /// <param name="addressType">The type of address we are connecting to</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the 
        /// policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead [B/sec] the formula is:
        /// <br/>
        /// <br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]
        /// <br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToBleDevice(string address, BleAddressType addressType, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // The string is parsed using the given address type, and only the 6 address bytes are
            // passed on. The byte overload rebuilds the Address from them.
            Address bleAddress = Address.Parse(address, addressType.MapBleAddressType());

            return ConnectToBleDevice(bleAddress.ToByteArray(), addressType, minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout);
        }

        /// <summary>
        /// Initializes a new BLE connection. The for the NoahLink Wireless scanning to function then takes the 
        /// connection parameters into consideration (since they may differ from the previous connection parameters). 
        /// If the connection is initialized during active or passive scanning, the scanning operation will be adjusted based 
        /// on the connection interval. 
        /// </summary>
        /// <param name="address">The address we will be connecting to</param>
        /// <param name="addressType">The type of address we are connecting to</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the 
        /// policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <param name="disconnectEventHandler">This handler will be called if for some reason the device gets disconnected.</param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead [B/sec] the formula is:
        /// <br/>
        /// <br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]
        /// <br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToBleDevice(string address, BleAddressType addressType, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout, EventHandler<DisconnectEventArgs> disconnectEventHandler)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            Address bleAddress = Address.Parse(address, addressType.MapBleAddressType());

            return ConnectToBleDeviceInternal(bleAddress.ToByteArray(), addressType, minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, GetCallbackFromHandler(disconnectEventHandler), null, false, null);
        }

        /// <summary>
        /// Initializes a new BLE connection. The for the NoahLink Wireless scanning to function then takes the 
        /// connection parameters into consideration (since they may differ from the previous connection parameters). 
        /// If the connection is initialized during active or passive scanning, the scanning operation will be adjusted based 
        /// on the connection interval. 
        /// </summary>
        /// <param name="address">The address we will be connecting to</param>
        /// <param name="addressType">The type of address we are connecting to</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the 
        /// policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <param name="eventHandlerSetupCallback">This <see cref="EventHandlerSetupCallback"/> will be called after connection has been made allowing the user to set up event handlers BEFORE CPD does its internal handling</param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec<br/>
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// <br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToBleDevice(string address, BleAddressType addressType, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout, EventHandlerSetupCallback eventHandlerSetupCallback)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            Address bleAddress = Address.Parse(address, addressType.MapBleAddressType());

            return ConnectToBleDeviceInternal(bleAddress.ToByteArray(), addressType, minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, eventHandlerSetupCallback, null, false, null);
        }

        /// <summary>
        /// Initializes a new BLE connection. The for the NoahLink Wireless scanning to function then takes the 
        /// connection parameters into consideration (since they may differ from the previous connection parameters). 
        /// If the connection is initialized during active or passive scanning, the scanning operation will be adjusted based 
        /// on the connection interval. 
        /// </summary>
        /// <param name="address">The address we will be connecting to</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the 
        /// policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:<br/>
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec<br/>
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// <br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToBleDevice(Address address, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            return ConnectToBleDeviceInternal(address.ToByteArray(), address.AddressType.MapAddressType(), minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, null, null, false, null);
        }

        /// <summary>
        /// Initializes a new BLE connection. The for the NoahLink Wireless scanning to function then takes the 
        /// connection parameters into consideration (since they may differ from the previous connection parameters). 
        /// If the connection is initialized during active or passive scanning, the scanning operation will be adjusted based 
        /// on the connection interval. 
        /// </summary>
        /// <param name="address">The address we will be connecting to</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the 
        /// policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <param name="eventHandlerSetupCallback">This <see cref="EventHandlerSetupCallback"/> will be called after connection has been made allowing the user to set up event handlers BEFORE CPD does its internal handling</param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:<br/>
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec<br/>
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToBleDevice(Address address, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout, EventHandlerSetupCallback eventHandlerSetupCallback)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            return ConnectToBleDeviceInternal(address.ToByteArray(), address.AddressType.MapAddressType(), minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, eventHandlerSetupCallback, null, false, null);
        }

        /// <summary>
        /// Initializes a new BLE connection. The for the NoahLink Wireless scanning to function then takes the 
        /// connection parameters into consideration (since they may differ from the previous connection parameters). 
        /// If the connection is initialized during active or passive scanning, the scanning operation will be adjusted based 
        /// on the connection interval. 
        /// </summary>
        /// <param name="address">The address we will be connecting to</param>
        /// <param name="addressType">The type of address we are connecting to</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the 
        /// policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:<br/>
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToBleDevice(byte[] address, BleAddressType addressType, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout)
        {
            return ConnectToBleDeviceInternal(address, addressType, minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, null, null, false, null);
        }

        /// <summary>
        /// Initializes a new BLE connection. The for the NoahLink Wireless scanning to function then takes the 
        /// connection parameters into consideration (since they may differ from the previous connection parameters). 
        /// If the connection is initialized during active or passive scanning, the scanning operation will be adjusted based 
        /// on the connection interval. 
        /// </summary>
        /// <param name="address">The address we will be connecting to</param>
        /// <param name="addressType">The type of address we are connecting to</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the 
        /// policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <param name="disconnectEventHandler">This handler will be called if for some reason the device gets disconnected.</param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:<br/>
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec<br/>
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToBleDevice(byte[] address, BleAddressType addressType, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout, EventHandler<DisconnectEventArgs> disconnectEventHandler)
        {
            return ConnectToBleDeviceInternal(address, addressType, minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, GetCallbackFromHandler(disconnectEventHandler), null, false, null);
        }

        /// <summary>
        /// Initializes a new BLE connection. The for the NoahLink Wireless scanning to function then takes the 
        /// connection parameters into consideration (since they may differ from the previous connection parameters). 
        /// If the connection is initialized during active or passive scanning, the scanning operation will be adjusted based 
        /// on the connection interval. 
        /// </summary>
        /// <param name="address">The address we will be connecting to</param>
        /// <param name="addressType">The type of address we are connecting to</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the 
        /// policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <param name="eventHandlerSetupCallback">This <see cref="EventHandlerSetupCallback"/> will be called after connection has been made allowing the user to set up event handlers BEFORE CPD does its internal handling</param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:<br/>
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec<br/>
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToBleDevice(byte[] address, BleAddressType addressType, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout, EventHandlerSetupCallback eventHandlerSetupCallback)
        {
            return ConnectToBleDeviceInternal(address, addressType, minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, eventHandlerSetupCallback, null, false, null);
        }

        /// <summary>
        /// Initializes a new BLE connection using an already existing <paramref name="bleDevice"/> of type <see cref="BleAddressType"/>. 
        /// This is useful, because it will then be possible to subscribe on device-specific events.
        /// The for the NoahLink Wireless scanning to function then takes the connection parameters into consideration 
        /// (since they may differ from the previous connection parameters). 
        /// If the connection is initialized during active or passive scanning, the scanning operation will be adjusted based 
        /// on the connection interval. 
        /// </summary>
        /// <param name="bleDevice">The device we will be connecting to</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the 
        /// policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <param name="disconnectEventHandler">This handler will be called if for some reason the device gets disconnected.</param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:<br/>
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec<br/>
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToBleDevice(IBleDevice bleDevice, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout, EventHandler<DisconnectEventArgs> disconnectEventHandler)
        {
            return ConnectToBleDevice(bleDevice, minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, GetCallbackFromHandler(disconnectEventHandler));
        }

        /// <summary>
        /// Initializes a new BLE connection using an already existing <paramref name="bleDevice"/> of type <see cref="BleAddressType"/>. 
        /// This is useful, because it will then be possible to subscribe on device-specific events.
        /// The for the NoahLink Wireless scanning to function then takes the connection parameters into consideration 
        /// (since they may differ from the previous connection parameters). 
        /// If the connection is initialized during active or passive scanning, the scanning operation will be adjusted based 
        /// on the connection interval. 
        /// </summary>
        /// <param name="bleDevice">The device we will be connecting to</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the 
        /// policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <param name="eventHandlerSetupCallback">This <see cref="EventHandlerSetupCallback"/> will be called after connection has been made allowing the user to set up event handlers BEFORE CPD does its internal handling</param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:<br/>
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec<br/>
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToBleDevice(IBleDevice bleDevice, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout, EventHandlerSetupCallback eventHandlerSetupCallback)
        {
            if (bleDevice == null)
            {
                throw new ArgumentNullException(nameof(bleDevice));
            }

            ((ICPDExenderHost)this).EnsureInitialized();

            var bleDeviceInternal = bleDevice as BleDevice;

            if (bleDeviceInternal == null)
            {
                throw new ArgumentException("BleDevice expected", nameof(bleDevice));
            }

            // ActualAddress is used rather than the address the device was created with, so the
            // connect targets the device's current address.
            var address = bleDeviceInternal.ActualAddress;
            // The caller's device is passed in, so ConnectToBleDeviceInternal reuses it instead of
            // creating a new one and never disposes it.
            BleDevice device = ConnectToBleDeviceInternal(address.ToByteArray(), address.AddressType.MapAddressType(),
                                                          minConnectionInterval, maxConnectionInterval, latency,
                                                          highPriority, supervisionTimeout, eventHandlerSetupCallback, null, false, bleDeviceInternal);

            // Bonding starts only when the device's security manager is the concrete
            // SecurityManager type.
            if (device.SecurityManager is Device.SecurityManager)
            {
                device.DoConnectBonding(false);
            }
            return device;
        }

        /// <summary>
        /// Initiates a connection to a device with a Resolvable Public or Resolvable Random address, which can be solved to the device identity (see §15.2.2.1).<br/>
        /// All other means of connecting will rely on the actual BledeviceInstance method which is bonded in a 100% wrong manner...<br/>
        /// <br/>
        /// All of the above parameters but the deviceIdentity has their own little function and is only transferred from this function into the
        /// connection creation.
        /// </summary>
        /// <param name="deviceIdentity">Identity of device, <paramref name="deviceIdentity"/> must not be <c>null</c>.</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:<br/>
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec<br/>
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToDeviceIdentity(DeviceIdentity deviceIdentity, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout)
        {
            return ConnectToDeviceIdentity(deviceIdentity, minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, (EventHandlerSetupCallback)null);
        }

        /// <summary>
        /// Initiates a connection to a device with a Resolvable Public or Resolvable Random address, which can be solved to the device identity (see §15.2.2.1).<br/>
        /// All other means of connecting will rely on the actual BledeviceInstance method which is bonded in a 100% wrong manner...<br/>
        /// <br/>
        /// All of the above parameters but the deviceIdentity has their own little function and is only transferred from this function into the
        /// connection creation.
        /// </summary>
        /// <param name="deviceIdentity">Identity of device, <paramref name="deviceIdentity"/> must not be <c>null</c>.</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <param name="disconnectEventHandler">This handler will be called if for some reason the device gets disconnected.</param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:<br/>
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec<br/>
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToDeviceIdentity(DeviceIdentity deviceIdentity, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout, EventHandler<DisconnectEventArgs> disconnectEventHandler)
        {
            if (deviceIdentity == null)
            {
                throw new ArgumentNullException(nameof(deviceIdentity));
            }

            ((ICPDExenderHost)this).EnsureInitialized();

            Address deviceIdentityAddress = deviceIdentity.Address;
            // The connection uses the identity's stored address and its mapped type. The identity
            // itself is passed on so it can be resolved before connecting.
            BleAddressType addressType = deviceIdentityAddress.AddressType.MapAddressType();

            return ConnectToBleDeviceInternal(deviceIdentityAddress.ToByteArray(), addressType, minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, GetCallbackFromHandler(disconnectEventHandler), deviceIdentity, false, null);
        }

        /// <summary>
        /// Initiates a connection to a device with a Resolvable Public or Resolvable Random address, which can be solved to the device identity (see §15.2.2.1).<br/>
        /// All other means of connecting will rely on the actual BledeviceInstance method which is bonded in a 100% wrong manner...<br/>
        /// <br/>
        /// All of the above parameters but the deviceIdentity has their own little function and is only transferred from this function into the
        /// connection creation.
        /// </summary>
        /// <param name="deviceIdentity">Identity of device, <paramref name="deviceIdentity"/> must not be <c>null</c>.</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <param name="eventHandlerSetupCallback">This <see cref="EventHandlerSetupCallback"/> will be called after connection has been made allowing the user to set up event handlers BEFORE CPD does its internal handling</param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:<br/>
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec<br/>
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToDeviceIdentity(DeviceIdentity deviceIdentity, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout, EventHandlerSetupCallback eventHandlerSetupCallback)
        {
            return ConnectToDeviceIdentity(deviceIdentity, minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, eventHandlerSetupCallback, false);
        }

        /// <summary>
        /// Initiates a connection to a device with a Resolvable Public or Resolvable Random address, which can be solved to the device identity (see §15.2.2.1).<br/>
        /// All other means of connecting will rely on the actual BledeviceInstance method which is bonded in a 100% wrong manner...<br/>
        /// <br/>
        /// All of the above parameters but the deviceIdentity has their own little function and is only transferred from this function into the
        /// connection creation.
        /// </summary>
        /// <param name="deviceIdentity">Identity of device, <paramref name="deviceIdentity"/> must not be <c>null</c>.</param>
        /// <param name="minConnectionInterval">
        /// Provides the desired minimum connection interval. Must be in range of [6,3200] = [7.5-4000 ms]. <br/>
        /// If <see cref="SetConnectionPolicy(int, int, int)"/> is called then <paramref name="minConnectionInterval"/> must at a minimum be the same as the policy minimum connection interval
        /// </param>
        /// <param name="maxConnectionInterval">
        /// <paramref name="maxConnectionInterval"/> connection interval parameter defines the allowed range in a LL Connection Parameter Request PDU in the 
        /// Bluetooth specification. It is ignored by the nRF chipset in the NoahLINK Wireless; however, for compliance with the 
        /// BLE specification it is required to ensure that <paramref name="minConnectionInterval"/> is less than <paramref name="maxConnectionInterval"/>.
        /// The maximum value is thus set equal to the minimum value if not changed individually via this parameter.<br/>
        /// The parameter should within CPD itself normally always be larger or equal to <paramref name="minConnectionInterval"/> and cannot accept values beyond the 
        /// normal range of <paramref name="minConnectionInterval"/>. CPD Is overriding even transgressive values to <paramref name="minConnectionInterval"/>.
        /// </param>
        /// <param name="latency">
        /// Defines the range of slots that a slave is allowed to skip in a single connection interval.
        /// Latency has the range 0 to 500 and must verify the constraint 
        /// (connSlaveLatency x <paramref name="maxConnectionInterval"/>) &lt; (connSupervisionTimeout / 2)
        /// </param>
        /// <param name="highPriority">See <see cref="SetConnectionPolicy(int, int)"/> and <see cref="SetConnectionPolicy(int, int, int)"/></param>
        /// <param name="supervisionTimeout">
        /// The supervision time defines for how long the connection is maintained despite the devices not being able to communicate.
        /// After the supervision timeout has expired, the connection shuts down abruptly with a time-out error.
        /// For example, for range users who communicate only periodically and allow connecting to many devices simultaneously, 
        /// the interval and latency values may be increased to reduce the active time of the connection, at the cost of an increased time to transmit data. 
        /// The supervision time-out parameter may also be increased or not used at all, since it may not be necessary to detect 
        /// whether there is a connection failure. This should only be done if is is possible to adjust the command timeout values accordingly.
        /// In range NoahLINK users who need a rapid response time, supervision timeout can be set to a low value (1 second is the minimum value in DK6), 
        /// but the connection must then terminate if out of range. The supervision timeout may be in the range from 0x000A to 0x0C80 measured in time 
        /// lengths of 10 ms, e.g 100 ms – 32.00 s and be larger than (1 + latency) * connection (max) interval;
        /// </param>
        /// <param name="eventHandlerSetupCallback">This <see cref="EventHandlerSetupCallback"/> will be called after connection has been made allowing the user to set up event handlers BEFORE CPD does its internal handling</param>
        /// <param name="skipBondingAfterConnect">TheDefault value is <c>false</c>, set to true by central to allow bonding after connect regardless of if client request pairing or not.</param>
        /// <remarks>
        /// IMPORTANT: If several arguments are set so all of the above mentioned constraints can not be honoured, a <see cref="BleConnectionException"/>
        /// will be thrown. 
        /// <br/>
        /// <br/>
        /// <b>Calculation of Connection event overhead</b>
        /// <br/>
        /// Using connection oriented communication has a radio activity overhead of 1 byte per connection interval. Moreover, in the case of a supervision failure, 
        /// NoahLINK Wireless will need to transmit 32 bytes to detect the failure. This results in the following cost per second and device:<br/>
        /// 1 byte / connection interval cost centre = 1 / (connection interval / 1000) B/sec<br/>
        /// 32 bytes / supervision timeout average part = 32 / ((supervision timeout - 0.9 * connection interval)/1000) B/sec<br/>
        /// Calculating with connection interval (x) in ms, supervision timeout (y) in ms and adding max link layer payload and round trip time overhead 
        /// [B/sec] the formula is:<br/>
        /// 47 / (x/1000) + 31 / ((y - 0.9 x )/1000) [B/sec]<br/>
        /// <br/>
        /// Multiplying the overhead of 1-5 devices plugged the same NoahLINK Wireless gives the total Connection overhead.
        /// </remarks>
        public IBleDevice ConnectToDeviceIdentity(DeviceIdentity deviceIdentity, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout, EventHandlerSetupCallback eventHandlerSetupCallback, bool skipBondingAfterConnect)
        {
            if (deviceIdentity == null)
            {
                throw new ArgumentNullException(nameof(deviceIdentity));
            }

            ((ICPDExenderHost)this).EnsureInitialized();

            Address deviceIdentityAddress = deviceIdentity.Address;
            BleAddressType addressType = deviceIdentityAddress.AddressType.MapAddressType();

            return ConnectToBleDeviceInternal(deviceIdentityAddress.ToByteArray(), addressType, minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, eventHandlerSetupCallback, deviceIdentity, skipBondingAfterConnect, null);
        }

        /// <summary>
        /// Internal method for creating a copy of a <paramref name="bleDevice"/> for querying services without changing the "original" devices location in memory.
        /// </summary>
        /// <param name="bleDevice">Structure containing bond information in case pairing was initiated previously for this <see cref="BleDevice"/></param>
        /// <returns>A cloned <see cref="BleDevice"/>, including full identity resolving keys if UserCreatedBleDevice</returns>
        public IBleDevice CreateFromBleDevice(IBleDevice bleDevice)
        {
            if (bleDevice == null)
            {
                throw new ArgumentNullException(nameof(bleDevice));
            }

            var bleDeviceInternal = bleDevice as BleDevice;

            if (bleDeviceInternal == null)
            {
                throw new ArgumentException("BleDevice expected", nameof(bleDevice));
            }

            // The copy is tracked with the other user-created devices, so Dispose of this instance
            // also disposes it.
            var device = _internalFactory.CreateBleDevice(bleDeviceInternal);

            _userCreatedDevices.AddDevice(device);

            return device;
        }

        /// <summary>
        /// Add a specific <paramref name="report"/>, which have been read from device
        /// </summary>
        /// <param name="report">The specific report to use</param>
        /// <returns></returns>
        public ScannedDeviceUpdateEventArgs AddUpdateBleDevice(LeAdvertisingReportBase report)
        {
            return _scannedDeviceRepository.UpdateDeviceScanInfo(report);
        }

        /// <summary>
        /// Create a device (slave) instance from a BTA. The CPD instance will keep track of the device object you receive back, which means, that you should
        /// dispose it yourself when no longer doing operations with it to release resources (timers etc.)
        /// </summary>
        /// <param name="address">Must be in format xx:xx:xx:xx:xx:xx where xx is a 2-digit hexadecimal number.</param>
        /// <param name="addressType">Type of address supplied. Must be one from the <see cref="BleAddressType"/> enum.</param>
        /// <returns>A BLE device instance configured with the supplied BT address.</returns>
        /// <exception cref="CPDException">Thrown if the instantiation process of the underlying device failed.</exception>
        /// <exception cref="ArgumentException">Thrown when address is <c>null</c> or no valid BT address.</exception>
        public IBleDevice CreateBleDevice(string address, BleAddressType addressType)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            Address bleAddress = Address.Parse(address, addressType.MapBleAddressType());

            return CreateBleDevice(bleAddress);
        }

        /// <summary>
        /// Create a device (slave) instance from a BTA. The CPD instance will keep track of the device object you receive back, which means, that you should
        /// dispose it yourself when no longer doing operations with it to release resources (timers etc.)
        /// </summary>
        /// <param name="address">Must be byte array with a length of 6</param>
        /// <param name="addressType">Type of address supplied. Must be one from the <see cref="BleAddressType"/> enum.</param>
        /// <returns>A BLE device instance configured with the supplied BT address.</returns>
        /// <exception cref="CPDException">Thrown if the instantiation process of the underlying device failed.</exception>
        /// <exception cref="ArgumentNullException">Thrown when address is <c>null</c></exception>
        /// <exception cref="ArgumentException">Thrown when address is different from the required 6 bytes.</exception>
        public IBleDevice CreateBleDevice(byte[] address, BleAddressType addressType)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (address.Length != 6)
            {
                throw new ArgumentException("Must be 6 bytes", nameof(address));
            }

            Address bleAddress = new Address(addressType.MapBleAddressType(), address);

            return CreateBleDevice(bleAddress);
        }

        /// <summary>
        /// Create a device (slave) instance from a Bluetooth Address. The CPD instance will keep track of the device object you receive back, which means, that you should
        /// dispose it yourself when no longer doing operations with it to release resources (timers etc.)
        /// </summary>
        /// <param name="address">The address to use when associating CPD with the instance</param>
        /// <returns>A BLE device instance configured with the supplied BT address.</returns>
        /// <exception cref="CPDException">Thrown if the instantiation process of the underlying device failed.</exception>
        /// <exception cref="ArgumentNullException">Thrown when address is <c>null</c></exception>
        /// <exception cref="ArgumentException">Thrown when address is different from the required 6 bytes.</exception>
        public IBleDevice CreateBleDevice(Address address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            ((ICPDExenderHost)this).EnsureInitialized();

            BleDevice device = _internalFactory.CreateBleDevice(_controller, address, HasRandomLocalAddress, _scannedDeviceRepository.CreateGetNextDeviceId());
            // Tracked so that Dispose of this instance disposes it if the caller does not.
            _userCreatedDevices.AddDevice(device);

            return device;
        }

        /// <summary>
        /// Create a device (slave) instance from a <see cref="DeviceIdentity"/>. The CPD instance will keep track of the device object you receive back, which means, that you should
        /// dispose it yourself when no longer doing operations with it to release resources (timers etc.).<br/>
        /// </summary>
        /// <param name="deviceIdentity">Structure containing bond information in case pairing was initiated previously for this <see cref="BleDevice"/></param>
        /// <returns>A BLE device instance configured with the supplied BT address.</returns>
        /// <exception cref="BleConnectionException">
        /// Thrown if no bonding structure is supplied in <paramref name="deviceIdentity"/>. Should be disposed while bonding was not possible.
        /// </exception>
        public IBleDevice CreateBleDevice(DeviceIdentity deviceIdentity)
        {
            if (deviceIdentity == null)
            {
                throw new ArgumentNullException(nameof(deviceIdentity));
            }

            ((ICPDExenderHost)this).EnsureInitialized();

            BleDevice device = _internalFactory.CreateBleDevice(_controller, deviceIdentity.Address, HasRandomLocalAddress, _scannedDeviceRepository.CreateGetNextDeviceId());
            _userCreatedDevices.AddDevice(device);

            // Resolves the stored identity keys on the new device. A negative result means it was
            // not resolved, and this is only logged.
            int resolveResult = device.SecurityManager.ResolveDeviceIdentity(deviceIdentity);
            Logger.Debug("Identity was {0}resolved", resolveResult < 0 ? "not " : String.Empty);

            return device;
        }

        /// <summary>
        /// Internal method that ties into CPDDeviceExtender
        /// </summary>
        /// <returns></returns>
        internal bool InternalStartPerformanceCounters()
        {
            Logger.Debug("StartPerformanceCounters()");

            ((ICPDExenderHost)this).EnsureInitialized();

            return _factory.StartPerformanceCounters();
        }

        private BleDevice ConnectToBleDeviceInternal(byte[] address, BleAddressType addressType, ushort minConnectionInterval, ushort maxConnectionInterval, ushort latency, bool highPriority, ushort supervisionTimeout, EventHandlerSetupCallback eventHandlerSetupCallback, DeviceIdentity deviceIdentity, bool skipBondingAfterConnect, BleDevice bleDevice)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (address.Length != 6)
            {
                throw new ArgumentException("Must be 6 bytes", nameof(address));
            }

            ((ICPDExenderHost)this).EnsureInitialized();

            // The address is rebuilt from the raw bytes and the mapped type, even when an existing
            // device is reused below.
            var deviceAddress = new Address(addressType.MapBleAddressType(), address);
            // A new device gets the next id from the scanned repository, so ids do not clash with
            // scanned devices.
            var device = bleDevice ?? _internalFactory.CreateBleDevice(_controller, deviceAddress, HasRandomLocalAddress, _scannedDeviceRepository.CreateGetNextDeviceId());

            // The identity must be resolved on the device before Connect.
            if (deviceIdentity != null)
            {
                int resolveResult = device.SecurityManager.ResolveDeviceIdentity(deviceIdentity);
                Logger.Debug("Resolved to Identity: {0}", resolveResult);
            }

            try
            {
                device.Connect(minConnectionInterval, maxConnectionInterval, latency, highPriority, supervisionTimeout, eventHandlerSetupCallback, skipBondingAfterConnect);

                // Added to tracking only after a successful connect. Re-adding an existing device
                // depends on UserCreatedDevices.
                _userCreatedDevices.AddDevice(device);

                return device;
            }
            catch (Exception ex)
            {
                // Only a device created inside this method is disposed on failure. A device
                // supplied by the caller stays the caller's.
                if (bleDevice == null)
                {
                    device.Dispose();
                }

                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
        }

        private static EventHandlerSetupCallback GetCallbackFromHandler(EventHandler<DisconnectEventArgs> disconnectEventHandler)
        {
            if (disconnectEventHandler == null)
            {
                return null;
            }

            // The callback is used again whenever it runs. Removing the handler before adding it
            // keeps it attached only once.
            return d =>
            {
                d.OnDisconnect -= disconnectEventHandler;
                d.OnDisconnect += disconnectEventHandler;
            };
        }

        internal IBleHostController GetController()
        {
            return _controller;
        }

        /// <summary>
        /// Event handler for CPD scan event
        /// </summary>
        /// <param name="report">The report from NLW</param>
        /// <returns><c>false</c> failure, <c>true</c> successfull</returns>
        private bool OnScanDeviceFound(LeAdvertisingReportBase report)
        {
            try
            {
                // Holds the same lock that AfterScan waits on, so scan shutdown can wait for an
                // update handler that is still running.
                lock (_waitForDevicesHandlerToFinishLock)
                {
                    ScannedDeviceUpdateEventArgs args = _scannedDeviceRepository.UpdateDeviceScanInfo(report);
                    EventHandler<ScannedDeviceUpdateEventArgs> handler = OnScannedDevicesUpdates;
                    if (handler != null)
                    {
                        Logger.Debug("Firing OnScannedDevicesUpdates event: {0}", args);
                        // User handler exceptions are handled by InvokeUserEvent or the catch
                        // below, so the scanner's callback never sees them.
                        EventHelpers.InvokeUserEvent(this, nameof(OnScannedDevicesUpdates), handler, () => args);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in CPD OnScanDeviceFound");
            }

            return false;
        }

        /// <summary>
        /// Get first instance of NoahLinkWireless
        /// </summary>
        /// <returns>The first NoahLinkWireless instance found</returns>
        private static IEnumeratedDevice GetDefaultDevice()
        {
            try
            {
                // Requires exactly one NoahLink Wireless. Detection errors are wrapped as
                // CPDException.
                using (var deviceEnumerator = new DeviceEnumerator())
                {
                    return deviceEnumerator.GetExactlyOneNoahLinkWireless();
                }
            }
            catch (NoahLinkDetectionException ex)
            {
                throw new CPDException(ex.Message, ex);
            }
        }

        private void SetSchedulingRate(double baseTime)
        {
            // The controller takes the scheduling rate in 1.25 ms units. The cast truncates, so 10
            // ms gives 8 units, 12.6 ms gives 10 units (10.08 truncated) and 20 ms gives 16 units.
            // Any base time that passed ValidateBaseTime fits in a byte.
            var rate = (int) (baseTime / 1.25);
            Logger.Debug("Setting custom BLE Scheduling rate : {0:0.00}ms ({1} units)", baseTime, rate);

            var schedulingResponse = _controller.Hci.SetSchedulingRate((byte) rate);
            if (!schedulingResponse.IsSuccess)
            {
                Logger.Warn("Error setting custom BLE scheduling rate ({0})", schedulingResponse);
            }
        }

        private void EnsureNotInitialized()
        {
            if (_controller != null)
            {
                throw new InvalidOperationException("Cannot be done after calling Initialize");
            }
        }

        #region ICPDExenderHost interface - consumed by CPDExtender

        /// <summary>
        /// A random own address is used whenever one exists, whether set by the user, generated or
        /// derived from an IRK. Otherwise the public address is used.
        /// </summary>
        OwnAddressType ICPDExenderHost.OwnAddressType => HasRandomLocalAddress ? OwnAddressType.RandomDeviceAddress : OwnAddressType.PublicDeviceAddress;

        void ICPDExenderHost.EnsureInitialized()
        {
            if (_controller == null)
            {
                throw new InvalidOperationException("Initialize must be called first");
            }

            // Initialized is not enough. An unplug or power-save state also blocks use.
            EnsureNotUsbDisconnected();
        }

        void ICPDExenderHost.BeforeScan()
        {
            ((ICPDExenderHost)this).EnsureInitialized();

            // A second scan cannot be prepared while one is running.
            EnsureScanNotRunning();

            // Prepares the repository for the new scan with the current controller and address
            // mode.
            _scannedDeviceRepository.PrepareScan(_controller, HasRandomLocalAddress);
        }

        void ICPDExenderHost.AfterScan(bool scanStopFinal)
        {
            // Cleanup happens only on a final stop of a scan that is still marked as running.
            if (IsScanning && scanStopFinal)
            {
                // Waits at most MaxWaitForDeviceHandlerOnCloseDown (1 s) for OnScanDeviceFound to
                // leave the lock. If it times out, the stop event is not freed and a warning is
                // logged.
                if (Monitor.TryEnter(_waitForDevicesHandlerToFinishLock, MaxWaitForDeviceHandlerOnCloseDown))
                {
                    try
                    {
                        _scanner.FreeScanStopEvent();
                    }
                    finally
                    {
                        Monitor.Exit(_waitForDevicesHandlerToFinishLock);
                    }
                }
                else
                {
                    Logger.Warn("OnScannedDevicesUpdates was still running when StopScan was called");
                }
            }
        }

        #endregion

        #region Methods internal to Nibelung CPD

        /// <summary>
        /// Internal consumers can access this method through <see cref="ICPDeviceEx"/> interface.
        /// </summary>
        /// <returns>Current IRK used by CPD object. 16 bytes of 0x00 if none used</returns>
        internal byte[] GetIrk()
        {
            return _irk;
        }

        /// <summary>
        /// Internal consumers can access this method through <see cref="ICPDeviceEx"/> interface.
        /// </summary>
        /// <returns>The actual local address used by the CPD instance</returns>
        internal Address GetActualLocalAddress()
        {
            // Only use real own address when not using IRK
            if (IsUsingIrk)
            {
                // A resolvable address from an IRK changes, so no fixed own address is reported.
                // Callers get null.
                return null;
            }

            if (_randomAddress == null)
            {
                // Without a random address, the controller's own public address is read and must
                // succeed.
                var response = _controller.Hci.ReadBluetoothControllerAddress();
                if (!response.IsSuccess)
                {
                    throw new CPDException("Cannot read Local BD_ADDR");
                }

                return Address.FromAddress(response.BdAddr, AddressType.PublicDeviceAddress);
            }

            return _randomAddress;
        }

        /// <summary>
        /// Generates a Resolvable Private address from the IRK and sets it on the NoahLink Wireless
        /// </summary>
        private void SetRandomAddressFromIrk()
        {
            // On a non-compatible AirLink no IRK address is generated or set, and _randomAddress
            // keeps its earlier value.
            if (_controller.AirLink.IsCompatibleAirLink)
            {
                _randomAddress = _controller.GenerateRandomBtAddress(_irk);

                Logger.Debug("Resolvable Private address generated from IRK: {0}", _randomAddress);
                Logger.Debug("Setting Random Address to {0}", _randomAddress);
                _controller.Hci.LeSetRandomAddress(_randomAddress);
            }
        }

        private void ValidateSetBluetoothAddress()
        {
            // NOTE: Firmware version 2.x and 3.x+ does not have an all-zeroes BT address. See also NL-346
            if (_controller.AirLink.IsCompatibleAirLink)
            {
                // Just to be absolutely certain - forcing the BT address to [FF:FF:FF:FF:FF:FF] is never a valid option
                // NOTE: This should be fixed in the firmware. See also NL-346
                if (!_controller.IsValidBluetoothAddress())
                {
                    Logger.Warn("NoahLINK Wireless does not have a valid Bluetooth Address");

                    // generate a random one if we didn't set it before...
                    if (_randomAddress == null)
                    {
                        // A user-set address is kept. A random one is generated only when none
                        // exists.
                        _randomAddress = _controller.GenerateRandomBtAddress(null);
                    }

                    Logger.Info("Static Random address generated: {0}", _randomAddress.AddressBytesAsString());
                }

                // A random address is written to the controller whenever one exists, even when the
                // controller's own address is valid.
                if (_randomAddress != null)
                {
                    Logger.Debug("Setting Static Random Address to {0}", _randomAddress);
                    _controller.Hci.LeSetRandomAddress(_randomAddress);
                }
            }
        }
        #endregion

        #region Private event handlers

        /// <summary>
        /// Will be called by framework when NLW plug / unplug.
        /// </summary>
        private void OnAirLinkPlugUnplugEvent(object sender, BusEventArgs e)
        {
            Logger.Debug("OnAirLinkPlugUnplugEvent event : {0}", e);
            if (e.EventType == BusEventType.UnplugEvent)
            {
                Logger.Debug("USB-Disconnect event received");

                // Set first so EnsureNotUsbDisconnected rejects new calls while the cleanup below
                // runs.
                _usbDisconnected = true;

                // Open devices are told the USB link is gone, and bus monitoring is stopped.
                SetValidationStateForAllOpenDevices(false);

                // The enumerated device is reported as invalid, so a new instance cannot pick it
                // up.
                SetEnumeratedDeviceIsAvailable(AvailableReason.InvalidDevice);

                // Stops the scan with the unplug reason and raises OnScanStopped even if no scan
                // was running.
                _scanner?.StopScanning(ScanStopReason.NoahLinkDisconnected);
                FireScanStoppedEvent(ScanStopReason.NoahLinkDisconnected);

                // Raised with BeginInvoke, so the user handler runs off the bus event thread.
                EventHelpers.InvokeUserEvent(this, nameof(OnUSBDisconnect), OnUSBDisconnect,
                                                        () => new USBDisconnectEventArgs(UsbDisconnectReason.BusDisconnect),
                                                        InvokeMethod.InParallelAsync);
            }
        }

        /// <summary>
        /// Handles BUS Listener PowerModeChanged events
        /// </summary>
        /// <param name="s">Caller</param>
        /// <param name="e">Parameters</param>
        private void OnPowerModeChangedEvent(object s, PowerModeChangedEventArgs e)
        {
            Logger.Debug("OnPowerModeChangedEvent event : Mode = {0}", e.Mode);

            switch (e.Mode)
            {
                // Windows is resuming from a power suspension. Similar to a USB reconnect.
                case PowerModes.Resume:

                    // Resume clears only the power-save flag. An earlier unplug stays set, so
                    // IsInitialized remains false after it.
                    SetValidationStateForAllOpenDevices(true);
                    _IsInPowerSaveMode = false;
                    EventHelpers.InvokeUserEvent(this, nameof(OnUSBResume), OnUSBResume,
                                                            new USBResumeEventArgs(),
                                                            InvokeMethod.InParallelAsync);
                    break;
                // Powering down, needs to handle possible ongoing operations accordingly.
                case PowerModes.Suspend:

                    // Set before devices are marked invalid, so calls arriving during the cleanup
                    // already fail with the power-save message.
                    _IsInPowerSaveMode = true;
                    SetValidationStateForAllOpenDevices(false);
                    // Suspend is reported through the same disconnect event as an unplug, using
                    // the PowerSaveMode reason.
                    EventHelpers.InvokeUserEvent(this, nameof(OnUSBDisconnect), OnUSBDisconnect,
                                                            new USBDisconnectEventArgs(UsbDisconnectReason.PowerSaveMode),
                                                            InvokeMethod.InParallelAsync);
                    break;
            }
        }

        private void SetValidationStateForAllOpenDevices(bool isValid)
        {
            var devices = AllOpenDevices();
            // Only devices that implement IBleDeviceEx can be marked. Others are skipped.
            foreach (IBleDeviceEx device in devices.OfType<IBleDeviceEx>())
            {
                if (isValid)
                {
                    device.MarkUsbConnected();
                }
                else
                {
                    device.MarkUsbDisconnected();
                }
            }

            // Bus monitoring is restarted when devices become valid again and stopped when they
            // are invalidated. This is also why an unplug stops further bus events.
            if (isValid)
            {
                // Workaround for some strange driver specifics
                _factory.AirLinkBusManager.StartMonitor(MonitorFlags);
            }
            else
            {
                _factory.AirLinkBusManager.StopMonitor();
            }
        }

        private IEnumerable<IBleDevice> AllOpenDevices()
        {
            // Union drops a device that appears in both collections, so it is disconnected or
            // marked only once.
            return _scannedDeviceRepository.GetDevices().Union(_userCreatedDevices.IterateDevices());
        }

        // ReSharper disable once InconsistentNaming
        private void FireScanTimeoutEvent()
        {
            Logger.Debug("OnScanTimeout event");
            EventHelpers.InvokeUserEvent(this, nameof(OnScanTimeout), OnScanTimeout, InvokeMethod.InParallelAsync);
            FireScanStoppedEvent(ScanStopReason.Timeout);
        }

        private void FireScanStoppedEvent(ScanStopReason stopReason)
        {
            Logger.Debug($"OnScanStopped({stopReason}) event");
            EventHelpers.InvokeUserEvent(this, nameof(OnScanStopped), OnScanStopped, () => new ScanStoppedEventArgs(stopReason), InvokeMethod.InParallelAsync);
        }

        private void FireOnLeDataLengthChangeEvent(object sender, LeDataLengthChangeEventArgs e)
        {
            Logger.Debug($"OnLeDataLengthChangeEvent event:\r\n{e}");

            // Only scanned devices are searched, by live connection handle. If none matches, the
            // event is dropped.
            BleDevice device = _scannedDeviceRepository.GetDevices().FirstOrDefault(d => d.IsConnected && d.ConnectionHandle == e.ConnectionHandle.Value);
            device?.FireOnLeDataLengthChangeEvent(e);
        }

        private static void DefaultIndicationHandler(ServerValueEventArgs e)
        {
            Logger.Debug("Default CPD indication handler called. Sending ACK");
            // Acknowledges every indication that reaches this handler, so the remote device does
            // not wait for a confirmation.
            e.SignalIndicationAck();
        }

        #endregion

        #region Helper methods
        private void EnsureScanRunning()
        {
            if (!IsScanning)
            {
                throw new CPDException("Scan is not running");
            }
        }

        private void EnsureScanNotRunning()
        {
            if (IsScanning)
            {
                throw new CPDException("Scan is already running");
            }
        }

        private void EnsureNotUsbDisconnected()
        {
            if (_usbDisconnected)
            {
                throw new UsbNotConnectedException("NoahLINK Wireless disconnected");
            }

            if (_IsInPowerSaveMode)
            {
                throw new UsbNotConnectedException("NoahLINK Wireless disconnected after Power-save mode");
            }
        }

        private void SetEnumeratedDeviceIsAvailable(AvailableReason reason, string reasonText = null)
        {
            _enumeratedDeviceEx.SetIsAvailable(reason, reasonText);
        }

        private void CleanupManuallyCreatedDevices()
        {
            bool firstLog = true;
            // Only concrete BleDevice instances are disposed. The log header is written once, and
            // only when there is at least one device.
            foreach (BleDevice device in _userCreatedDevices.IterateDevices().OfType<BleDevice>())
            {
                if (firstLog)
                {
                    Logger.Debug("CPD Cleaning Service: Disconnecting and Disposing manually created IBleDevice instances that you forgot about:");
                    firstLog = false;
                }

                device.Dispose();
            }
        }

        private static void DumpStartupInfo()
        {
            if (Logger.IsDebugEnabled)
            {
                try
                {
                    var runtimeInfoDumper = new RuntimeInfoDumper();
                    Logger.Debug("Startup Runtime Info:\r\n{0}", runtimeInfoDumper.GetRuntimeInfo(() => RuntimeInfoDumperReferences.GetNibelungReferences()));
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "Failed to get Startup Runtime info");
                }
            }
        }

        #endregion

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            if (_disposed)
            {
                return $"CPDevice instance: 0x{_objectId:X4} - DISPOSED";
            }

            return $"CPDevice instance: 0x{_objectId:X4}";
        }

        #region Dispose

        private void DisposeInternals()
        {
            // User-created devices are disposed first, while the scanner, extender and factory
            // they may rely on still exist.
            CleanupManuallyCreatedDevices();
            _userCreatedDevices.Dispose();
            _scanner?.Dispose();

            DisposeExtender();

            _scannedDeviceRepository.Dispose();

            // The factory is disposed before the device it was built on.
            DisposeFactory();
            DisposeDevice();
        }

        private void UnsubscribeHciEvents()
        {
            if (_controller != null)
            {
                _controller.HciEvents.OnLeDataLengthChange -= FireOnLeDataLengthChangeEvent;
                _controller.Hci.OnResetAllConnections -= HciOnResetAllConnections;
            }
        }

        private void DisposeExtender()
        {
            ICPDExtender temp = _extender;
            if (temp != null)
            {
                temp.Dispose();
                _extender = null;
            }
        }

        private void DisposeFactory()
        {
            INibelungAbstractFactory temp = _factory;
            if (temp != null)
            {
                // The handler is removed before disposing, so a late bus event cannot reach a
                // half-disposed instance.
                temp.AirLinkBusManager.OnAirLinkUSBEvent -= OnAirLinkPlugUnplugEvent;
                temp.Dispose();
                _factory = null;
            }
        }

        private void DisposeDevice()
        {
            if (_device != null)
            {
                // A device this instance picked itself (no device passed in) is owned and disposed
                // here. A caller's device is only closed, and only if it was not already
                // initialized when passed in.
                if (!_wasInitializedWithDevice)
                {
                    _device.Dispose();
                    SetEnumeratedDeviceIsAvailable(AvailableReason.Unknown);
                }
                else
                {
                    // Device was opened by us, so close it here.
                    // Otherwise the caller has opened it, so let him close, but still reset status on the enumerated device
                    if (!_wasInitializedWithInitializedDevice)
                    {
                        _device.Close();
                    }
                    SetEnumeratedDeviceIsAvailable(AvailableReason.Available);
                }
                _device = null;
            }
        }

        private void Dispose(bool disposing)
        {
            // Runs only once. Later calls do nothing.
            if (disposing && !_disposed)
            {
                Logger.Debug("CPDevice Dispose. CPDevice instance: Object-Id: 0x{0:X4}", _objectId);

                SystemEvents.PowerModeChanged -= OnPowerModeChangedEvent;

                // Scanning stops and HCI handlers are removed only for BLE-compatible hardware.
                if (IsDeviceBleCompatible(_enumeratedDeviceEx))
                {
                    StopScanning();
                    UnsubscribeHciEvents();
                }

                DisposeInternals();

                // Clearing the user events drops references to subscribers and stops late events
                // after Dispose.
                OnScannedDevicesUpdates = null;
                OnScanStopped = null;
                OnUSBDisconnect = null;
                OnUSBResume = null;
                OnScanTimeout = null;

                // With no controller, IsInitialized is false and EnsureInitialized throws from now
                // on.
                _controller = null;
                _scanner = null;

                _disposed = true;
            }
        }

        /// <summary>
        /// This will destroy the CPD instance – you cannot use this CPD instance afterwards. 
        /// Also, this will destroy any references you have to IBleDevice instances created with the call to <see cref="CreateBleDevice(string, BleAddressType)"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Local fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Upper limit AfterScan waits for a running scan-update handler.
        /// </summary>
        private static readonly TimeSpan MaxWaitForDeviceHandlerOnCloseDown = TimeSpan.FromSeconds(1);

        private const BusMonitorFlags MonitorFlags = BusMonitorFlags.MonitorPlugEvent | BusMonitorFlags.MonitorUnplugEvent;

        private IDevice _device;

        private readonly IEnumeratedDeviceEx _enumeratedDeviceEx;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private readonly ICPDNibelungFactory _cpdNibelungFactory;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private readonly ICpdInternalFactory _internalFactory;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private ICPDExtender _extender;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private INibelungAbstractFactory _factory;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private IBleHostController _controller;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ScannedDeviceRepository _scannedDeviceRepository;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly UserCreatedDevices _userCreatedDevices;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TestMethods _testMethods;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DeviceScanner _scanner;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _waitForDevicesHandlerToFinishLock;


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _wasInitializedWithDevice;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _wasInitializedWithInitializedDevice;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] _irk;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _disposed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly long _objectId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Address _randomAddress;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _usbDisconnected;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _IsInPowerSaveMode;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _withoutAfh;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _withoutScanReportMerge;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _withoutSignalling;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _withAsynchronousIo;



        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private static int _instanceCounter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _baseTimeInMs;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<CommandOpcode, TimeSpan> _specificCommandStatusTimeOut;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<CommandOpcode, TimeSpan> _specificCommandCompletedTimeOut;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan? _specificCommandCompletedControllerOnlyTimeout;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan? _coCSendTimeout;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan? _coCDisconnectTimeout;

        /// <summary>
        /// Maximum number of high priority connections allowed to be created with CPD
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _maxNumberOfHighPriorityConnections;

        /// <summary>
        /// Maximum number of low priority connections allowed to be created with CPD
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _maxNumberOfLowPriorityConnections;

        /// <summary>
        /// Minimum connection interval allowed to be set with for any connection
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _minConnectionInterval;

        /// <summary>
        /// See <see cref="CoreParameters.Handle_BLE_LowPriority_MaxCELength"/>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _lowPriorityMaxCeLength;

        /// <summary>
        /// See <see cref="CoreParameters.Handle_BLE_HighPriority_MaxCELength"/>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _highPriorityMaxCeLength;

        /// <summary>
        /// Default base-time for connection intervals, if not adjusted with <see cref="Initialize(double)"/> or <see cref="Initialize(byte[],double)"/> 
        /// </summary>
        private const double DefaultSchedulingBaseTimeMs = 10.0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan _connectionTimeout;

        private IConnectionsInfo _connectionsInfo;


        #endregion

        #region TEST

        /// <summary>
        /// Contains access methods and properties for testing
        /// </summary>
        public class TestMethods
        {
            private readonly CPDevice _cpd;

            #region TEST OVERRIDES
            private int? _connectionHighPriorityBuffers;
            private int? _connectionLowPriorityBuffers;

            /// <summary>
            /// Max CE Length for high priority connections
            /// </summary>
            private int? _maxCeLength;

            /// <summary>
            /// Override of <see cref="CoreParameters.Handle_BLE_HighPriority_MaxCELength"/> and <see cref="CoreParameters.Handle_BLE_LowPriority_MaxCELength"/>
            /// </summary>
            public int? MaxCeLength
            {
                get { return _maxCeLength; }
                set
                {
                    CPDevice.Logger.Debug($"TEST OVERRIDE: Max CE Length : {value}");

                    _maxCeLength = value;
                }
            }


            /// <summary>
            /// Removes the AFH parameter from the feature flags.<br/>
            /// Warning: Setting this must be done before any initialization takes place. Otherwise it will have no affect.
            /// </summary>
            public bool WithoutAfh
            {
                get
                {
                    return _cpd._withoutAfh;
                }
                set
                {
                    _cpd.EnsureNotInitialized();

                    if (value)
                    {
                        CPDevice.Logger.Debug("TEST OVERRIDE: AFH disabled!");
                    }
                    _cpd._withoutAfh = value;
                }
            }

            /// <summary>
            /// Removes the ScanReportMerge parameter from the feature flags.<br/>
            /// Warning: Setting this must be done before any initialization takes place. Otherwise it will have no affect.
            /// </summary>
            public bool WithoutScanReportMerge
            {
                get
                {
                    return _cpd._withoutScanReportMerge;
                }
                set
                {
                    _cpd.EnsureNotInitialized();

                    if (value)
                    {
                        CPDevice.Logger.Debug("TEST OVERRIDE: Scan Report Merge disabled!");
                    }
                    _cpd._withoutScanReportMerge = value;
                }
            }

            /// <summary>
            /// Removes the Signalling parameter from the feature flags.<br/>
            /// Warning: Setting this must be done before any initialization takes place. Otherwise it will have no affect.
            /// </summary>
            public bool WithoutSignalling
            {
                get
                {
                    return _cpd._withoutSignalling;
                }
                set
                {
                    _cpd.EnsureNotInitialized();

                    if (value)
                    {
                        CPDevice.Logger.Debug("TEST OVERRIDE: Signalling disabled!");
                    }
                    _cpd._withoutSignalling = value;
                }
            }

            /// <summary>
            /// Sets flag to use asynchronous IO
            /// </summary>
            public bool WithAsynchronousIo
            {
                get
                {
                    return _cpd._withAsynchronousIo;
                }
                set
                {
                    _cpd.EnsureNotInitialized();

                    CPDevice.Logger.Debug("TEST OVERRIDE: WithAsynchronousIo set: {0}", value);

                    _cpd._withAsynchronousIo = value;
                }
            }
            #endregion
            /// <summary>
            /// Internal constructor
            /// </summary>
            /// <param name="cpd"></param>
            internal TestMethods(CPDevice cpd)
            {
                _cpd = cpd;
            }

            /// <summary>Loads the attribute database from the specified file.</summary>
            /// <param name="file">
            /// 	<para>The stream reader used to read the attribute data base definition.</para>
            /// </param>
            public void LoadGattDatabase(StreamReader file)
            {
                if (file == null)
                {
                    throw new ArgumentNullException(nameof(file));
                }

                ((ICPDExenderHost)_cpd).EnsureInitialized();

                ApiLoggingHelpers.LogApiCall(CPDevice.Logger, "LoadGattDatabase: <stream>");

                _cpd._factory.GattServer.LoadDatabase(file);
            }

            /// <summary>Loads the attribute database from the specified file.</summary>
            /// <param name="fileName">
            /// 	<para>The file name of the attribute data base definition.</para>
            /// </param>
            public void LoadGattDatabase(string fileName)
            {
                if (fileName == null)
                {
                    throw new ArgumentNullException(nameof(fileName));
                }

                ((ICPDExenderHost)_cpd).EnsureInitialized();

                ApiLoggingHelpers.LogApiCall(CPDevice.Logger, "LoadGattDatabase: " + fileName);

                using (var fileStream = new FileStream(fileName, FileMode.Open))
                {
                    using (var fileReader = new StreamReader(fileStream))
                    {
                        LoadGattDatabase(fileReader);
                    }
                }
            }

            public static DeviceIdentity CreateDeviceIdentity(Address address, ushort ediv, byte[] irk, byte[] ltk, byte[] rand, byte[] csrk, Address fakeAddress, int loadedVersion)
            {
                return new DeviceIdentity(address, ediv, irk, ltk, rand, csrk, fakeAddress, loadedVersion);
            }

            /// <summary>
            /// Add address to device background scanning whitelist. A BLE device that is on the whitelist will be able to connect to NoahLINK Wireless in addition to
            /// allow background scanning report it in the background.
            /// You cannot use this if the CPD instance is configured to use random address as then the client cannot 
            /// </summary>
            /// <param name="address">The address</param>
            /// <exception cref="CPDException">
            /// If the scan is running or if there is no connection to NoahLINK Wireless
            /// </exception>
            /// <exception cref="NotSupportedException">
            /// If the firmware does not have this enabled
            /// </exception>
            /// <exception cref="ArgumentNullException">If <paramref name="address"/> is <c>null</c></exception>
            public void AddToWhitelist(string address)
            {
                if (address == null)
                {
                    throw new ArgumentNullException(nameof(address));
                }

                AddToWhitelist(WhitelistAddressStringToAddress(address));
            }

            /// <summary>
            /// Add address to device background scanning whitelist. A BLE device that is on the whitelist will be able to connect to NoahLINK Wireless in addition to
            /// allow background scanning report it in the background.
            /// You cannot use this if the CPD instance is configured to use random address as then the client cannot 
            /// </summary>
            /// <param name="address">The address</param>
            /// <exception cref="CPDException">
            /// If the scan is running or if there is no connection to NoahLINK Wireless
            /// </exception>
            /// <exception cref="NotSupportedException">
            /// If the firmware does not have this enabled
            /// </exception>
            /// <exception cref="ArgumentNullException">If <paramref name="address"/> is <c>null</c></exception>
            public void AddToWhitelist(Address address)
            {
                if (address == null)
                {
                    throw new ArgumentNullException(nameof(address));
                }

                VerifyWhitelistAddress(address);

                EnsureWhitelistAvailable();

                _cpd._controller.Hci.LeAddDeviceToWhiteList(address);
                // The scanner is told a whitelist is active only after the controller accepted the
                // address.
                _cpd._scanner.UsingWhitelist = true;
            }

            /// <summary>
            /// Clears the device background scanning whitelist. A cleared whitelist will no longer give background
            /// information during <see cref="CPDevice.StartScanning(bool)"/> and <see cref="CPDevice.StartScanning(StartScanParameters)"/>
            /// You cannot use this if the CPD instance is configured to use random address as then the client cannot 
            /// manipulate this list.
            /// </summary>
            public void ClearWhitelist()
            {
                try
                {
                    EnsureWhitelistAvailable();

                    _cpd._controller.Hci.LeClearWhiteList();
                }
                finally
                {
                    // In finally, so the scanner stops using the whitelist even when clearing it
                    // fails or is refused.
                    _cpd._scanner.UsingWhitelist = false;
                }
            }

            /// <summary>
            /// Removes an address from device background scanning whitelist. A cleared whitelist will no longer give background
            /// information during <see cref="CPDevice.StartScanning(bool)"/> and <see cref="CPDevice.StartScanning(StartScanParameters)"/>
            /// You cannot use this if the CPD instance is configured to use random address as then the client cannot 
            /// manipulate this list.
            /// </summary>
            /// <param name="address">The address</param>
            /// <exception cref="ArgumentNullException">If <paramref name="address"/> is <c>null</c></exception>
            public void RemoveFromWhitelist(string address)
            {
                if (address == null)
                {
                    throw new ArgumentNullException(nameof(address));
                }

                EnsureWhitelistAvailable();

                _cpd._controller.Hci.LeRemoveDeviceFromWhiteList(WhitelistAddressStringToAddress(address));
            }

            /// <summary>
            /// Removes an address from device background scanning whitelist. A cleared whitelist will no longer give background
            /// information during <see cref="CPDevice.StartScanning(bool)"/> and <see cref="CPDevice.StartScanning(StartScanParameters)"/>
            /// You cannot use this if the CPD instance is configured to use random address as then the client cannot 
            /// manipulate this list.
            /// </summary>
            /// <param name="address">The address</param>
            /// <exception cref="CPDException">
            /// If the scan is running.
            /// If there is no connection to NoahLINK Wireless
            /// If the firmware does not have this enabled
            /// </exception>
            /// <exception cref="ArgumentNullException">If <paramref name="address"/> is <c>null</c></exception>
            public void RemoveFromWhitelist(Address address)
            {
                if (address == null)
                {
                    throw new ArgumentNullException(nameof(address));
                }

                VerifyWhitelistAddress(address);

                ((ICPDExenderHost) _cpd).EnsureInitialized();

                _cpd._controller.Hci.LeRemoveDeviceFromWhiteList(address);
            }


            /// <summary>
            /// Sets the device background scanning whitelist. All previous whitelist addresses are overwritten and if 
            /// <paramref name="addresses"/> is <c>null</c> the whitelist will be cleared.
            /// A non-empty whitelist will give background
            /// information during <see cref="CPDevice.StartScanning(bool)"/> and <see cref="CPDevice.StartScanning(StartScanParameters)"/>
            /// You cannot use this if the CPD instance is configured to use random address as then the client cannot 
            /// manipulate this list.
            /// </summary>
            /// <param name="addresses">The address</param>
            /// <exception cref="CPDException">
            /// If the scan is running.
            /// If there is no connection to NoahLINK Wireless
            /// If the firmware does not have this enabled
            /// </exception>
            public void SetWhitelist(IEnumerable<Address> addresses)
            {
                if (addresses == null)
                {
                    ClearWhitelist();
                    return;
                }

                // Materialized once, so the addresses that are verified are the same ones sent to
                // the controller.
                var list = addresses.ToList();
                foreach(Address address in list)
                {
                    VerifyWhitelistAddress(address);
                }

                EnsureWhitelistAvailable();

                // Replaces the whole list in one command.
                _cpd._controller.Hci.SetWhiteList(list);
                _cpd._scanner.UsingWhitelist = true;
            }

            /// <summary>
            /// Sets the device background scanning whitelist. All previous whitelist addresses are overwritten and if 
            /// <paramref name="addresses"/> is <c>null</c> the whitelist will be cleared.
            /// A non-empty whitelist will give background
            /// information during <see cref="CPDevice.StartScanning(bool)"/> and <see cref="CPDevice.StartScanning(StartScanParameters)"/>
            /// You cannot use this if the CPD instance is configured to use random address as then the client cannot 
            /// manipulate this list.
            /// </summary>
            /// <param name="addresses">The address</param>
            /// <exception cref="CPDException">
            /// If the scan is running.
            /// If there is no connection to NoahLINK Wireless
            /// If the firmware does not have this enabled
            /// </exception>
            /// <exception cref="ArgumentException">If one of <paramref name="addresses"/> is not a valid address</exception>
            public void SetWhitelist(IEnumerable<string> addresses)
            {
                SetWhitelist(addresses?.Select(WhitelistAddressStringToAddress));
            }

            /// <summary>
            /// Sets the device background scanning whitelist. All previous whitelist addresses are overwritten.
            /// A non-empty whitelist will give background
            /// information during <see cref="CPDevice.StartScanning(bool)"/> and <see cref="CPDevice.StartScanning(StartScanParameters)"/>
            /// You cannot use this if the CPD instance is configured to use random address as then the client cannot 
            /// manipulate this list.
            /// </summary>
            /// <param name="addresses">The address</param>
            /// <exception cref="CPDException">
            /// If the scan is running.
            /// If there is no connection to NoahLINK Wireless
            /// If the firmware does not have this enabled
            /// </exception>
            /// <exception cref="ArgumentException">If one of <paramref name="addresses"/> is not a valid address</exception>
            public void SetWhitelist(params Address[] addresses)
            {
                SetWhitelist((IEnumerable<Address>)addresses);
            }

            /// <summary>
            /// Sets the device background scanning whitelist. All previous whitelist addresses are overwritten. 
            /// A non-empty whitelist will give background
            /// information during <see cref="CPDevice.StartScanning(bool)"/> and <see cref="CPDevice.StartScanning(StartScanParameters)"/>
            /// You cannot use this if the CPD instance is configured to use random address as then the client cannot 
            /// manipulate this list.
            /// </summary>
            /// <param name="addresses">The address</param>
            /// <exception cref="CPDException">
            /// If the scan is running.
            /// If there is no connection to NoahLINK Wireless
            /// If the firmware does not have this enabled
            /// </exception>
            /// <exception cref="ArgumentException">If one of <paramref name="addresses"/> is not a valid address</exception>
            public void SetWhitelist(params string[] addresses)
            {
                SetWhitelist((IEnumerable<string>)addresses);
            }

            /// <summary>
            /// Override the number of concurrent connection buffers for the specific high priority connections (phone call quality)
            /// and low priority (non phone call quality) connections. 
            /// </summary>
            /// <param name="connectionHighPriorityBuffers">The number of high priority buffers </param>
            /// <param name="connectionLowPriorityBuffers">The number of low priority buffers</param>
            public void SetConnectionBuffers(int connectionHighPriorityBuffers, int connectionLowPriorityBuffers)
            {
                _connectionHighPriorityBuffers = connectionHighPriorityBuffers;
                _connectionLowPriorityBuffers = connectionLowPriorityBuffers;

                CPDevice.Logger.Info($"*** Override: SetConnectionBufers(high: {_connectionHighPriorityBuffers}, low: {_connectionLowPriorityBuffers})");
            }

            internal ConnectionBufferPriorities GetConnectionBuffers()
            {
                // The override applies only when both counts are set. Otherwise the default
                // allocator is kept.
                if (!_connectionHighPriorityBuffers.HasValue || !_connectionLowPriorityBuffers.HasValue)
                {
                    return null;
                }

                // The constructor takes the low count first, then the high count.
                return new ConnectionBufferPriorities(_connectionLowPriorityBuffers.Value, _connectionHighPriorityBuffers.Value);
            }

            #region Helpers
            private static Address WhitelistAddressStringToAddress(string address)
            {
                // Whitelist strings are always parsed as public addresses.
                return Address.Parse(address, AddressType.PublicDeviceAddress);
            }

            private static void VerifyWhitelistAddress(Address address)
            {
                // CPD Specification: I must be able to add any address to the whitelist
                // Hence, no additional verifications here
            }
            #endregion

            private void EnsureWhitelistAvailable()
            {
                ((ICPDExenderHost)_cpd).EnsureInitialized();
                // The whitelist cannot be changed while a scan is running.
                _cpd.EnsureScanNotRunning();
            }

            internal class ConnectionBufferPriorities
            {
                public ConnectionBufferPriorities(int lowPriorityBuffers, int highPriorityBuffers)
                {
                    LowPriorityBuffers = lowPriorityBuffers;
                    HighPriorityBuffers = highPriorityBuffers;
                }

                public int LowPriorityBuffers { get; }

                public int HighPriorityBuffers { get; }
            }
        }

        #endregion
    }
}
