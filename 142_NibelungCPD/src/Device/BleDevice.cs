using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Nibelung.CPD.Device.COC;
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.GATT;
using Nibelung.CPD.Helpers;
using Nibelung.CPD.Internal;
using Nibelung.Domain;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.ATT.Exceptions.Response;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.ATT.Response;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Communication.Base.HCI.Events;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.GATT;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.HCI.Domain;
using CyveZo.Nibelung.HCI.Exceptions;
using CyveZo.Nibelung.SMP.Exceptions;

namespace Nibelung.CPD.Device
{
    internal sealed class BleDevice : IBleDeviceEx, IBleDevice, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IBleHostController _controller;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CPDevice _cpDevice;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IConnection _connection { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SecurityManager _securityManager;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly HashSet<Uuid> _specificServiceDiscovered;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ServiceCollection _gattServices;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly AdDataStore _adDataStore;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort? _deviceAppearance;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _usesRandomAddress;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Address _address;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Address LocalResolvableAddress;

        private readonly int _deviceId;

        private readonly long _objectId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<CoChannel> _dynamicChannels;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IL2CapSignallingController _l2CapSignallingController;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ConnectionOrientedChannelSettings _defaultCoCSettings;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _fullDiscoverDone;

        private bool _usbDisconnected;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isHighPriority;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan _coCConnectTimeout;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _mtuSizeNegotiated;

        /// <summary>
        ///     Occurs when a device has been disconnected
        /// </summary>
        public event EventHandler<DisconnectEventArgs> OnDisconnect;

        /// <summary>
        ///     Occurs when the packet length has been updated
        /// </summary>
        public event EventHandler<PacketLengthUpdateEventArgs> OnPacketLengthUpdate;

        /// <summary>
        ///     Occurs when the devices connection parameters have changed
        /// </summary>
        public event EventHandler<ConnectionUpdatedEventArgs> OnConnectionParametersUpdated;

        /// <summary>
        ///     Occurs when the device requests an update to its connection parameters.<br/>
        ///     A <see cref="ConnectionUpdateParametersEventArgs"/> parameter will be supplied
        ///     containing the reqeusted parameters.<br/>
        ///     The peripheral may start the update procedure, if <see
        ///     cref="ConnectionUpdateParametersEventArgs.CancelUpdate"/> is false, after the
        ///     callback is invoked. If <see
        ///     cref="ConnectionUpdateParametersEventArgs.CancelUpdate"/> is true then the update
        /// will be canceled.<br/>
        ///     The <see cref="ConnectionUpdateParametersEventArgs"/> parameter may be updated during
        ///     the callback. The peripheral will apply the updates, if
        ///     <see cref="ConnectionUpdateParametersEventArgs.CancelUpdate"/> is false.
        ///     <note>
        ///         Canceling an update procedure may result in a disconnect, if the subordinate
        ///         does not regard the request required.<br/>
        ///         Disconnection can be avoided by changing the connection parameters locally using
        ///         and explicit call to <see cref="IBleDevice.UpdateConnectionParameters"/> making
        ///         the suscequenct update procedure unnecessary.
        ///     </note>
        /// </summary>
        public event EventHandler<ConnectionUpdateParametersEventArgs> OnConnectionParametersUpdateRequested;

        /// <summary>
        ///     Occurs when an MTU size change occures
        /// </summary>
        public event EventHandler<MtuSizeChangedEventArgs> OnMtuSizeChanged;

        /// <summary>
        ///     Dynamic channel creation requests arriving on the L2CAP Signaling
        ///     channel as received from the peripheral
        /// </summary>
        public CoCConnectionRequestDelegate OnCoCConnectionRequest { get; set; }

        #region IBleDeviceEx implementation

        [DebuggerStepThrough]
        [EditorBrowsable(EditorBrowsableState.Never)]
        T IBleDeviceEx.GetByType<T>()
        {
            if (typeof (T) == typeof (IConnection))
            {
                return _connection as T;
            }

            if (typeof (T) == typeof (IAttController))
            {
                return _connection.GetAttController() as T;
            }

            if (typeof (T) == typeof (ICPDevice))
            {
                return _cpDevice as T;
            }

            if (typeof (T) == typeof (IL2CapSignallingController))
            {
                return _l2CapSignallingController as T;
            }

            return default(T);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        ConnectionHandle IBleDeviceEx.ConnectionHandle
        {
            get { return _connection.ConnectionHandle; }
        }

        [DebuggerStepThrough]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IBleDeviceEx.MarkUsbDisconnected()
        {
            _usbDisconnected = true;
        }

        [DebuggerStepThrough]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IBleDeviceEx.MarkUsbConnected()
        {
            _usbDisconnected = false;
        }

        [DebuggerStepThrough]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IBleDeviceEx.SetCoCSettings(ConnectionOrientedChannelSettings settings)
        {
            // A null value is rejected. A live signalling controller takes the new settings at
            // once, and later connections get them through SetConnection.
            _defaultCoCSettings = settings ?? throw new ArgumentNullException(nameof(settings));
            if (_l2CapSignallingController != null)
            {
                _l2CapSignallingController.Settings = _defaultCoCSettings;
            }

            Logger.Debug($"=== NEW CoC Settings ===\r\n{_defaultCoCSettings}");
        }

        [DebuggerStepThrough]
        [EditorBrowsable(EditorBrowsableState.Never)]
        int IBleDeviceEx.ExchangeMtuRequest(ushort requestedMtuSize)
        {
            ApiLoggingHelpers.LogApiCall(Logger, $"CPD ExchangeMtuRequest(requestedMtuSize: {requestedMtuSize})");

            var connection = EnsureConnected();

            // This doesn't need to have a connection state lock timeout. If the
            // connection is lost, the underlying worker processing callbacks will
            // terminate waiting for a response for us with an exception. 
            try
            {
                // Any failure other than an ATT timeout falls back to the minimum ATT MTU and does
                // not disconnect.
                var result = connection.GetAttController().ExchangeMtuRequest(requestedMtuSize);
                Logger.Debug("ATT-MTU Size negotiated to : {0}", result);
                return result.ServerMTU;
            }
            catch (AttCommandCanceledException aex)
            {
                Logger.Warn(aex, "Exchange ATT-MTU size ATT TIMEOUT for " +
                                 "Connection Handle: {0}, Error: {1}", connection.ConnectionHandle,
                    aex.Message);
                // An ATT timeout leaves the bearer unusable, so the link is dropped before
                // throwing.
                DisconnectOnUsersBehalf();
                throw new CPDException("NegotiateMTU() ATT timeout", aex);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Exchange ATT-MTU size failed for " +
                                "Connection Handle: {0}, Error: {1}", connection.ConnectionHandle,
                    ex.Message);
                return AttConsts.MinMTUSize;
            }
        }

        [DebuggerStepThrough]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IBleDeviceEx.Disconnect(byte reason)
        {
            if (IsDisposed)
            {
                return;
            }

            DisconnectInternal(reason, true);
        }

        #endregion

        #region APIs

        internal bool IsDisposed { get; private set; }

        /// <summary>
        ///     The device associated with this Bluetooth device,
        ///     having been discovered by a scan process
        /// </summary>
        public ICPDevice CpDevice => _cpDevice;

        /// <summary>
        ///     The active connection handle to the device. This is undefined if the device
        ///     is not connected
        /// </summary>
        internal int ConnectionHandle
        {
            [DebuggerStepThrough]
            get { return EnsureConnected().ConnectionHandle.Value; }
        }

        /// <summary>
        ///     The unique address of the device as known by the NoahLINK Wireless device
        /// </summary>
        public string Address
        {
            [DebuggerStepThrough]
            get
            {
                return _address.AddressBytesAsString();
            }
        }

        /// <summary>
        ///  The actual unique address of the device as known by the Bluetooth 
        ///  standard. Will reflect the actual on air path to the device
        /// </summary>
        public Address ActualAddress
        {
            [DebuggerStepThrough]
            get
            {
                return _address;
            }
        }

        /// <summary>
        /// Simplified public address type
        /// </summary>
        public BleAddressType AddressType
        {
            [DebuggerStepThrough]
            get
            {
                return _address.AddressType.MapAddressType();
            }
        }

        /// <summary>
        ///     The device name
        /// </summary>
        public string DeviceName
        {
            get
            {
                // When not connected, the name comes from advertising data instead of GAP.
                if (!IsConnected)
                {
                    return AdData.DataTypes.GetUnconnectedName();
                }

                try
                {
                    return _connection.GetGapController().GetDeviceName();
                }
                catch (NotConnectedException)
                {
                    return null;
                }
                catch (HciDisconnectedException)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error reading Device Name: {0}", ex.Message);
                    ExceptionMapper.RemapNibelungExceptions(ex);
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }
            }
        }

        /// <summary>
        ///     Appearance type as returned by the 
        /// </summary>
        public int DeviceAppearance 
        {
            get
            {
                // The value is read from the device at most once. Disconnected or failed reads
                // store 0 and are never retried.
                if (!_deviceAppearance.HasValue)
                {
                    // 0 is stored before the read, so a failed or disconnected read still leaves a
                    // value.
                    _deviceAppearance = 0;
                    EnsureNotDisposed();

                    try
                    {
                        if(IsConnected)
                        {
                            _deviceAppearance = _connection.GetGapController().GetAppearance();
                            if (!_deviceAppearance.HasValue)
                            {
                                _deviceAppearance = 0;
                            }
                        }
                    }
                    catch (NotConnectedException)
                    {
                    }
                    catch (HciDisconnectedException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Error reading Device Appearance: {0}", ex.Message);
                        ExceptionMapper.RemapNibelungExceptions(ex);
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    }
                }

                return _deviceAppearance.Value;
            }
        }

        /// <summary>
        /// Internal runtime ID (as opposed to unique ID above)
        /// </summary>
        public int DeviceId
        {
            [DebuggerStepThrough]
            get
            {
                return _deviceId;
            }
        }

        /// <summary>
        ///     The current negotiated MTU size
        /// </summary>
        public int MtuSize
        {
            [DebuggerStepThrough]
            get
            {
                var connection = EnsureConnected();
                try
                {
                    return connection.GetAttController().MtuSize;
                }
                catch (Exception ex)
                {
                    ExceptionMapper.RemapNibelungExceptions(ex);
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }
            }
        }

        /// <summary>
        ///     Indicates if the MTU Size has been negotiated.
        ///     Servers are the only peripherals that can do this, meaning
        ///     for all clients the flag below will always return <code>false</code>,
        ///     while servers will have <code>true</code>
        /// </summary>
        public bool MtuSizeNegotiated
        {
            [DebuggerStepThrough]
            get
            {
                // Could still be renegotiated, if it is underneath the indicated
                // minimum MTU Size, so we *must* check for live connection
                return IsConnected && !_usbDisconnected && _mtuSizeNegotiated;
            }
        }

        /// <summary>
        /// Indicates if the connection was established with a low connection interval.<br/>
        /// This flag is only valid when using a connection handle concept for BLE throughput, 
        /// meaning it will return true for low priority links when using opportunistic 
        /// scheduling, since such links event though given a low connection interval still
        /// consumes high-priority timeslots/CE-lengths.<br/>
        /// This indicator will return true for high-priority ble links only AND regular scheduling.
        /// </summary>
        public bool IsHighPriority
        {
            [DebuggerStepThrough]
            get
            {
                return _isHighPriority;
            }
        }

        /// <summary>
        ///     A collection of previously discovered services. If <see
        ///     cref="DiscoverServices()"/> has not been called, this property
        /// will throw a <see cref="CPDException"/> with description.
        /// </summary>
        public ServiceCollection Services
        {
            [DebuggerStepThrough]
            get
            {
                if (_gattServices == null)
                {
                    throw new CPDException("No services discovered yet");
                }

                return _gattServices;
            }
        }

        /// <summary>
        ///     Manages (secure-) authentication and (secure-) connections with the Bluetooth
        ///     peripheral device
        /// </summary>
        public ISecurityManager SecurityManager
        {
            [DebuggerStepThrough]
            get
            {
                EnsureNotDisposed();
                return _securityManager;
            }
        }

        /// <summary>
        ///     Property indicating is the device object is associated with a physical device that
        ///     actually is connected to the host controller
        /// </summary>
        public bool IsConnected
        {
            [DebuggerStepThrough]
            get
            {
                return _connection != null && _connection.IsConnected;
            }
        }

        /// <summary>
        ///     Advertisement data contained in ADV_IND and ADV_DIRECT_IND. After the device has been
        ///     connected this value will no longer be updated!
        /// </summary>
        public IAdData AdData
        {
            [DebuggerStepThrough]
            get
            {
                return _adDataStore.AdData;
            }
        }

        /// <summary>
        ///     The AdvertisementTypes for this BleDevice. Advertisement indication is removed if device
        ///     is disconnected
        /// </summary>
        public AdvertisementTypes Advertisement
        {
            [DebuggerStepThrough]
            get
            {
                return _adDataStore.Advertisement;
            }
        }


        /// <summary>
        ///     The number of advertisements received from the device. This value is reset to 0 if
        ///     device is disconnected
        /// </summary>
        public int AdvertisementsReceived
        {
            [DebuggerStepThrough]
            get
            {
                return _adDataStore.AdvertisementsReceived;
            }
        }

        /// <summary>
        ///     Sets (and gets) the timeout value used when connecting a Connection Oriented channel
        ///     to the peripheral -- this includes setting up the L2CAP Signalling channel
        ///     related resources
        /// </summary>
        public TimeSpan CoCConnectTimeout
        {
            get
            {
                return _coCConnectTimeout;
            }

            set
            {
                Logger.Debug($"CoCConnectTimeout changed to: {value}");
                _coCConnectTimeout = value;
            }
        }

        /// <summary>
        ///     Utility property that allows a caller to store an object as part of this object.
        ///     The object does not have to be disposed manually -- the CPD framework takes the
        ///     responsibility of disposing it if requried -- please see <see cref="IDisposable"/>
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        ///     Current RSSI value (if known). Updates internal AD RSSI value if
        ///     device is connected. RSSI is always negative
        /// </summary>
        public int RSSI
        {
            get
            {
                if (IsConnected)
                {
                    try
                    {
                        var response = _connection.GetHciController().ReadRSSI();
                        if (response.IsSuccess)
                        {
                            // Only a successful read updates the stored RSSI. Failures return the
                            // last known value.
                            _adDataStore.SetRssi(response.RSSI);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug(ex, "Exception in call to ReadRSS(). " +
                                         "Returning stored value ({0})", ex.Message);
                    }
                }

                return _adDataStore.Rssi;
            }
        }

        #endregion

        internal BleDevice(CPDevice cpDevice, IBleHostController controller,
            LeAdvertisingReportBase report, bool usesRandomAddress, int deviceId)
            : this(cpDevice, controller, null, report, null, usesRandomAddress, deviceId)
        {
        }

        internal BleDevice(CPDevice cpDevice, IBleHostController controller,
            Address address, bool usesRandomAddress, int deviceId)
            : this(cpDevice, controller, null, null, address, usesRandomAddress, deviceId)
        {
        }

        internal BleDevice(CPDevice cpDevice, BleDevice bleDevice)
            : this(cpDevice, null, bleDevice, null, null, false, 0)
        {

        }

        /// <summary>
        /// Copying from another BleDevice keeps its address, id and address kind but starts with
        /// empty advertising data. A null controller is taken from the owning CPDevice.
        /// </summary>
        private BleDevice(CPDevice cpDevice, IBleHostController controller,
            BleDevice bleDevice, LeAdvertisingReportBase report, Address address, bool usesRandomAddress, int deviceId)
        {
            _objectId = GlobalObjectId.GetObjectId(this);

            _cpDevice = cpDevice ?? throw new ArgumentNullException(nameof(cpDevice));

            _controller = controller ?? _cpDevice.GetController();

            // These are the default CoC settings until SetCoCSettings replaces them. The PDU and
            // SDU defaults are fixed, and the timeouts come from controller options.
            _defaultCoCSettings = new ConnectionOrientedChannelSettings(true,
                2000,
                65533,
                _controller.Options.CoCSendTimeout,
                _controller.Options.CoCDisconnectTimeout);

            _coCConnectTimeout = CpdConsts.ConnectionOrientedChannels.ConnectTimeout;

            if (bleDevice != null)
            {
                _address = bleDevice._address;
                _usesRandomAddress = bleDevice._usesRandomAddress;
                _deviceId = bleDevice._deviceId;
                _adDataStore = new AdDataStore(new AdData(), AdvertisementTypes.None, 0);
            }
            else
            {
                if (report == null)
                {
                    _address = address ?? throw new ArgumentNullException(nameof(address));
                    _adDataStore = new AdDataStore(new AdData(), AdvertisementTypes.None, 0);
                }
                else
                {
                    _address = report.Address;
                    _adDataStore = new AdDataStore(new AdData(report.DataTypes),
                        report.EventType.MapAdvertisementType(IsScanMergingEnabled()),
                        report.RSSI);
                }

                _usesRandomAddress = usesRandomAddress;
                _deviceId = deviceId;
            }

            _dynamicChannels = new List<CoChannel>();
            _specificServiceDiscovered = new HashSet<Uuid>();
            _securityManager = new SecurityManager(_controller, _cpDevice, this);
            Logger.Debug("BleDevice constructor. BleDevice instance: " +
                          "Object-Id: 0x{0:X4}", _objectId);
        }

        /// <summary>
        ///     Creates a new CoCChannel using the default PDU size
        /// </summary>
        /// <param name="slavePsm"> Defines the PSM used by the peripheral in the connection
        ///     request </param>
        /// <param name="sduSize"> The maximum SDU size the data listener can accept, may be 0, which
        ///     indicates the peripheral will select this parameter based on the type of
        ///     service it desires.<br/>
        ///     Shall be at least 23 </param>
        /// <param name="initialCredits"> The initial number of credits that the application allocates
        ///     for receiving data frames. May be zero </param>
        /// <returns>CoChannel to be used</returns>
        public ICoChannel CreateCoChannel(ushort slavePsm, ushort sduSize, ushort initialCredits)
        {
            return CreateCoChannel(slavePsm, sduSize, _defaultCoCSettings.DefaultPduSize, initialCredits);
        }

        /// <summary>
        ///     Creates a new CoCChannel using the PDU size specified (in bytes)
        /// </summary>
        /// <param name="slavePsm"> Defines the PSM used by the peripheral in the connection
        ///     request </param>
        /// <param name="sduSize"> The maximum SDU size the data listener can accept, may be 0, which
        ///     indicates the peripheral will select this parameter based on the type of
        ///     service it desires.<br/>
        ///     Shall be at least 23 </param>
        ///  <param name="pduSize"> PDU size to support. The central (local device) is responsible for
        ///     segmenting outgoing data to fit within PDU size of the peripheral. Communication
        ///     with a peripheral can only utilize the least of the two sizes (the one provided
        ///     by the peripheral and the local one). The app always advertizes the PDU size
        ///     configured locally (see Nibelung.ble.json "ConnectionOriented--DefaultPduSize").
        ///     Since this is less than 64K, the app will implicitly fragment incoming PDUs into
        ///     that size, potentially passing multiple, smaller chunks to the caller's data callback.
        ///     May be zero or anywhere in the range 3 to max 2048 bytes. Zero is treated as
        ///     accepting the maximum value permitted</param>
        /// <param name="initialCredits"> The initial number of credits that the application allocates
        ///     for receiving data frames. May be zero </param>
        /// <returns>CoChannel to be used</returns>
        /// <exception cref="ConnectionOrientedChannelException">
        ///     An internal failure occured related to establishing a Connection-Oriented Channel
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     An argument value was not accepted by the system, please see exception's propertires
        ///     and message text for details
        /// </exception>
        public ICoChannel CreateCoChannel(ushort slavePsm, ushort sduSize, ushort pduSize, ushort initialCredits)
        {
            return CreateCoChannel(slavePsm, sduSize, pduSize, initialCredits, null, null, null);
        }

        /// <summary>
        ///     Creates a new CoCChannel using the default PDU size
        /// </summary>
        /// <param name="slavePsm"> Defines the PSM used by the peripheral in the connection
        ///     request </param>
        /// <param name="sduSize"> The maximum SDU size the data listener can accept, may be 0, which
        ///     indicates the peripheral will select this parameter based on the type of
        ///     service it desires.<br/>
        ///     Shall be at least 23 </param>
        /// <param name="initialCredits"> The initial number of credits that the application allocates
        ///     for receiving data frames. May be zero </param>
        /// <param name="incomingDataCallback"> Callback called every time incoming data is received </param>
        /// <returns>CoChannel to be used</returns>
        public ICoChannel CreateCoChannel(ushort slavePsm, ushort sduSize, ushort initialCredits,
            CoCDataReceivedDelegate incomingDataCallback)
        {
            return CreateCoChannel(slavePsm, sduSize, _defaultCoCSettings.DefaultPduSize, initialCredits,
                incomingDataCallback, null);
        }

        /// <summary>
        ///     Creates a new CoCChannel using the default PDU size
        /// </summary>
        /// <param name="slavePsm"> Defines the PSM used by the peripheral in the connection
        ///     request </param>
        /// <param name="sduSize"> The maximum SDU size the data listener can accept, may be 0, which
        ///     indicates the peripheral will select this parameter based on the type of
        ///     service it desires.<br/>
        ///     Shall be at least 23 </param>
        /// <param name="initialCredits"> The initial number of credits that the application allocates
        ///     for receiving data frames. May be zero </param>
        /// <param name="incomingDataCallback"> Callback called every time incoming data is received </param>
        /// <param name="creditsCallback"> Callback called every time internal credit status changes </param>
        /// <returns>CoChannel to be used</returns>
        public ICoChannel CreateCoChannel(ushort slavePsm, ushort sduSize, ushort initialCredits,
            CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback)
        {
            return CreateCoChannel(slavePsm, sduSize, _defaultCoCSettings.DefaultPduSize, initialCredits,
                incomingDataCallback, creditsCallback);
        }

        /// <summary>
        ///     Creates a new CoCChannel using the PDU size specified (in bytes)
        /// </summary>
        /// <param name="slavePsm"> Defines the PSM used by the peripheral in the connection
        ///     request </param>
        /// <param name="sduSize"> The maximum SDU size the data listener can accept, may be 0, which
        ///     indicates the peripheral will select this parameter based on the type of
        ///     service it desires.<br/>
        ///     Shall be at least 23 </param>
        ///  <param name="pduSize"> PDU size to support. The central (local device) is responsible for
        ///     segmenting outgoing data to fit within PDU size of the peripheral. Communication
        ///     with a peripheral can only utilize the least of the two sizes (the one provided
        ///     by the peripheral and the local one). The app always advertizes the PDU size
        ///     configured locally (see Nibelung.ble.json "ConnectionOriented--DefaultPduSize").
        ///     Since this is less than 64K, the app will implicitly fragment incoming PDUs into
        ///     that size, potentially passing multiple, smaller chunks to the caller's data callback.
        ///     May be zero or anywhere in the range 3 to max 2048 bytes. Zero is treated as
        ///     accepting the maximum value permitted</param>
        /// <param name="initialCredits"> The initial number of credits that the application allocates
        ///     for receiving data frames. May be zero </param>
        /// <param name="incomingDataCallback"> Callback called every time incoming data is received </param>
        /// <param name="creditsCallback"> Callback called every time internal credit status changes </param>
        /// <returns>CoChannel to be used</returns>
        public ICoChannel CreateCoChannel(ushort slavePsm, ushort sduSize, ushort pduSize, ushort initialCredits,
            CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback)
        {
            return CreateCoChannel(slavePsm, sduSize, pduSize, initialCredits, incomingDataCallback, creditsCallback,
                null);
        }

        /// <summary>
        ///     Creates a new CoCChannel using the PDU size specified (in bytes)
        /// </summary>
        /// <param name="slavePsm"> Defines the PSM used by the peripheral in the connection
        ///     request </param>
        /// <param name="sduSize"> The maximum SDU size the data listener can accept, may be 0, which
        ///     indicates the peripheral will select this parameter based on the type of
        ///     service it desires.<br/>
        ///     Shall be at least 23 </param>
        ///  <param name="pduSize"> PDU size to support. The central (local device) is responsible for
        ///     segmenting outgoing data to fit within PDU size of the peripheral. Communication
        ///     with a peripheral can only utilize the least of the two sizes (the one provided
        ///     by the peripheral and the local one). The app always advertizes the PDU size
        ///     configured locally (see Nibelung.ble.json "ConnectionOriented--DefaultPduSize").
        ///     Since this is less than 64K, the app will implicitly fragment incoming PDUs into
        ///     that size, potentially passing multiple, smaller chunks to the caller's data callback.
        ///     May be zero or anywhere in the range 3 to max 2048 bytes. Zero is treated as
        ///     accepting the maximum value permitted</param>
        /// <param name="initialCredits"> The initial number of credits that the application allocates
        ///     for receiving data frames. May be zero </param>
        /// <param name="incomingDataCallback"> Callback called every time incoming data is received </param>
        /// <param name="creditsCallback"> Callback called every time internal credit status changes </param>
        /// <param name="onDisconnectHandler">
        ///     Callback handling cleanup, if the connection was closed down externally in one of a
        ///     number of ways
        /// </param>
        /// <returns>CoChannel to be used</returns>
        /// <exception cref="InvalidOperationException">
        ///     Either the device is not connected, or another CoC channel using the
        ///     same slave PSM is already in use
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException"> sduSize must be at least 23 or pduSize must be at least 23</exception>
        public ICoChannel CreateCoChannel(ushort slavePsm, ushort sduSize, ushort pduSize, ushort initialCredits,
            CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback,
            EventHandler<CoChannelDisconnectEventArgs> onDisconnectHandler)
        {
            EnsureConnected();

            // Both sizes must be at least 23. A zero value is rejected here, even though the
            // comments above describe zero as allowed.
            if (sduSize < 23)
            {
                throw new ArgumentOutOfRangeException(nameof(sduSize),
                    "SDU size must be at least 23 bytes");
            }

            if (pduSize < 23)
            {
                throw new ArgumentOutOfRangeException(nameof(pduSize),
                    "PDU size must be at least 23 bytes");
            }

            // Only one channel per PSM may exist on this device. The check runs before a channel
            // is added.
            ValidCoCPsmNotInUse(slavePsm);

            CoChannel channel = CreateHookUpCoChannel(slavePsm, sduSize, pduSize,
                incomingDataCallback, creditsCallback, onDisconnectHandler, null);

            try
            {
                channel.Connect(initialCredits, _coCConnectTimeout);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error initializing Connection-Oriented channel: " +
                                 ex.Message);

                // The channel is added to the list in CreateHookUpCoChannel before connecting, so
                // a failed connect must remove it again.
                _dynamicChannels.Remove(channel);
                channel.Dispose();
                // If this failed, then the SPSM is not in use
                if (ex is ConnectionOrientedChannelException)
                {
                    // Exceptions that are already channel exceptions are rethrown with their
                    // stack. Anything else is wrapped.
                    ExceptionDispatchInfo.Capture(ex).Throw();
                }

                throw new ConnectionOrientedChannelException(ex.Message, ex);
            }

            return channel;
        }

        private void ValidCoCPsmNotInUse(ushort slavePsm)
        {
            foreach (CoChannel channel in _dynamicChannels)
            {
                if (channel.SlavePsm == slavePsm )
                {
                    throw new InvalidOperationException(
                        $"Connection-Oriented Channel using PSM {slavePsm} already Exist");
                }
            }
        }

        /// <summary>
        ///     Retrieved the negotiated connection parameters for this connection
        /// </summary>
        /// <returns> See <see cref="ConnectionParameters"/> </returns>
        public ConnectionParameters GetConnectionParameters()
        {
            try
            {
                var connection = EnsureConnected();
                return new ConnectionParameters(connection.Parameters);
            }
            catch (Exception ex)
            {
                ExceptionMapper.RemapNibelungExceptions(ex);
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
        }

        /// <summary>
        ///     Updates the packet length.<br/>
        ///     The longer the payload, the lower the relative overhead,
        ///     but reaction time increases since the transmission times
        ///     increase for short guaranteed intervals. Valid lengths are 27 through 251 bytes.
        /// </summary>
        /// <param name="requestedLength">The requested packet length</param>
        public void UpdatePacketLength(int requestedLength)
        {
            EnsureConnected();
            if (requestedLength < 27 ||
                requestedLength > 251)
            {
                throw new ArgumentOutOfRangeException(nameof(requestedLength), string.Format("Valid range is {0} - {1}",
                    27, 251));
            }

            try
            {
                var result = EnsureConnected().GetHciController().SetDataLength((ushort) requestedLength,
                    2120);

                if (!result.IsSuccess)
                {
                    Logger.Warn("HCI SetDataLength({0}, {1}) failed : {2}", requestedLength,
                        2120, result);
                }
            }
            catch (Exception ex)
            {
                ExceptionMapper.RemapNibelungExceptions(ex);
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
        }

        /// <summary>
        ///     Updates the packet length, via asynchronous method call.<br/>
        ///     The longer the payload, the lower the relative overhead,
        ///     but reaction time increases since the transmission times
        ///     increase for short guaranteed intervals. Valid lengths are 27 through 251 bytes.
        /// </summary>
        /// <param name="requestedLength">The requested packet length</param>
        public async Task UpdatePacketLengthAsync(int requestedLength)
        {
            EnsureConnected();
            await Task.Run(() => { UpdatePacketLength(requestedLength); })
                .ConfigureAwait(false);
        }


        /// <summary>
        /// Establishes a connection to the Bluetooth peripheral represented by this device<br/>
        /// <note>
        /// Calling this method will also pause scanning operations, mirroring the state when
        /// the operation is done.</note>
        /// </summary>
        /// <param name="minConnectionInterval">The minimum connection interval (in milliseconds, valid range: 7.5 to 4000 msec).</param>
        /// <param name="maxConnectionInterval">
        /// The maximum connection interval (in millisecons, valid range: 7.5 to 4000 msec);
        /// sub-multiples of 10ms are rounded(floor) down to nearest multiple of 10ms,
        /// i.e. if you call it with 10.5 ms, it will be 10 ms. maxConnectionInterval
        /// must be greater than minConnectionInterval and one multiple of 10ms above it</param>
        /// <param name="latency">The amount of connection events the peripheral can skip</param>
        /// <param name="highPriority">Use high priority (isochronous) link</param>
        /// <param name="supervisionTimeout">The supervision timeout (in milliseconds) to detect
        /// that a connection is lost (range: 100 msec - 32000 msec)</param>
        /// <exception cref="CPDException">General exception in case of unknown failure.</exception>
        public void Connect(ushort minConnectionInterval, ushort maxConnectionInterval,
            ushort latency, bool highPriority, ushort supervisionTimeout)
        {
            Connect(minConnectionInterval, maxConnectionInterval, latency,
                highPriority, supervisionTimeout, null, false);
        }

        /// <summary>
        /// An asynchronous version of <see cref="Connect"/>, with the same parameters.
        /// </summary>
        /// <param name="minConnectionInterval">The minimum connection interval (in milliseconds, valid range: 7.5 to 4000 msec).</param>
        /// <param name="maxConnectionInterval">
        /// The maximum connection interval (in millisecons, valid range: 7.5 to 4000 msec);
        /// sub-multiples of 10ms are rounded(floor) down to nearest multiple of 10ms,
        /// i.e. if you call it with 10.5 ms, it will be 10 ms. maxConnectionInterval
        /// must be greater than minConnectionInterval and one multiple of 10ms above it</param>
        /// <param name="latency">The amount of connection events the peripheral can skip</param>
        /// <param name="highPriority">Use high priority (isochronous) link</param>
        /// <param name="supervisionTimeout">The supervision timeout (in milliseconds) to detect
        /// that a connection is lost (range: 100 msec - 32000 msec)</param>
        public async Task ConnectAsync(ushort minConnectionInterval, ushort maxConnectionInterval,
            ushort latency, bool highPriority, ushort supervisionTimeout)
        {
            EnsureConnectIsPossible();
            await Task.Run(() =>
            {
                Connect(minConnectionInterval, maxConnectionInterval, latency,
                    highPriority, supervisionTimeout);
            }).ConfigureAwait(false);
        }

        internal void Connect(ushort minConnectionInterval, ushort maxConnectionInterval,
            ushort latency, bool highPriority, ushort supervisionTimeout,
            EventHandlerSetupCallback eventHandlerSetupCallback,
            bool skipBondingAfterConnect)
        {
            var nibNumbers = new CpdConnectParms(minConnectionInterval,
                maxConnectionInterval, supervisionTimeout);

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger, $"CPD Connect({this._address}):\r\n" +
                                                       $"\tminConnectionInterval   : {minConnectionInterval} ms\r\n" +
                                                       $"\tmaxConnectionInterval   : {maxConnectionInterval} ms (will be" +
                                                       $" rounded to {nibNumbers.RoundedMaxConnectionIntervalIntoMs} ms)\r\n" +
                                                       $"\tlatency                 : {latency} event(s)\r\n" +
                                                       $"\thighPriority            : {(highPriority ? "Yes" : "No")}\r\n" +
                                                       $"\tsupervisionTimeout      : {supervisionTimeout} ms\r\n" +
                                                       $"\teventHandlerCallback    : {(eventHandlerSetupCallback == null ? "<none>" : "Yes")}\r\n" +
                                                       $"\tskipBondingAfterConnect : {skipBondingAfterConnect}");
                Logger.Debug("Computed parms:\n{0}", nibNumbers);
            }

            // This should be checked against the scan state
            ParameterValidators.ValidateConnectionParameters(minConnectionInterval, maxConnectionInterval, latency, 
                supervisionTimeout, highPriority, _cpDevice.CurrentSchedulingBaseTimeMs);

            // Then check the connect state --> Cannot connect, if already connected
            EnsureConnectIsPossible();

            var roundedMaxConnectionIntervalIntoMs = nibNumbers.RoundedMaxConnectionIntervalIntoMs;
            var roundedMaxConnectionInterval = nibNumbers.RoundedMaxConnectionInterval;
            // Protect for number of connections, etc.
            ValidateCanConnect(minConnectionInterval, maxConnectionInterval, highPriority,
                roundedMaxConnectionIntervalIntoMs, roundedMaxConnectionInterval);

            // This repeats the check in EnsureConnectIsPossible, narrowing the window in which
            // another Connect call can start after validation.
            if (_controller.Hci.ConnectInProgress)
            {
                Logger.Error("Cannot execute more than one Connect call at the same time (Connect)");
                throw new ConnectException(ConnectFailPhase.ConnectPhase,
                    "Cannot execute more than one Connect call at the same time");
            }

            _isHighPriority = highPriority;

            // Set up event handler to adapt to source (peripheral) initiated parameter updates
            bool needConnected = false;

            if (eventHandlerSetupCallback != null)
            {
                try
                {
                    Logger.Debug("Connect: Invoking user callback to setup handlers");
                    eventHandlerSetupCallback(this);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Connect: User callback threw exception");
                    throw new CPDException("User callback threw exception", ex);
                }

                // The user callback may have disposed or connected the device. Both cases are
                // rejected before any controller state is touched.
                if (IsDisposed)
                {
                    throw new InvalidOperationException(
                        "Device is disposed after user callback to setup handlers was invoked");
                }

                if (IsConnected)
                {
                    throw new InvalidOperationException(
                        "Device is connected after user callback to setup handlers was invoked");
                }
            }

            var scanningPaused = _cpDevice.PauseScanning();
            var connectTimestamp = DateTime.Now;
            if (scanningPaused)
            {
                Logger.Debug("Scan paused while connecting");
            }

            try
            {
                try
                {
                    var connFlags = GetConnectionFlags(highPriority);
                    // A random own address becomes resolvable only when the device uses an IRK.
                    var ownAddressType = _usesRandomAddress
                        ? (_cpDevice.IsUsingIrk ? OwnAddressType.ResolvablePrivateAddressOrRandom : OwnAddressType.RandomDeviceAddress)
                        : OwnAddressType.PublicDeviceAddress;

                    // Address resolution must be set up before the peer address is chosen.
                    // GetPeerAddressForConnect may depend on the resolving state it prepares.
                    _securityManager.SetupAddressResolution(_address);
                    var magicPeerAddress = _securityManager.GetPeerAddressForConnect(_address);
                    // The CE length depends on the priority class and goes to HCI as a ushort.
                    var maxCeLength = _cpDevice.GetMaxCeLength(highPriority);
                    var response = _controller.Hci.LeCreateConnection(CpdInternalConsts.Connect.ConnectScanInterval,
                        CpdInternalConsts.Connect.ConnectScanWindow,

                        // Currently always do client procedure --> use directed connection
                        ConnectFilterPolicy.DoNotUseWhiteList,
                        magicPeerAddress,
                        ownAddressType,

                        nibNumbers.Nibelung.MinConnectionInterval,
                        nibNumbers.Nibelung.MaxConnectionInterval,
                        latency,
                        nibNumbers.Nibelung.SupervisionTimeout,
                        1,
                        (ushort)maxCeLength,
                        connFlags,

                        new ConnectionPrepare(preConnection =>
                        {
                            preConnection.OnDisconnect -= FireOnDisconnectEventEvent;
                            preConnection.OnDisconnect += FireOnDisconnectEventEvent;
                            preConnection.OnL2CapSignalling -= OnL2CapConnectionUpdateHandler;
                            preConnection.OnL2CapSignalling += OnL2CapConnectionUpdateHandler;
                            preConnection.OnConnectionParametersUpdated -= FireOnConnectionParametersUpdatedEvent;
                            preConnection.OnConnectionParametersUpdated += FireOnConnectionParametersUpdatedEvent;
                            preConnection.OnMtuSizeChange -= FireOnMtuSizeChangeEvent;
                            preConnection.OnMtuSizeChange += FireOnMtuSizeChangeEvent;
                            preConnection.OnSecurityRequest -= _securityManager.GetSecurityRequestHandler();
                            preConnection.OnSecurityRequest += _securityManager.GetSecurityRequestHandler();
                            SetConnection(preConnection);
                            Logger.Debug("Pre-connection event handlers set up");
                        })
                    );

                    if (response.IsSuccess)
                    {
                        // This marks that the link came up. Any later SMP failure with error 0xFF
                        // is then reported as a pairing failure rather than a connect timeout.
                        needConnected = true;
                        if (_cpDevice.IsUsingIrk)
                        {
                            LocalResolvableAddress = Nibelung.Domain.Address.FromAddress(response.Response.LocalResolvablePrivateAddress,
                                Nibelung.Domain.AddressType.RandomDeviceAddress);
                        }

                        // Services kept from an earlier connection are re-bound to the new
                        // connection before bonding starts.
                        ReconnectGattServices();

                        DoConnectBonding(skipBondingAfterConnect);
                            
                        // Event throttling is lifted only after services and bonding have been
                        // handled on the new link.
                        _connection.ThrottleEvents = false;
                    }
                    else
                    {
                        if (response.Response == null)
                        {
                            throw new ConnectException(ConnectFailPhase.ConnectPhase, "Invalid connection");
                        }

                        // Status 0x10 is mapped to a timeout exception rather than a generic
                        // connect failure.
                        if ((byte)response.Response.Status == 0x10)
                        {
                            // Map timeout error
                            throw new CPDTimeoutException(response.FailPhase.MapConnectFailPhase(),
                                "Error connecting to device");
                        }

                        if (response.Response.Status == HciErrorCode.ConnectionFailedToBeEstablished)
                        {
                            throw new ConnectException(response.FailPhase.MapConnectFailPhase(),
                                "Connection failed to be established");
                        }

                        if (response.Response.Status == HciErrorCode.UnknownConnectionIdentifier)
                        {
                            throw new ConnectionCancelException("Connection request canceled");
                        }

                        throw new ConnectException(response.FailPhase.MapConnectFailPhase(),
                            "Error connecting to device: {0}", response.Response.StatusMessage);
                    }
                }
                catch (OutOfHighPriorityConnectionsException hex)
                {
                    throw new ConnectionCapacityException(hex.Message);
                }
                catch (SmpDeviceException dex)
                {
                    // Ensure we close out the connection (locally)
                    DisconnectOnUsersBehalf();

                    // Error 0xFF means the SMP exchange stopped without a peer error. That is a
                    // pairing failure once connected, or a connect timeout before that.
                    if ((byte) dex.ErrorCode == byte.MaxValue)
                    {
                        if (needConnected)
                        {
                            throw new InvalidPairingException("Pairing failed", dex);
                        }

                        throw new CPDTimeoutException(ConnectFailPhase.NotFailed, "Connect timeout", dex);
                    }
                    
                    throw new BondingAuthException(dex.Message, dex);
                }
                catch (ConnectException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new ConnectException(ConnectFailPhase.ConnectPhase, ex.Message, ex);
                }
                finally
                {
                    // Address resolution stays enabled only for the duration of the connect
                    // attempt. It is disabled and the resolving list cleared on every outcome.
                    if (_cpDevice.IsUsingIrk && _controller.Hci.AddressResolutionEnabled)
                    {
                        _controller.Hci.LeSetAddressResolutionEnable(false);
                        _controller.Hci.LeClearResolvingList();
                    }

                    // Scanning resumes only if this call paused it, nobody has restarted it, and
                    // it was not stopped explicitly after the connect began.
                    if (scanningPaused && !_cpDevice.IsScanning && connectTimestamp > _cpDevice.LastScanStop)
                    {
                        _cpDevice.ResumeScanning();
                        Logger.Debug("Scan resumed after connect");
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMapper.RemapNibelungExceptions(ex);
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
        }

        internal void ConnectExistingOpenConnection(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
                    
            SetConnection(connection);
            _connection.ThrottleEvents = false;
        }

        private void SetConnection(IConnection connection)
        {
            // The signalling controller picks up the current CoC settings for every new
            // connection, and its handler is re-attached once.
            _connection = connection;
            _l2CapSignallingController = _connection.GetController<IL2CapSignallingController>();
            _l2CapSignallingController.Settings = _defaultCoCSettings;
            _l2CapSignallingController.OnCreateChannelRequest -= SignallingControllerOnCreateChannelRequest;
            _l2CapSignallingController.OnCreateChannelRequest += SignallingControllerOnCreateChannelRequest;
        }

        private void SignallingControllerOnCreateChannelRequest(
            object sender, DynamicChannelCreateRequestEventArgs e)
        {
            Logger.Debug($"Connection-Oriented Channel Connection Request received: {e.DestinationChannelData}");
            var callback = OnCoCConnectionRequest;
            if (callback != null)
            {
                // This describes the peer's side of the request. Local parameters follow below.
                var sourceParms = new SourceCoCConnectionParms(e.Psm, e.DestinationChannelData.Cid,
                    e.DestinationChannelData.SduSize, e.DestinationChannelData.PduSize, e.DestinationChannelData.Credits);

                var destParms = new CoCConnectionParms(e.LocalChannelData.Cid, e.LocalChannelData.SduSize,
                    e.LocalChannelData.MpsSize,
                    e.LocalChannelData.Credits);

                try
                {
                    // The acceptor is cleared once the callback returns, so accepting or rejecting
                    // later fails rather than acting on an old request.
                    using (var acceptor = new ChannelAcceptor(this, e))
                    {
                        var args = new CoCConnectionRequestArgs(this, acceptor, sourceParms, destParms);
                        callback(args);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Exception in OnCoCConnectionRequest callback: " + ex.Message);
                }
            }
            else
            {
                Logger.Debug(
                    "Connection-Oriented Channel Connection Request rejected No handler defined (OnCoCConnectionRequest)");
            }
        }

        private ICoChannel ChannelAcceptCallback(ushort psm, CoCConnectionParms destinationParms,
            DynamicChannelCreateRequestEventArgs channelRequestArgs,
            CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback)
        {
            ValidCoCPsmNotInUse(psm);

            ushort pduSize = destinationParms.PduSize;
            ushort sduSize = destinationParms.SduSize;
            // The peer's request is answered first. The local CoChannel wraps the channel that has
            // been accepted.
            var channel = channelRequestArgs.AcceptConnection(new ushort?(destinationParms.Cid),
                pduSize, sduSize, destinationParms.Credits);

            var coChannel = CreateHookUpCoChannel(psm, sduSize,
                // Notice this is a difference (this channel comes from the peripheral, and the SDU size
                // used when drawing a pdu is as defined here below by .PduSize (and not Mps))
                pduSize,
                incomingDataCallback, creditsCallback, null, channel);
            return coChannel;
        }

        private CoChannel CreateHookUpCoChannel(ushort psm, ushort sduSize, ushort pduSize,
            CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback,
            EventHandler<CoChannelDisconnectEventArgs> onDisconnectHandler, IConnectionOrientedChannel coChannel)
        {
            // Passing null as coChannel marks a channel opened from this side. A non-null value
            // wraps an accepted peer request.
            var coCPoint = new CoChannel(this, _connection.GetController<IL2CapSignallingController>(),
                coChannel, psm, sduSize, pduSize, _controller.Options, CoChannelDisconnect)
            {
                OnCocDataReceived = incomingDataCallback, OnCreditsAvailable = creditsCallback
            };

            coCPoint.OnDisconnected += OnDynamicChannelDisconnected;
            if (onDisconnectHandler != null)
            {
                coCPoint.OnDisconnected += onDisconnectHandler;
            }

            _dynamicChannels.Add(coCPoint);
            return coCPoint;
        }

        private void OnDynamicChannelDisconnected(object sender, CoChannelDisconnectEventArgs e)
        {
            // Closing a channel releases its destination CID in the signalling controller so the
            // CID can be reused.
            var channel = ((ICoChannelEx) e.Channel).GetByType<IConnectionOrientedChannel>();
            _l2CapSignallingController.RemoveChannel(channel.Destination.Cid);
        }

        private static void ChannelRejectCallback(
            DynamicChannelCreateRequestEventArgs channelRequestArgs, ConnectionRejectReason reason)
        {
            channelRequestArgs.RejectConnection(reason.ConnectionRejectReasonToL2CapResult()); 
        }

        private void EnsureConnectionsCanBeCreated(int numberOfConnections)
        {
            // Up to two connections are always allowed. A third needs a minimum firmware version.
            if (numberOfConnections > 2)
            {
                _cpDevice.NeedFirmwareVersion(CpdInternalConsts.FirmwareVersions.VersionNeededForMoreThanTwoConnections,
                    "in order to create more than two simultaneously connections");
            }
        }

        private static CreateConnectionFlags GetConnectionFlags(bool highPriority)
        {
            // Currently hardcoded options - maybe user-created flex
            CreateConnectionFlags connFlags = CreateConnectionFlags.ThrottleEvents;
            if (highPriority)
            {
                connFlags |= CreateConnectionFlags.HighPriorityConnection;
            }

            return connFlags;
        }

        private void CoChannelDisconnect(CoChannel channel)
        {
            // This is the channel's own close callback. It keeps the list free of closed channels,
            // so their PSM can be used again.
            _dynamicChannels.Remove(channel);
        }

        private void ReconnectGattServices()
        {
            var controller = _connection.GetGattController() as GattController;
            if (controller != null)
            {
                if (_gattServices != null)
                {
                    foreach (var service in _gattServices.OfType<Service>())
                    {
                        service.FixupConnection(new ConnectionStatus(_connection), controller.GattFactory);
                    }
                }
            }
        }

        /// <summary>
        /// Will attempt to cancel a connection in process (asynchronously).
        /// It is safe to invoke even when no connection is established or in process. 
        ///
        /// Note, it may not always get accepted - depends on the chip firmware at the given moment -
        /// please refer to the hardware specsheet for details
        ///
        /// Canceling the connection may produce a <see cref="ConnectException"/>
        /// with message text "Connection request terminated by the user" in the calling thread
        /// </summary>
        public void CancelConnection()
        {
            if (IsDisposed)
            {
                return;
            }

            _cpDevice.CancelConnection();
        }

        /// <summary>
        ///     Disconnects, if connected.
        ///     It is safe to invoke even when not device is connected. Only fails if the
        ///     device instance has been disposed
        /// </summary>
        public void Disconnect()
        {
            if (IsDisposed)
            {
                return;
            }

            if (IsConnected)
            {
                // Disconnect on users behalf, i.e. internal destruction
                const byte UserTerminated = (byte)0x16;
                // Disconnect() always sends reason 0x16 and waits for completion.
                DisconnectInternal(UserTerminated, true);
            }
            else
            {
                Logger.Warn("Disconnect: Device not connected");
            }
        }

        /// <summary>
        ///  Disconnects asynchronously, if connected.
        ///  It is safe to invoke even when not device is connected. Only fails if the
        ///  device instance has been disposed
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (IsDisposed)
            {
                return;
            }

            await Task.Run(() => { Disconnect(); }).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes connection parameters to the given values.<br/>
        /// <note>
        /// Interval changes will result in the supervision timeout being
        /// reset.<br/></note>
        /// <note>
        /// Changing the LSU time is not supported 
        /// </note>
        /// Exceptions may be thrown if the peripheral device does not accept the
        /// requested parameters for one reason or another.<br/>
        /// To catch connection parameter modifications from the remote side,
        /// register an event handler on <see cref="OnConnectionParametersUpdated"/>
        /// <seealso cref="OnConnectionParametersUpdated"/>
        /// </summary>
        /// <param name="minConnectionInterval">The minimum connection interval (in milliseconds, valid range: 7.5 to 4000 msec).</param>
        /// <param name="maxConnectionInterval">
        /// The maximum connection interval (in millisecons, valid range: 7.5 to 4000 msec);
        /// sub-multiples of 10ms are rounded(floor) down to nearest multiple of 10ms,
        /// i.e. if you call it with 10.5 ms, it will be 10 ms. maxConnectionInterval
        /// must be greater than minConnectionInterval and one multiple of 10ms above it</param>
        /// <param name="latency">The amount of connection events the peripheral can skip</param>
        /// <param name="supervisionTimeout">The supervision timeout (in milliseconds) to detect
        /// that a connection is lost (range: 100 msec - 32000 msec)</param>
        /// <exception cref="ConnectException">General exception in case of failure or illeagal
        /// values specified</exception>
        public void UpdateConnectionParameters(ushort minConnectionInterval,
            ushort maxConnectionInterval, ushort latency, ushort supervisionTimeout)
        {
            var connection = EnsureConnected();
            // Rounds the interval down to the nearest value of the form 10·k + 1 ms. For example,
            // 25 gives 25 - (24 % 10) = 21, and 10 gives 10 - 9 = 1. An input of 0 wraps around in
            // ushort arithmetic rather than going negative.
            var maxConIntervalRounded = (ushort)(maxConnectionInterval - ((maxConnectionInterval - 1) % 10));
            // This is for logging only. It truncates to whole 1.25 ms units and converts back to
            // ms, so 21 gives (ushort)16.8 = 16, and 16 * 1.25 = 20 ms.
            var maxIntervalRoundedMs = (ushort)(maxConIntervalRounded / 1.25) * 1.25;

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger, "CPD UpdateConnectionParameters():\r\n" +
                                           $"\tminConnectionInterval : {minConnectionInterval} ms\r\n" +
                                           $"\tmaxConnectionInterval : {maxConnectionInterval} ms (will be" +
                                           $" rounded to {maxIntervalRoundedMs} ms)\r\n" +
                                           $"\tlatency               : {latency} event(s)\r\n" +
                                           $"\tsupervisionTimeout    : {supervisionTimeout} ms");
            }

            ParameterValidators.ValidateConnectionParameters(minConnectionInterval,
                maxConnectionInterval, latency, supervisionTimeout, _isHighPriority, _cpDevice.CurrentSchedulingBaseTimeMs);

            // Connection intervals go to HCI in 1.25 ms units, truncated. For example, 7 ms
            // becomes 5 units (6.25 ms), and 30 ms becomes 24 units.
            var minIntervalHci = (ushort)(minConnectionInterval / 1.25);
            var maxIntervalHci = (ushort)(maxConIntervalRounded / 1.25);
            // The supervision timeout goes to HCI in 10 ms units, truncated. For example, 105 ms
            // becomes 10 units (100 ms).
            var supervisionTimeoutHci = (ushort)(supervisionTimeout / 10);

            try
            {
                int maxCeLength = _cpDevice.GetMaxCeLength(_isHighPriority);
                connection.GetHciController().LeConnectionUpdate(minIntervalHci, maxIntervalHci, latency,
                    supervisionTimeoutHci, 1, (ushort)maxCeLength);
            }
            catch (HciDisconnectedException hx)
            {
                ExceptionMapper.RemapNibelungExceptions(hx);
            }
            catch (Exception ex)
            {
                throw new ConnectException(ConnectFailPhase.NotFailed, ex.Message, ex);
            }
        }

        /// <summary>
        ///     Locally discovers a shared service (or unique, if given UUID is unique).<br/>
        ///     Used to save GATT transactions (overhead), and is just a faster way to locally discover a GATT
        ///     resource than the original local discovery method
        ///     <br/>
        ///     Note, non-shared Services are responsive for queuing GATT transactions
        ///     And as such are essentially just provided by the DiscoverServices/DiscoverService API.
        ///     Instead whenever possible do re-use service instances across different device
        ///     instances
        /// </summary>
        /// <param name="uuid">Shared Service UUID</param>
        /// <returns><see cref="IService"/> instance or <code>null</code> should the requested service not be found</returns>
        /// <exception cref="ArgumentNullException">Service UUID cannot be <code>null</code></exception>
        public IService DiscoverService(Uuid uuid)
        {
            if (uuid == null) throw new ArgumentNullException(nameof(uuid));

            var connection = EnsureConnected();

            var service = _gattServices?[uuid];
            if (service != null) return service;

            // A UUID already searched for and not found returns null without another GATT query.
            return _specificServiceDiscovered.Contains(uuid) ? null :
                DiscoverServiceWorker(uuid, connection, true);
        }

        /// <summary>
        /// Same as <see cref="DiscoverService(Uuid)"/>, with the UUID given as a string
        /// </summary>
        /// <see cref="DiscoverService(Uuid)"/>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public IService DiscoverService(string uuid)
        {
            if (uuid == null)
            {
                throw new ArgumentNullException(nameof(uuid));
            }

            return DiscoverService(Uuid.Create(uuid));
        }

        /// <summary>
        /// Asynchronous version of the synchronous <see cref="DiscoverService"/>
        /// </summary>
        /// <see cref="DiscoverService(Uuid)"/>
        /// <param name="uuid">Shared Service UUID</param>
        /// <returns>Service object or <code>null</code> if non-existing service</returns>
        public Task<IService> DiscoverServiceAsync(Uuid uuid)
        {
            if (uuid == null) throw new ArgumentNullException(nameof(uuid));
            return Task.FromResult(DiscoverService(uuid));
        }

        /// <summary>
        /// Asynchronous version of the synchronous <see cref="DiscoverService"/>
        /// </summary>
        /// <see cref="DiscoverService(Uuid)"/>
        /// <param name="uuid">Shared Service UUID</param>
        /// <returns>Service object or <code>null</code> if non-existing service</returns>
        public Task<IService> DiscoverServiceAsync(string uuid)
        {
            if (uuid == null)
            {
                throw new ArgumentNullException(nameof(uuid));
            }

            return Task.FromResult(DiscoverService(Uuid.Create(uuid)));
        }

        /// <summary>
        ///     Locally discovers all GATT services (primary).<br/>
        ///     Services discovered are stored in <see cref="Services"/>
        ///     and may be accessed by their UUID<br/>
        ///     <note>
        ///         If discovery has previously been completed, then this method
        ///         will act as same as <see cref="Services"/> property
        ///     </note>
        /// </summary>
        /// <returns>ServiceCollection containing all discovered services or <code>null</code> if no services</returns>
        /// <exception cref="ServiceDiscoveryException">GATT service discovery failed</exception>
        public ServiceCollection DiscoverServices()
        {
            var connection = EnsureConnected();
            // Full discovery runs once per connection. ForgetServices resets it.
            if (_fullDiscoverDone)
            {
                return _gattServices;
            }

            try
            {
                var enableAllDescriptors = _securityManager.SecurityTestSettings.EnableAllDescriptors;
                _gattServices = new ServiceCollection(connection.GetGattController().DiscoverAllServices()
                    .Select(s => new Service(this, s, new ConnectionStatus(connection), enableAllDescriptors)));
                _fullDiscoverDone = true;
                return _gattServices;
            }
            catch (Exception ex)
            {
                ExceptionMapper.RemapNibelungExceptions(ex);
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
        }

        /// <summary>
        ///     The asynchronous version of the synchronous <see cref="DiscoverServices()"/>
        /// </summary>
        /// <returns>ServiceCollection containing all discovered services or <code>null</code> if no services</returns>
        public Task<ServiceCollection> DiscoverServicesAsync()
        {
            return Task.FromResult(DiscoverServices());
        }

        /// <summary>
        ///     Discovers GATT services based on a set of predefined (<paramref name="uuids"/>)
        ///     selected by caller.
        /// </summary>
        /// <param name="uuids">Service UUIDs to discover</param>
        /// <returns>ServiceCollection containing all discovered services or <code>null</code> if no services</returns>
        /// <exception cref="ArgumentNullException">Service UUID list must be defined</exception>
        public ServiceCollection DiscoverServices(IEnumerable<Uuid> uuids)
        {
            if (uuids == null) throw new ArgumentNullException(nameof(uuids));
            var connection = EnsureConnected();

            foreach (var serviceId in uuids)
            {
                DiscoverServiceWorker(serviceId, connection, false);
            }

            if (_gattServices == null)
            {
                // An empty collection is returned rather than null when nothing has been
                // discovered yet.
                _gattServices = new ServiceCollection(Enumerable.Empty<IService>());
            }
            return _gattServices;
        }

        /// <summary>
        ///     Same as <see cref="DiscoverServices()"/> except only specified services are
        ///     included
        /// </summary>
        /// <param name="uuids">Service UUIDs to discover</param>
        /// <returns>ServiceCollection containing all discovered services or <code>null</code> if no services</returns>
        public ServiceCollection DiscoverServices(params Uuid[] uuids)
        {
            return DiscoverServices((IEnumerable<Uuid>)uuids);
        }

        /// <summary>
        ///     Same as <see cref="DiscoverServices(IEnumerable{Uuid})"/>, except returns a Task instance
        /// </summary>
        /// <param name="uuids">Service UUIDs to discover</param>
        /// <returns>ServiceCollection containing all discovered services or <code>null</code> if no services</returns>
        public Task<ServiceCollection> DiscoverServicesAsync(IEnumerable<Uuid> uuids)
        {
            return Task.FromResult(DiscoverServices(uuids));
        }

        /// <summary>
        ///     Same as <see cref="DiscoverServices()"/> except only specified services are
        ///     included
        /// </summary>
        /// <param name="uuids">Service UUIDs to discover</param>
        /// <returns>ServiceCollection containing all discovered services or <code>null</code> if no services</returns>
        public Task<ServiceCollection> DiscoverServicesAsync(params Uuid[] uuids)
        {
            return Task.FromResult(DiscoverServices(uuids));
        }

        /// <summary>
        ///     Same as <see cref="DiscoverServices(IEnumerable{Uuid})"/> <br/>
        /// </summary>
        /// <param name="uuids">Service UUIDs to discover</param>
        /// <returns>ServiceCollection containing all discovered services or <code>null</code> if no services</returns>
        public ServiceCollection DiscoverServices(IEnumerable<string> uuids)
        {
            if (uuids == null)
            {
                throw new ArgumentNullException(nameof(uuids));
            }

            var connection = EnsureConnected();
            foreach (var uuid in uuids)
            {
                DiscoverServiceWorker(Uuid.Create(uuid), connection, false);
            }

            // This overload does not create an empty collection, so it can return null.
            return _gattServices;
        }

        /// <summary>
        ///     Removes all discovered service information from the device.
        ///     The methods <see cref="DiscoverServices()"/> and <see cref="DiscoverService(Uuid)"/> becomes
        ///     usable after invoking this method
        /// </summary>
        public void ForgetServices()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "CPD ForgetServices()");

            _gattServices = null;
            _specificServiceDiscovered.Clear();
            _fullDiscoverDone = false;
            if (IsConnected)
            {
                // The controller-side cache is cleared too, so the next discovery really queries
                // the device.
                EnsureConnected().GetGattController().ForgetAllServices();
            }
        }

        /// <summary>
        ///     Negotiates the MTU size synchronously. Any failure is just
        ///     logged, and the only way to know if the operation was successful
        ///     is by checking the <see cref="MtuSizeNegotiated"/> flag after
        ///     this method returns
        /// </summary>
        public int NegotiateMTU()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "CPD NegotiateMTU()");
            var connection = EnsureConnected();

            // This doesn't need to have a connection state lock timeout. If the
            // connection is lost, the underlying worker processing callbacks will
            // terminate waiting for a response for us with an exception. 
            try
            {
                var result = connection.GetAttController().NegotiateMTUSize();
                // The flag is set only on success. It is reset on every close.
                _mtuSizeNegotiated = true;
                Logger.Debug("ATT-MTU Size negotiated to : {0}", result);
                return result;
            }
            catch (AttCommandCanceledException aex)
            {
                Logger.Warn(aex, "Negotiate ATT-MTU size ATT TIMEOUT for " +
                                 "Connection Handle: {0}, Error: {1}", connection.ConnectionHandle,
                    aex.Message);
                DisconnectOnUsersBehalf();
                throw new CPDException("NegotiateMTU() ATT timeout", aex);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Negotiate ATT-MTU size failed for " +
                                "Connection Handle: {0}, Error: {1}", connection.ConnectionHandle,
                    ex.Message);
                // A failed negotiation reports the minimum MTU and leaves MtuSizeNegotiated false.
                return AttConsts.MinMTUSize;
            }
        }

        /// <summary>
        ///     Asynchronous version of <see cref="NegotiateMTU"/>
        /// </summary>
        public async Task<int> NegotiateMTUAsync()
        {
            EnsureConnected();
            return await Task.Run(() => NegotiateMTU()).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the size of the GATT send queue (for write operations)
        /// </summary>
        /// <returns></returns>
        public int GetQueueSize()
        {
            return (_cpDevice).GetAttSendQueueSize(EnsureConnected().ConnectionHandle);
        }

        /// <summary>
        /// Spin-waits indefinitely until a device has sent all write-operations
        /// from it's internal GATT write queue over the air.
        /// Read operations from the queue are always immediately
        /// sent to the peripheral without any queueing up locally
        /// </summary>
        public void WaitPendingWriteOperations()
        {
            WaitPendingWriteOperations(-1,CancellationToken.None);
        }

        /// <summary>
        /// Spin-waits indefinitely until a device has sent all write-operations
        /// from it's internal GATT write queue over the air.
        /// Read operations from the queue are always immediately
        /// sent to the peripheral without any queueing up locally.
        /// The caller can halt (throws OperationCanceledException) the operation by 
        /// setting the supplied <paramref name="cancellationToken"/> token
        /// </summary>
        public void WaitPendingWriteOperations(CancellationToken cancellationToken)
        {
            WaitPendingWriteOperations(-1, cancellationToken);
        }

        /// <summary>
        /// Spin-waits until a device has sent all write-operations
        /// from it's internal GATT write queue over the air, or the supplied
        /// <paramref name="timeout"/> elapses.
        /// </summary>
        /// <returns> Returns true of the queue is empty, or false if the timeout was reached</returns>
        public bool WaitPendingWriteOperations(TimeSpan timeout)
        {
            return WaitPendingWriteOperations(ToMillisecondsTimeout(timeout), CancellationToken.None);
        }

        /// <summary>
        /// Spin-waits until a device has sent all write-operations
        /// from it's internal GATT write queue over the air, or the supplied
        /// <paramref name="timeout"/> elapses or the operation is aborted via the <paramref name="cancellationToken"/>.<br/>
        /// An <see cref="OperationCanceledException"/> is thrown if the cancellationToken signals a stop request.
        /// </summary>
        /// <returns> Returns true of the queue is empty, or false if the timeout was reached</returns>
        public bool WaitPendingWriteOperations(TimeSpan timeout, CancellationToken cancellationToken)
        {
            return WaitPendingWriteOperations(ToMillisecondsTimeout(timeout), cancellationToken);
        }

        private static int ToMillisecondsTimeout(TimeSpan timeout)
        {
            if (timeout == Timeout.InfiniteTimeSpan)
            {
                return -1;
            }

            // The timeout is clamped to 0..int.MaxValue ms. A negative TimeSpan other than
            // Infinite becomes 0, which returns false at once if the queue is not empty.
            return (int)Math.Min(int.MaxValue, Math.Max(0, timeout.TotalMilliseconds));
        }

        /// <summary>
        /// Spin-waits until a device has sent all write-operations
        /// from it's internal GATT write queue over the air, or the supplied
        /// <paramref name="millisecondsTimeout"/> elapses.
        /// </summary>
        /// <returns> Returns true of the queue is empty, or false if the timeout was reached</returns>
        public bool WaitPendingWriteOperations(int millisecondsTimeout)
        {
            return WaitPendingWriteOperations(millisecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// Spin-waits until a device has sent all write-operations
        /// from it's internal GATT write queue over the air, or the supplied
        /// <paramref name="millisecondsTimeout"/> elapses or the operation is aborted
        /// via the <paramref name="cancellationToken"/>.
        /// An <see cref="OperationCanceledException"/> is thrown if the cancellationToken signals a stop request.
        /// </summary>
        /// <param name="millisecondsTimeout">The timeout in milliseconds - set to -1 to wait indefinitely</param>
        /// <param name="cancellationToken">Token used to abort the operation, throwing an <see cref="OperationCanceledException"/> exception</param>
        /// <returns>Returns true of the queue is empty, or false if the timeout was reached</returns>
        public bool WaitPendingWriteOperations(int millisecondsTimeout, CancellationToken cancellationToken)
        {
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger, "CPD WaitPendingWriteOperations({0})",
                    millisecondsTimeout == -1
                        ? "<indefinitely>"
                        : millisecondsTimeout + "ms");
            }

            // -1 means wait indefinitely. Anything lower is rejected.
            if (millisecondsTimeout < -1)
            {
                throw new ArgumentOutOfRangeException(nameof(millisecondsTimeout),
                    "Must be larger than -2");
            }

            var timoutStopWatch = Stopwatch.StartNew();
            int qSize = GetQueueSize();
            while (qSize > 0)
            {
                // With an infinite timeout this stays at int.MaxValue, so only cancellation or an
                // empty queue ends the loop.
                int timeBeforeWeShouldWakeUp =
                    millisecondsTimeout == -1
                        ? int.MaxValue
                        : ((int) (millisecondsTimeout - timoutStopWatch.ElapsedMilliseconds));
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("WaitPendingWriteOperations loop: Queue Size = {0}, " +
                                 "time left: {1}", qSize,
                        millisecondsTimeout == -1
                            ? "<indefinitely>"
                            : (timeBeforeWeShouldWakeUp + "ms"));
                }

                if (timeBeforeWeShouldWakeUp <= 0)
                {
                    Logger.Debug("WaitPendingWriteOperations: Timeout reached");
                    return false;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Debug("WaitPendingWriteOperations: Cancellation requested");
                    throw new OperationCanceledException();
                }

                // Sleep a little, don't want to take all cpu shares away from other threads
                // Also ensure we don't sleep longer than the timeout perimeter
                int waitMs = Math.Min(Math.Min(500, qSize * 10), timeBeforeWeShouldWakeUp);
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("WaitPendingWriteOperations: Sleeping for {0}ms", waitMs);
                }

                SpinWait.SpinUntil(() =>
                {
                    qSize = GetQueueSize();
                    return qSize == 0;
                }, waitMs);
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("WaitPendingWriteOperations: Queue is empty");
            }

            return true;
        }

        /// <summary>
        /// Clears out all callbacks made available to caller, i.e. aborts listeners attached
        /// to device events
        /// </summary>
        public void ClearAllPublicHandlers()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "CPD ClearAllPublicHandlers('{0}')", Address);
            ClearAllPublicHandlersInternal();
        }

        #region Internal APIs

        internal void DoConnectBonding(bool skipBondingAfterConnect)
        {
            // A known device bonds right after connect unless skipBondingAfterConnect is set. In
            // that case its stored identity is discarded instead.
            if (SecurityManager.IsKnown)
            {
                if (skipBondingAfterConnect)
                {
                    Logger.Debug("DoConnectBonding(): Device is known but skipBondingAfterConnect is set. Clearing bond information!");
                    _securityManager.ClearIdentity();
                }
                else
                {
                    // Non-blocking operation
                    Logger.Debug("DoConnectBonding: Device is known. Trying to bond");
                    _securityManager.BondWithKnownDevice();
                }
            }
            else
            {
                Logger.Debug("DoConnectBonding: Unknown device. No bonding done");
            }
        }

        #endregion

        private void ClearAllPublicHandlersInternal()
        {
            OnDisconnect = null;
            OnPacketLengthUpdate = null;
            OnConnectionParametersUpdated = null;
            OnConnectionParametersUpdateRequested = null;
            OnCoCConnectionRequest = null;
            _securityManager.ClearAllPublicHandlers();
        }

        private IService DiscoverServiceWorker(Uuid uuid,
            IConnection connection, bool exitOnFirstDiscovery)
        {
            try
            {
                var enableAllDescriptors = _securityManager.SecurityTestSettings.EnableAllDescriptors;
                IEnumerable<IService> services = connection
                    .GetGattController()
                    .DiscoverSpecificService(uuid, exitOnFirstDiscovery)
                    .Select(s => new Service(this, s, new ConnectionStatus(connection), enableAllDescriptors));

                if (_gattServices != null)
                {
                    // This is a set operator -- will never add the same service twice
                    // to the final result
                    services = _gattServices.Union(services);
                }

                _gattServices = new ServiceCollection(services);
                // The UUID is recorded even if nothing was found, so later lookups skip the query.
                _specificServiceDiscovered.Add(uuid);
                return _gattServices[uuid];
            }
            catch (Exception ex)
            {
                ExceptionMapper.RemapNibelungExceptions(ex);
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
        }

        private void ValidateCanConnect(ushort minConnectionInterval, ushort maxConnectionInterval,
            bool highPriority, double roundedMaxConnectionIntervalIntoMs, ushort roundedMaxConnectionInterval)
        {
            if (!_cpDevice.CanCreateConnection(highPriority))
            {
                throw new ConnectException(ConnectFailPhase.ConnectPhase,
                    "Cannot create more connections of given type under" +
                    " current connection policy ({0}-priority)",
                    highPriority ? "high" : "low");
            }

            if (!_cpDevice.CanUseConnectionInterval(highPriority, minConnectionInterval))
            {
                throw new ArgumentException("Connection interval " +
                                            "is not compatible with connection policy",
                    nameof(minConnectionInterval));
            }

            Logger.Debug("Connect: maxConnectionInterval rounds down to {0} (was {1})",
                roundedMaxConnectionIntervalIntoMs,
                maxConnectionInterval);
            // The rounded maximum must exceed the minimum. For example, min 20 with max 25 gives
            // 21, which passes, while min 21 with max 29 fails.
            if (roundedMaxConnectionInterval <= minConnectionInterval)
            {
                throw new ArgumentException("maxConnectionInterval rounded down " +
                                            "to nearest multiple of 10 ms must be " +
                                            "greater than minConnectionInterval");
            }
        }

        private void DisconnectOnUsersBehalf()
        {
            Logger.Debug("Trying to disconnecting device on users behalf");
            try
            {
                // Failures during this disconnect are swallowed so that the original exception
                // reaches the caller.
                Disconnect();
            }
            catch (Exception)
            {
                // Nop
            }
        }

        #region Callback handlers 

        internal void FireOnLeDataLengthChangeEvent(LeDataLengthChangeEventArgs e)
        {
            EventHelpers.InvokeUserEvent(
                this,
                nameof(OnPacketLengthUpdate),
                OnPacketLengthUpdate,
                () => new PacketLengthUpdateEventArgs(e.MaxTxOctets, e.MaxRxOctets),
                default(InvokeMethod));
        }

        private void FireOnDisconnectEventEvent(object sender, OnDisconnectEventArgs e)
        {
            FireOnDisconnectEventEvent(e.Reason, e.ReasonText);
        }

        /// <summary>
        /// Connection resources are torn down before user handlers run. Handlers therefore already
        /// see IsConnected as false and find no dynamic channels.
        /// </summary>
        private void FireOnDisconnectEventEvent(HciErrorCode errorCode, string reasonText)
        {
            // Shutdown connection resources
            CloseDownConnection(errorCode == HciErrorCode.ConnectionTerminatedByLocalHost);
            EventHelpers.InvokeUserEvent(
                this,
                nameof(OnDisconnect),
                OnDisconnect,
                () => new DisconnectEventArgs((byte)errorCode, reasonText, Address),
                default(InvokeMethod));
        }

        private void FireOnConnectionParametersUpdatedEvent(object sender,
            CyveZo.Nibelung.Communication.Base.HCI.ConnectionUpdatedEventArgs e)
        {
            EventHelpers.InvokeUserEvent(
                this,
                nameof(OnConnectionParametersUpdated),
                OnConnectionParametersUpdated,
                () => new ConnectionUpdatedEventArgs(e),
                default(InvokeMethod));
        }

        private bool FireOnConnectionParametersUpdateRequestedEvent(ConnectionUpdateParametersEventArgs updateParms)
        {
            return EventHelpers.InvokeUserEvent(
                this,
                nameof(OnConnectionParametersUpdateRequested),
                OnConnectionParametersUpdateRequested,
                () =>
                {
                    return updateParms;
                },
                default(InvokeMethod));
        }

        private void FireOnMtuSizeChangeEvent(object sender,
            CyveZo.Nibelung.Communication.Base.ATT.MtuSizeChangedEventArgs e)
        {
            EventHelpers.InvokeUserEvent(
                this,
                nameof(OnMtuSizeChanged),
                OnMtuSizeChanged,
                () => new Device.MtuSizeChangedEventArgs(e),
                default(InvokeMethod));
        }

        private void OnL2CapConnectionUpdateHandler(object sender, OnL2CapSignallingEventArgs e)
        {
            // Transform and check passed parameters
            if (!ValidateConnectionUpdateRequest(e))
            {
                Logger.Warn("L2CAP Signalling Connection Update Request. Failed internal validation. Rejecting Update Request!");
                // Reject L2CAP parameter update automatically
                e.Cancel = true;
                return;
            }

            ConnectionUpdateParametersEventArgs updated;
            try
            {
                updated = Mappers.ConstructCpdUpdateParms(e, _isHighPriority, _cpDevice.CurrentSchedulingBaseTimeMs);
                if (updated.ValuesAdjusted && Logger.IsDebugEnabled)
                {
                    Logger.Debug("Connection Update Request Parameters adjusted:"
                        + Environment.NewLine
                        + $"  Requested values: {updated.RequestedValues}"
                        + Environment.NewLine
                        + $"  Adjusted values : {updated}");
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Device requested a parameter update that is invalid: " + ex.Message);
                // Reject L2CAP parameter update automatically
                e.Cancel = true;
                return;
            }

            // InvokeUserEvent returns true when a user handler threw. In that case the update is
            // rejected, whatever CancelUpdate says.
            if (FireOnConnectionParametersUpdateRequestedEvent(updated))
            {
                // Reject the update if user has any arbitrary exception raised during event handling
                Logger.Error("User OnConnectionParametersUpdateRequested handler threw "
                    + "exception. Rejecting Update Request!");
                e.Cancel = true;
                return;
            }

            // Was the update denied?
            if (updated.CancelUpdate)
            {
                Logger.Debug("User OnConnectionParametersUpdateRequested signal Cancel. Rejecting Update Request!");
                e.Cancel = true;
                return;
            }

            // Update event with new values
            UpdateParmsFromCpd(e, updated);
        }

        /// <summary>
        /// No data input to modify, only check input. Ensure the requested nibelung "CE length" of update request is withing 
        /// the boundaries of what CPD smoke-and-mirrors budget is defined to handle
        /// </summary>
        private bool ValidateConnectionUpdateRequest(OnL2CapSignallingEventArgs e)
        {
            int maxCeLength = _cpDevice.GetMaxCeLength(_isHighPriority);
            // The check uses CE length only. A request that asks for more than the per-priority
            // budget is always rejected before the user sees it.
            return (e.MaxCeLength <= maxCeLength);
        }

        #endregion

        private void EnsureNotUsbDisconnected()
        {
            if (_usbDisconnected)
            {
                throw new UsbNotConnectedException("NoahLINK Wireless disconnected");
            }
        }

        internal IConnection EnsureConnected()
        {
            EnsureNotDisposed();
            var connection = _connection;
            // This tests the field rather than the local copy. A concurrent close can null the
            // field after the copy was taken.
            if (_connection == null)
            {
                throw new NotConnectedException("Not connected");
            }

            EnsureNotUsbDisconnected();

            return connection;
        }

        private void EnsureNotDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("Device instance has been disposed");
            }
        }

        internal void EnsureNotConnected()
        {
            if (_connection != null)
            {
                throw new NotConnectedException("Operation not possible on a connected device");
            }
        }

        internal bool IsEncrypted()
        {
            return (IsConnected && _connection.GetSmpController().IsEncrypted);
        }

        internal bool IsBonded()
        {
            try
            {
                return (IsConnected && _connection.GetSmpController().IsBonded);
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal SecurityCapabilities BondingCapabilities()
        {
            return IsConnected ? 
                _connection.GetSmpController().Capabilities.MapSecurityCapabilities() : 
                    SecurityCapabilities.None;
        }

        internal int BondingKeySize()
        {
            return IsConnected ? _connection.GetSmpController().KeySize : 0;
        }

        internal void UpdateValues(sbyte rssi, DecodedDataTypes dataTypes, AdvertisingEventType eventType)
        {
            var mapped = eventType.MapAdvertisementType(IsScanMergingEnabled());
            _adDataStore.UpdateValues(rssi, dataTypes, mapped);
        }

        private bool IsScanMergingEnabled()
        {
            return _controller.Options.AreFeaturesEnabled(FeatureFlags.MergeScanReports);
        }

        private void CloseConnection()
        {
            // A disposed or unconnected device has nothing to close, so no disconnect event is
            // raised.
            if (IsDisposed || !IsConnected)
            {
                return;
            }

            Logger.Debug("Disconnecting: {0}", Address);
            try
            {
                _mtuSizeNegotiated = false;
                // Disconnect listeners are notified first. That path already closes the
                // connection, so DisconnectInternal then finds nothing and returns at once.
                FireOnDisconnectEventEvent(HciErrorCode.ConnectionTerminatedByLocalHost,
                    "Connection Terminated By Local Host");

                const byte UserTerminated = (byte)0x16;
                DisconnectInternal(UserTerminated, false);
            }
            catch (Exception)
            {
                // Nop
            }
        }

        private void DisconnectInternal(byte reason, bool waitForDisconnect)
        {
            var connection = _connection;
            // When the USB dongle is gone no HCI command can be sent, so nothing is cleaned up
            // here. The connection field stays set.
            if  ( (connection == null) || _usbDisconnected)
            {
                return;
            }

            try
            {
                var result = connection.Disconnect((HciErrorCode)reason, waitForDisconnect);
                if (!result.IsSuccess)
                {
                    Logger.Warn("Disconnect failed : {0}", result.StatusMessage);
                }
            }
            catch (HciUnknownHandleException uex)
            {
                // This happens when the Noahlink device is removed, so it is an expected exception
                Logger.Trace(uex, "HCI Unknown Connection Handle");
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Disconnect exception : {0}", ex.Message);
            }
            finally
            {
                // Channels are told that the host closed the link only for reason 0x16. The
                // user-terminated constant has that value, so Disconnect() counts as a local
                // close.
                bool disconnectByHost = reason == (byte) HciErrorCode.ConnectionTerminatedByLocalHost;
                CloseDownConnection(disconnectByHost);
            }
        }

        private void CloseDownConnection(bool terminatedByLocalHost)
        {
            var connection = _connection;
            if (connection != null)
            {
                try
                {
                    connection.Dispose();
                }
                catch
                {
                    // Nop
                }
                // The handler is detached before the connection is dropped, so a stale signalling
                // controller cannot call back into this device.
                _l2CapSignallingController.OnCreateChannelRequest -= SignallingControllerOnCreateChannelRequest;
                _connection = null;
            }

            _mtuSizeNegotiated = false;

            Logger.Debug($"Disposing dynamic channels. TerminatedByLocalHost: {terminatedByLocalHost}");
            DisposeDynamicChannels(terminatedByLocalHost);
        }

        private static void UpdateParmsFromCpd(OnL2CapSignallingEventArgs parms, ConnectionUpdateParametersEventArgs updated)
        {
            var nibParms = new NibelungConnectParms(updated.MinConnectionIntervalMs,
                updated.MaxConnectionIntervalMs, updated.SupervisionTimeoutMs);
            parms.ConnIntervalMin = nibParms.MinConnectionInterval;
            parms.ConnIntervalMax = nibParms.MaxConnectionInterval;
            parms.SupervisionTimeout = nibParms.SupervisionTimeout;
            parms.ConnLatency = updated.Latency;
            parms.MinCeLength = updated.MinCeLength;
            parms.MaxCeLength = updated.MaxCeLength;
        }

        /// <summary>
        ///     Ensures a connection can be established at the current time
        /// </summary>
        /// <exception cref="NotConnectedException">NoahLINK device not connected</exception>
        /// <exception cref="AlreadyConnectedException">Already connected to ble device</exception>
        /// <exception cref="ConnectException">Cannot connect due to number of connections currently</exception>
        private void EnsureConnectIsPossible()
        {
            EnsureNotDisposed();
            if (IsConnected)
            {
                Logger.Error("Already connected to device (EnsureConnectIsPossible)");
                throw new AlreadyConnectedException("Already connected to device");
            }

            EnsureNotUsbDisconnected();
            // The check counts the connection about to be made.
            EnsureConnectionsCanBeCreated(_controller.Hci.NumberOfOpenConnections + 1);

            if (_controller.Hci.ConnectInProgress)
            {
                Logger.Error("Cannot execute more than one Connect call at the same time (EnsureConnectIsPossible)");
                throw new ConnectException(ConnectFailPhase.ConnectPhase,
                    "Cannot execute more than one Connect call at the same time");
            }
        }

        public override int GetHashCode()
        {
            return _deviceId;
        }

        public override bool Equals(object obj)
        {
            // Equality is by reference only. Two devices with the same id are not equal even
            // though they hash alike.
            return this == obj;
        }

        #region IEquatable

        private bool Equals(BleDevice other)
        {
            // On purpose, works as &reference is used -- unless overriden on purpose
            return Equals((object)other);
        }

        #endregion

        #region internals

        private void DisposeDynamicChannels(bool terminatedByLocalHost)
        {
            try
            {
                // If any channel throws, the remaining channels are skipped. The list is still
                // cleared afterwards.
                foreach (var channel in _dynamicChannels)
                {
                    channel.ExternallyDisconnected(terminatedByLocalHost);
                    channel.Dispose();
                }
            }
            catch (Exception)
            {
            }

            _dynamicChannels.Clear();
        }

        private void FreeControllerEvents()
        {
            var connection = _connection;
            if (connection != null && connection.IsConnected)
            {
                // Only handlers that were attached on a live connection are detached, and only
                // while it is still connected.
                connection.SafeWithController<IHciController>(hciController =>
                {
                    hciController.OnConnectionParametersUpdated -= FireOnConnectionParametersUpdatedEvent;
                });

                connection.SafeWithController<IAttController>(attController =>
                {
                    attController.OnMtuSizeChange -= FireOnMtuSizeChangeEvent;
                });
            }
        }

        #endregion

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            var deviceName = DeviceName ?? "<unknown>";
            var address = Address ?? "<unknown address>";
            if (IsDisposed)
            {
                return "Device Name: " + deviceName + " - DISPOSED - (" + address + ")";
            }

            return $"Device Name: {deviceName} ({address}), Advertisement: {Advertisement}";
        }

        private void Dispose(bool disposing)
        {
            if (!disposing || IsDisposed)
            {
                return;
            }

            try
            {
                Logger.Debug("BleDevice Dispose. BleDevice instance: " +
                              "Object-Id: 0x{0:X4} (IsConnected: {1})", _objectId, IsConnected);

                // Handlers are cleared first so that teardown below raises no user events.
                ClearAllPublicHandlersInternal();
                FreeControllerEvents();
                DisposeDynamicChannels(true);
                CloseConnection();
                _l2CapSignallingController?.Dispose();
                _l2CapSignallingController = null;
                _securityManager.Dispose();
                _connection?.Dispose();
                _connection = null;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Exception disposing BleDevice instance");
            }

            // This is set even when teardown threw, so a second Dispose does nothing.
            IsDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #region ChannelAcceptor

        private sealed class ChannelAcceptor : ICoCConnectionAcceptor, IDisposable
        {
            private BleDevice _device;
            private DynamicChannelCreateRequestEventArgs _channelRequestArgs;

            public ChannelAcceptor(BleDevice device, DynamicChannelCreateRequestEventArgs channelRequestArgs)
            {
                _device = device;
                _channelRequestArgs = channelRequestArgs;
            }

            public ICoChannel AcceptConnection(ushort psm, CoCConnectionParms destinationParms,
                CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback)
            {
                return _device.ChannelAcceptCallback(psm, destinationParms, _channelRequestArgs,
                    incomingDataCallback, creditsCallback);
            }

            public void RejectConnection(ConnectionRejectReason reason)
            {
                ChannelRejectCallback(_channelRequestArgs, reason);
            }

            public void Dispose()
            {
                _device = null;
                _channelRequestArgs = null;
            }
        }

        #endregion
        
    }
}
