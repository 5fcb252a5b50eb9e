/*
 * Manages BLE links to a left and a right fitting node over the CPD transport. Nodes are connected
 * either in normal mode or by a stored device identity, then bonded and authenticated to get a
 * message transformer. The node's GATT service is discovered before the connector reports
 * IsConnected. ConnectedDevice, keyed by the node address string, is the shared registry that
 * almost every operation checks through GetConnectedDevice, while LeftNode and RightNode decide
 * which node a Side refers to. GATT reads, writes and notifications resolve characteristic names
 * through the UUID mapper, cache services per node and per device, and pass encrypted
 * characteristics through the node's transformer. Disconnect tears down subscriptions, caches,
 * device handlers and the per-side LoLA and RPT clients; the expected order is connect,
 * authenticate, find services, then GATT or LoLA use.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Nibelung.CPD;
using Nibelung.CPD.Device;
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.GATT;
using CyveZo.Nibelung.Core.Domain;
using Nibelung.Domain;
using Polly;
using Polly.Retry;
using Polly.Timeout;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.NoahLink;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Communication.BLE;
using CyveZo.Ratatosk.Communication.Cpd.Authentication.Legacy;
using CyveZo.Ratatosk.Communication.Cpd.Ble;
using CyveZo.Ratatosk.Communication.Cpd.Helpers;
using CyveZo.Ratatosk.Communication.Cpd.Authentication;
using CyveZo.Ratatosk.Communication.FittingDongleDriver.Internals;
using CyveZo.Ratatosk.Communication.Helpers;
using CyveZo.Ratatosk.Communication.LolaServiceClient;
using CyveZo.Ratatosk.Communication.FittingDongleDriver.Exceptions;
using CyveZo.Ratatosk.FittingDongleDriver.Helpers;
using CyveZo.Ratatosk.FittingDongleDriver.RptService;
using CyveZo.Ratatosk.Helpers;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.Security;
using Uuid = CyveZo.XPlatform.Ble.Contracts.Uuid;
using SignalStrength = CyveZo.Ratatosk.Communication.SignalStrength;

namespace CyveZo.Ratatosk.FittingDongleDriver
{
    /// <summary>
    /// Holds one registry of connected devices plus a left and a right node slot. Side-based calls
    /// (GetNodesForSide, GetToken, InitializeLola and others) only see nodes placed in those slots
    /// by AddConnectedDevice or AssignConnectedNode.
    /// </summary>
    internal class BleNodeConnectorCpd : IDisposable
    {
        /// <summary>
        /// Pass-through transformer that returns the same array in both directions. It is used when
        /// a node has no transformer, so notification handlers and the Encryptor always have one to
        /// call.
        /// </summary>
        private sealed class NullTransformer : IMessageTransformer
        {
            public byte[] TransformOutgoingMessage(byte[] message)
            {
                return message;
            }

            public byte[] TransformIncomingMessage(byte[] message)
            {
                return message;
            }

            /// <summary>
            /// Reporting the MIC as disabled makes an Encryptor built on this transformer report a
            /// header size of 0.
            /// </summary>
            public bool IsMicDisabled { get { return true; } }

            public void Dispose() { }
        }

        /// <summary>
        /// Adapts the node's IMessageTransformer to the IConnectionEncryptor that LolaServiceClient
        /// expects. The Uuid argument is ignored, so every characteristic goes through the same
        /// transformer.
        /// </summary>
        private sealed class Encryptor : IConnectionEncryptor
        {
            private readonly IMessageTransformer _messageTransformer;

            public Encryptor(IMessageTransformer messageTransformer)
            {
                // A null transformer, as on a node that never authenticated, falls back to the
                // pass-through, so encryption and decryption leave data unchanged.
                _messageTransformer = messageTransformer ?? new NullTransformer();
            }

            public byte[] Encrypt(Uuid uuid, byte[] data)
            {
                return _messageTransformer.TransformOutgoingMessage(data);
            }

            public byte[] Decrypt(Uuid uuid, byte[] data)
            {
                return _messageTransformer.TransformIncomingMessage(data);
            }

            public int EncryptionHeaderSize
            {
                // Four bytes are reserved when the MIC is active, the same figure as MicSize in
                // GetMaxPacketDataLength; otherwise no header space is reserved.
                get { return _messageTransformer.IsMicDisabled ? 0 : 4; }
            }
        }

        /// <summary>
        /// Connector-wide flag rather than a per-node one. FindServices sets it true, and
        /// Disconnect clears it only once the ConnectedDevice registry is empty, so one remaining
        /// node keeps it true.
        /// </summary>
        public bool IsConnected { get; protected internal set; }

        protected readonly FittingDongleTransport Transport;

        public Protocols Protocol { get; protected set; }

        internal event EventHandler<ConnectChannelProgressEventArgs> ConnectChannelProgressHandler;

        internal event EventHandler<FittingNetworkNodeConnectionEstablishedEventArgs> OnConnectionEstablished;

        public WirelessConnectionMode WirelessConnectionMode
        {
            get
            {
                // StreamingAllowed once any node has completed service discovery, StreamingDisallowed otherwise.
                return IsConnected ? WirelessConnectionMode.StreamingAllowed : WirelessConnectionMode.StreamingDisallowed;
            }
        }

        /// <summary>
        /// Shared pass-through given to new notification handlers when the node's
        /// MessageTransformer is null.
        /// </summary>
        private readonly IMessageTransformer _nullTransformer = new NullTransformer();
        /// <summary>
        /// GetMaxPacketDataLength subtracts this ATT header and, when the node's MIC is active,
        /// MicSize from the negotiated MTU to get the usable payload size.
        /// </summary>
        private const int AttHeaderSize = 3;
        private const int MicSize = 4;
        /// <summary>
        /// Timeout used by the GattSendAndWait overload that takes a Side but no timeout.
        /// </summary>
        internal const int GattSendAndWaitDefaultTimeoutMs = 5000;
        private bool disposed;
        /// <summary>
        /// Serializes the connect calls into CPD (normal and direct) and the reads behind
        /// NumberOfAvailableConnections.
        /// </summary>
        private readonly object _connectorLock = new object();

        private const int NumberOfDirectConnectRetriesDefault = 5;
        /// <summary>
        /// Supervision timeout passed to both connect paths. Incoming parameter-update requests are
        /// judged separately by ConnectionParameterUpdateValidator.
        /// </summary>
        private const ushort SupervisionTimeoutMs = 4000;

        /// <summary>
        /// Devices that already have the disconnect and parameter-update handlers attached.
        /// SetUpBleDeviceHandlers consults it so handlers are attached once per device object;
        /// every access happens under _registerDeviceHandlerLock.
        /// </summary>
        private readonly HashSet<global::Nibelung.CPD.Device.IBleDevice> _registeredDeviceHandlers = new HashSet<global::Nibelung.CPD.Device.IBleDevice>();
        private readonly object _registerDeviceHandlerLock = new object();
        /// <summary>
        /// Serializes Disconnect. Disconnect can be reached at the same time from API calls and
        /// from the device disconnect event.
        /// </summary>
        private readonly object _disconnectLock = new object();

        private static readonly ILoggerFactory XPlatformLoggerFactory = new NLogLoggerFactory();

        /// <summary>
        /// Registry of live devices keyed by node.Address.ToString(). Connect paths that replace
        /// node.Address also store the device under the new key, and lookups always derive the key
        /// from the node's current address.
        /// </summary>
        internal readonly ConcurrentDictionary<string, global::Nibelung.CPD.Device.IBleDevice> ConnectedDevice = new ConcurrentDictionary<string, global::Nibelung.CPD.Device.IBleDevice>();

        /// <summary>
        /// Services found per node, appended by AddService and dropped by RemoveDisconnectedDevice.
        /// GetCharacteristic checks this list before asking the device.
        /// </summary>
        private readonly ConcurrentDictionary<FittingNetworkNode, List<CpdService>> _services
            = new ConcurrentDictionary<FittingNetworkNode, List<CpdService>>();

        /// <summary>
        /// Per-device cache from service Uuid to the discovered service, filled lazily by
        /// DiscoverService. The entry is removed when the device is removed from the registry.
        /// </summary>
        private readonly ConcurrentDictionary<global::Nibelung.CPD.Device.IBleDevice, ConcurrentDictionary<Uuid, CpdService>> _deviceToServiceMap
            = new ConcurrentDictionary<global::Nibelung.CPD.Device.IBleDevice, ConcurrentDictionary<Uuid, CpdService>>();

        /// <summary>
        /// Two-slot arrays indexed by (int)side for the left and right clients. Side.Both never
        /// indexes them because every accessor rejects it or splits it into the two sides.
        /// </summary>
        private readonly ILolaServiceClient[] lolaServiceClients;
        private readonly IRptServiceClient[] rptServiceClients;
        /// <summary>
        /// Node address string, then characteristic hash code, then the one handler that fans
        /// notifications out to all callbacks. Every access locks on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, BleNotificationEventHandler>> subscriptions = new Dictionary<string, Dictionary<int, BleNotificationEventHandler>>();
        private readonly BleUuidMapper _bleUuidMapper;
        /// <summary>
        /// Nodes in these modes authenticate without encryption, always run full authentication,
        /// and keep their previous token even if that authentication fails.
        /// </summary>
        private static readonly HashSet<FittingNetworkNodeMode> DfuAndServiceMode = new HashSet<FittingNetworkNodeMode> { FittingNetworkNodeMode.Dfu, FittingNetworkNodeMode.Service };

        private bool? useAuthentication;

        /// <summary>
        /// Reads the setting once on first use, defaulting to true, and keeps the value for the
        /// connector's lifetime.
        /// </summary>
        private bool UseAuthentication
        {
            get
            {
                if (useAuthentication == null)
                {
                    useAuthentication = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "UseBleAuthentication", true);
                }

                return useAuthentication.Value;
            }
        }

        /// <summary>
        /// Unlike UseAuthentication, this and the following settings are read again from
        /// configuration on every access; the default is 8 retries after the first attempt.
        /// </summary>
        private static int NumberOfReconnects
        {
            get
            {
                return RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "NumberOfReconnects", 8);
            }
        }

        /// <summary>
        /// Passed to the Polly timeout policy in EstablishBleConnection; defaults to 4000 ms.
        /// </summary>
        private static int BleNodeConnectionTimeoutMilliseconds
        {
            get
            {
                return RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "BleNodeConnectionTimeoutMilliseconds", 4000);
            }
        }

        /// <summary>
        /// Total attempts for a direct connect by device identity, defaulting to
        /// NumberOfDirectConnectRetriesDefault (5).
        /// </summary>
        private static int NumberOfDirectConnectRetries
        {
            get
            {
                return RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "NumberOfDirectConnectRetries", NumberOfDirectConnectRetriesDefault);
            }
        }

        private static readonly NLog.Logger Logger = LogManager.GetLogger("Ratatosk.Ble");
        private FittingNetworkNode RightNode { get; set; }
        private FittingNetworkNode LeftNode { get; set; }
        public bool EnableMicTestHook { get; internal set; }
        public bool EnableMicMonitor { get; internal set; }
        public bool DisableMic { get; internal set; }
        /// <summary>
        /// ConnectionSlots is 3 minus the connected low-priority devices, and the high-priority
        /// figure is 2 minus the connected high-priority devices. For example, one high-priority
        /// device and no low-priority one gives (3, 1).
        /// </summary>
        public (uint ConnectionSlots, uint ResultingMaxHighPrioConnections) NumberOfAvailableConnections
        {
            get
            {
                lock (_connectorLock)
                {
                    int freeConnectionSlots = 3 - NumberOfLowConnectionInUse;
                    int freeHighConnectionSlots = 2 - NumberOfHighConnectionInUse;
                    return ((uint)freeConnectionSlots, (uint)freeHighConnectionSlots);
                }
            }
        }
        public int NumberOfHighConnectionInUse
        {
            get
            {
                return NumberOfConnectionInUse(true);
            }
        }
        public int NumberOfLowConnectionInUse
        {
            get
            {
                return NumberOfConnectionInUse(false);
            }
        }

        private readonly TimeSpan _delayBetweenConnectAttempts = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Reads DisableMic and EnableMicTestHook once here. GetToken and SetToken later derive
        /// EnableMicMonitor from DisableMic and force the test hook off when the MIC is disabled.
        /// </summary>
        public BleNodeConnectorCpd(FittingDongleTransport trans)
        {
            Protocol = Protocols.Ble;
            Transport = trans;
            _bleUuidMapper = new BleUuidMapper();
            lolaServiceClients = new ILolaServiceClient[2];
            rptServiceClients = new IRptServiceClient[2];
            DisableMic = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "DisableMic", false);
            EnableMicTestHook = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "EnableMicTestHook", false);
        }

        /// <summary>
        /// Counts only registry entries that are non-null and still report IsConnected, so an entry
        /// whose link has dropped but has not yet been removed does not take a slot.
        /// </summary>
        private int NumberOfConnectionInUse(bool lookingForHighPriority)
        {
            return ConnectedDevice.Values.Count(device => device != null && device.IsConnected && device.IsHighPriority == lookingForHighPriority);
        }

        /// <summary>
        /// The steps must run in this order. Authentication needs the device already registered and
        /// the node assigned to its side, and service discovery comes last because it sets
        /// IsConnected. Authentication and discovery failures disconnect the node before throwing.
        /// </summary>
        public void ConnectSingleNode(FittingNetworkNode node)
        {
            BleConnectSingleNode(node);
            BleAuthenticate(node);
            FindServices(node);
        }

        /// <summary>
        /// Connects a node in normal mode with Polly retries, registers the device, assigns the
        /// node to its side and negotiates the MTU. It raises OnConnectionEstablished only after
        /// the MTU has been checked.
        /// </summary>
        private void EstablishBleConnection(FittingNetworkNode node)
        {
            var bleDevice = node.MustBeCpdBleNodeOrThrow();
            // Resetting the LoLA state means a later InitializeLola does not treat the node as
            // already Enabled or NotAvailable from an earlier session.
            node.LolaState = LolaState.Unknown;
            var isDone = false;
            var mtuPhase = false;
            int retry = 0;

            // This checks the node's own device object, unlike BleConnectSingleNode, which checks
            // the registry first and returns quietly.
            if (bleDevice.IsConnected)
            {
                var message = $"EstablishBleConnection: Device {bleDevice.Address} ({node.SerialNumber} is already connected";
                Logger.Error(message);
                throw new ConnectionFailedException(ConnectFailedReason.AlreadyConnected, message, new object[] { node.Side });
            }

            var sw = Stopwatch.StartNew();
            // Exception filters are tried in the order written. ConnectException is simply
            // retried. BondingAuthException clears the stored identity on the node and the
            // security manager before retrying. Any other exception calls
            // LogThrowConnectionFailedException, which always throws, so a
            // ConnectionFailedException leaves the policy in place of the original.
            RetryPolicy connectToDeviceWithRetry = Policy.Handle<ConnectException>(ex =>
            {
                LogTrace($"Failed to establish BLE connection for node: {node} {ex.Message} Failed Phase: {ex.ConnectFailPhase}");
                return true;
            }).Or<BondingAuthException>(ex =>
            {
                LogWarn(ex, $"Error bonding with device: {ex.Message}");
                node.DeviceIdentity = null;
                bleDevice.SecurityManager.ClearIdentity();
                return true;
            }).Or<Exception>(ex =>
            {
                // mtuPhase is true only after AddConnectedDevice, so the node is disconnected only
                // when it has already been registered.
                if (mtuPhase)
                {
                    LogThrowConnectionFailedException(ex, true, node, $"Failed to negotiate MTU for node: {node} Error: {ex.Message}",
                        ConnectFailedReason.NegotiateMtuFailed);
                }
                else
                {
                    LogThrowConnectionFailedException(ex, false, node, $"Error establishing BLE connection for node: {node} {ex.Message}",
                        ConnectFailedReason.FailedToBond);
                }

                return false;
            }).WaitAndRetry(NumberOfReconnects,
                _ => _delayBetweenConnectAttempts, (exception, _, _) =>
                {
                    string exceptionText = exception is ConnectException cex
                        ? $"{cex.Message}, phase {cex.ConnectFailPhase}"
                        : exception.Message;
                    LogWarn(exception, $"Connection retry: {exceptionText}, {retry - 1} / {NumberOfReconnects} .. (Address={node.Address})");
                });
            // The retry policy wraps this timeout policy, so the timeout applies to each attempt
            // run inside the retry loop.
            var timeoutPolicy = Policy.Timeout(TimeSpan.FromMilliseconds(BleNodeConnectionTimeoutMilliseconds));

            connectToDeviceWithRetry.Wrap(timeoutPolicy).Execute(() =>
            {
                // State is reset at the start of every attempt so that a failure on a later
                // attempt is classified by that attempt's own phase. Identity is cleared so each
                // try starts unbonded.
                retry++;
                isDone = false;
                mtuPhase = false;
                bleDevice.SecurityManager.ClearIdentity();

                var oldDevice = bleDevice;
                LogTrace("Node {0} connecting to normal mode. Attempt: {1} / {2}", node, retry, NumberOfReconnects);
                // The CPD call may hand back a different device object than the one passed in.
                bleDevice = ConnectNormalMode(bleDevice);
                // When the device object changed, the node's address is rebuilt from the new
                // device, and the old object loses its handlers and is disposed. This keeps the
                // registry key and the disconnect events tied to the live object.
                if (bleDevice != oldDevice)
                {
                    SetAddressFromNibelungBleDevice(node, bleDevice);
                    UnregisterDeviceHandlers(oldDevice);
                    oldDevice.Dispose();
                }
                AddConnectedDevice(node, bleDevice);

                // This is set only after AddConnectedDevice. A failure in NegotiateMTU is
                // therefore reported as NegotiateMtuFailed, and the node, which is now
                // registered, is disconnected.
                mtuPhase = true;
                bleDevice.NegotiateMTU();
                isDone = true;
            });

            sw.Stop();
            // If Execute returns without an attempt reaching the end of MTU negotiation, the
            // failure is reported as FailedAfterRetry. The exit reason reads "maximum reconnects"
            // when the attempt counter equals NumberOfReconnects and "timeout" otherwise. The node
            // is not disconnected on this path.
            if (!isDone)
            {
                var exitReason = retry == NumberOfReconnects ? "Maximum number of reconnects reached" : "Retry logic exceed connection timeout";
                LogThrowConnectionFailedException(disconnectNode: false, node, 
                    message: $"Failed to establish BLE connection for node: {node} after retries " +
                             $"({retry}/{NumberOfReconnects} and timeout ({sw.ElapsedMilliseconds}/{BleNodeConnectionTimeoutMilliseconds})). " +
                             $"Exit reason={exitReason}", 
                    reason: ConnectFailedReason.FailedAfterRetry);
            }

            // An MTU below 5 is rejected and, since the node is registered by now, it is
            // disconnected. With an MTU of 4 the caller gets InvalidMtuSize instead of a later
            // size calculation built on it.
            if (bleDevice.MtuSize < 5)
            {
                LogThrowConnectionFailedException(disconnectNode: true, node,
                    message: $"Connection is terminated as the negotiated MTU is not valid: {bleDevice.MtuSize}, " +
                             $"should be at least {5}", 
                    reason: ConnectFailedReason.InvalidMtuSize);
            }

            LogTrace("Node {0} is connected over BLE at {1}:{2}", node, bleDevice.Address, bleDevice.DeviceId);
            EventHelpers.AsyncInvokeHandlers(Logger, this, OnConnectionEstablished, new FittingNetworkNodeConnectionEstablishedEventArgs(node));
        }

        /// <summary>
        /// Reconnects a node using its stored device identity; the call does nothing if the
        /// registry already holds a connected device for the node's address.
        /// </summary>
        public void BleDirectConnectSingleNode(FittingNetworkNode node)
        {
            var alreadyConnected = GetConnectedDevice(node)?.IsConnected == true;
            if (alreadyConnected)
            {
                LogWarn("Ignore the already connected node: {0}", node);
                return;
            }

            BleConnectUsingDeviceIdentity(node);
        }

        /// <summary>
        /// Replaces node.Address with an identifier built from the given device. Because
        /// ConnectedDevice is keyed by the address string, callers must register or look up the
        /// device only after this call.
        /// </summary>
        private static void SetAddressFromNibelungBleDevice(FittingNetworkNode node, global::Nibelung.CPD.Device.IBleDevice bleDevice)
        {
            var deviceId = DeviceIdHelpers.CreateDeviceIdFromBleDevice(bleDevice);
            var cpdBleDevice = new CpdBleDevice(null, bleDevice, deviceId, XPlatformLoggerFactory);
            node.Address = new CpdBleNodeIdentifier(cpdBleDevice);
        }

        /// <summary>
        /// Requires node.DeviceIdentity to be set. This path stores the device in the registry but
        /// does not put the node into LeftNode or RightNode; AssignConnectedNode does that.
        /// </summary>
        private void BleConnectUsingDeviceIdentity(FittingNetworkNode node)
        {
            var cpdDeviceIdentity = new DeviceIdentity(node.DeviceIdentity.BleDeviceIdentityBlob);
            var newDevice = DoDirectConnectWithRetry(cpdDeviceIdentity, node);

            // Update the address in the node
            ConnectedDevice[node.Address.ToString()] = newDevice;
        }

        /// <summary>
        /// Counts retry down from NumberOfDirectConnectRetries-1 to 0. A ConnectException before
        /// the last attempt is logged and followed by a 100 ms sleep; on the last attempt it
        /// becomes FailedAfterRetry and the node is disconnected. Any other exception ends the loop
        /// at once. With 5 attempts, retry runs 4,3,2,1,0 and the trace shows attempts 1 to 5. If
        /// the setting is zero or less the loop never runs, and null is returned after the event is
        /// raised.
        /// </summary>
        private global::Nibelung.CPD.Device.IBleDevice DoDirectConnectWithRetry(DeviceIdentity cpdDeviceIdentity, FittingNetworkNode node)
        {
            global::Nibelung.CPD.Device.IBleDevice connectedDevice = null;
            // The stopwatch is restarted for each attempt, so the final trace reports only the
            // duration of the last attempt.
            var sw = new Stopwatch();
            for (var retry = NumberOfDirectConnectRetries - 1; retry >= 0; retry--)
            {
                sw.Restart();
                var handlersSet = false;
                try
                {
                    lock (_connectorLock)
                    {
                        // The callback attaches the disconnect and parameter-update handlers
                        // during the connect itself, before any link event can arrive.
                        connectedDevice = Transport.CPD.ConnectToDeviceIdentity(
                            deviceIdentity: cpdDeviceIdentity,
                            minConnectionInterval: 10,
                            maxConnectionInterval: 20,
                            latency: 4,
                            highPriority: true,
                            supervisionTimeout: SupervisionTimeoutMs,
                            eventHandlerSetupCallback: SetUpBleDeviceHandlers);
                    }

                    // Set once the connect call has returned, so a later non-ConnectException
                    // failure counts as an MTU negotiation failure and the node is disconnected.
                    handlersSet = true;
                    connectedDevice.NegotiateMTU();
                    SetAddressFromNibelungBleDevice(node, connectedDevice);
                    node.BondingStatus = BleBondingStatus.Resolved;

                    // Success
                    node.WasConnectedUsingDeviceIdentity = true;
                    break;
                }
                catch (ConnectException ex)
                {
                    // Only the hash of the identity is put in the messages, not its contents.
                    var identityHash = node.DeviceIdentity.GetHashCode();
                    if (retry == 0)
                    {
                        LogThrowDirectConnectionFailedException(
                            new Communication.FittingDongleDriver.MappedExceptions.CpdMappedConnectException("Connect error", ex),
                            disconnectNode: true,
                            node,
                            ConnectFailedReason.FailedAfterRetry,
                            message: $"Failed to establish direct BLE connection with Identity (Hash: {identityHash}) after "
                                     + $"{NumberOfDirectConnectRetries} retries and {sw.ElapsedMilliseconds}ms");
                    }

                    if (Logger.IsTraceEnabled)
                    {
                        LogTrace($"Failed to establish direct connection to device with Identity (Hash: {identityHash}) ({ex.ConnectFailPhase}). " +
                                 $"Attempt: {NumberOfDirectConnectRetries - retry} / {NumberOfDirectConnectRetries}");
                    }
                }
                catch (Exception ex)
                {
                    if (handlersSet)
                    {
                        LogThrowDirectConnectionFailedException(ex,
                            disconnectNode: true,
                            node,
                            ConnectFailedReason.NegotiateMtuFailed,
                            message: $"Failed to negotiate MTU for node: {node} Error: {ex.Message}");
                    }
                    else
                    {
                        LogThrowDirectConnectionFailedException(ex,
                            disconnectNode: false,
                            node,
                            ConnectFailedReason.GeneralFailure,
                            message: $"Error establishing BLE connection for node: {node} {ex.Message}");
                    }
                }
                finally
                {
                    sw.Stop();
                }

                // Reached only after a ConnectException on a non-final attempt, because success
                // breaks out of the loop and every other path throws.
                Thread.Sleep(_delayBetweenConnectAttempts);
            }


            if (Logger.IsTraceEnabled)
            {
                LogTrace($"Node with {nameof(node.DeviceIdentity)}: {node.DeviceIdentity} " +
                         $"was connected in {sw.ElapsedMilliseconds}");
            }

            EventHelpers.AsyncInvokeHandlers(Logger, this, OnConnectionEstablished, new FittingNetworkNodeConnectionEstablishedEventArgs(node));
            return connectedDevice;
        }

        /// <summary>
        /// Puts an already connected node into its side slot after a direct connect, because
        /// BleConnectUsingDeviceIdentity does not do so. Any side other than Left, including Both,
        /// goes to the right slot.
        /// </summary>
        public void AssignConnectedNode(FittingNetworkNode node)
        {
            var alreadyConnected = GetConnectedDevice(node)?.IsConnected == true;
            if (alreadyConnected)
            {
                if (node.Side == Side.Left)
                {
                    LeftNode = node;
                }
                else
                {
                    RightNode = node;
                }
            }
            else
            {
                throw new InvalidOperationException("Cannot assign unconnected device");
            }
        }
        
        /// <summary>
        /// Registry-based guard: an already connected node is logged and skipped, and any other
        /// node goes through the normal-mode connection with retries.
        /// </summary>
        public void BleConnectSingleNode(FittingNetworkNode node)
        {
            var connectedBleDevice = GetConnectedDevice(node);
            if (connectedBleDevice != null && connectedBleDevice.IsConnected)
            {
                LogWarn("Ignore the already connected node: {0}", node);
                return;
            }

            EstablishBleConnection(node);
        }

        /// <summary>
        /// Returns the security manager's index for the node's stored identity, or -1. The checks
        /// run in order: bonding unsupported, already connected, status not None, empty identity
        /// blob. Only the last three leave the status untouched or reset it as written; the first
        /// two and the last also set None.
        /// </summary>
        public int ResolveDeviceIdentity(FittingNetworkNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            Logger.Debug($"Resolving device identity, side: {node.Side}");
            try
            {
                if (node.IsBleBondingSupported == false)
                {
                    Logger.Debug($"Device identity resolving skipped as node does not support it. Mode: {node.Mode} - IsConnectAndReadFlagSupported: {node.IsConnectAndReadFlagSupported}");
                    node.BondingStatus = BleBondingStatus.None;
                    return -1;
                }
                if (node.IsConnected)
                {
                    Logger.Debug("Device identity resolving skipped as node is already connected");
                    node.BondingStatus = BleBondingStatus.None;
                    return -1;
                }
                // Resolution is only attempted from BleBondingStatus.None, so a node that is
                // Bonded or Resolved keeps its status and gets -1.
                if (node.BondingStatus != BleBondingStatus.None)
                {
                    Logger.Trace($"Network node bonding state is not ready for resolving device identity: {node.BondingStatus}");
                    return -1;
                }
                if (node.DeviceIdentity?.BleDeviceIdentityBlob == null || node.DeviceIdentity.BleDeviceIdentityBlob.Any() == false)
                {
                    Logger.Trace("Network node holds no information for device identity");
                    node.BondingStatus = BleBondingStatus.None;
                    return -1;
                }
                // MustBeCpdBleNodeOrThrow runs inside the try block, so a node that is not a CPD
                // BLE node also ends in the catch block and returns -1.
                var result = node.MustBeCpdBleNodeOrThrow().SecurityManager.ResolveDeviceIdentity(new DeviceIdentity(node.DeviceIdentity.BleDeviceIdentityBlob));
                // A non-negative index means the identity is known, so the node is marked Resolved.
                node.BondingStatus = result > -1 ? BleBondingStatus.Resolved : BleBondingStatus.None;
                return result;
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed here, and the method falls through to
                // reset the status and return -1.
                if (Logger.IsErrorEnabled)
                {
                    Logger.Warn($"Error while resolving device identity {ex}");
                }
            }
            node.BondingStatus = BleBondingStatus.None;
            return -1;
        }

        /// <summary>
        /// Returns true if the link is already encrypted or if bonding ran without throwing. It
        /// returns false when the node is not connected, its platform does not support bonding, or
        /// its status is not ready. A bonding error resets the status and is rethrown.
        /// </summary>
        public bool PerformBleBonding(FittingNetworkNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            var device = GetConnectedDevice(node);
            if (device == null || device.IsConnected == false)
            {
                LogWarn($"Ignore as node is not connected: {node}");
                node.BondingStatus = BleBondingStatus.None;
                return false;
            }
            if (device.SecurityManager.IsEncrypted == true)
            {
                node.BondingStatus = BleBondingStatus.Bonded;
                Logger.Debug("Ble bonding skipped as nodes are already bonded");
                return true;
            }
            if (node.Platform == null || node.IsBleBondingSupported == false)
            {
                Logger.Debug("BLE bonding is skipped as node platform is not supported " + (node.Platform?.Name ?? "Null"));
                node.BondingStatus = BleBondingStatus.None;
                return false;
            }
            if (node.BondingStatus.IsReadyForBonding() == false)
            {
                Logger.Trace($"Network node bonding state is not ready for new bonding: {node.BondingStatus}");
                return false;
            }
            try
            {
                var bleDevice = node.MustBeCpdBleNodeOrThrow();
                Logger.Debug($"Perform BLE bonding, side: {node.Side}");
                // Secure connections are switched off on the security manager before bonding
                // starts.
                bleDevice.SecurityManager.UseSecureConnections = false;
                var result = bleDevice.SecurityManager.PerformBonding(null);
                // The status becomes Bonded only if the new identity carries a blob; the method
                // still returns true in either case.
                node.DeviceIdentity = new BleDeviceIdentity(result?.ToBlob());
                node.BondingStatus = node.DeviceIdentity?.BleDeviceIdentityBlob != null ? BleBondingStatus.Bonded : BleBondingStatus.None;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error while doing BLE bonding : " + ex.Message);
                node.BondingStatus = BleBondingStatus.None;
                throw;
            }
            return true;
        }

        /// <summary>
        /// Chooses one of three paths: full authentication when the token is missing or invalid,
        /// forced full authentication with the old token restored in DFU and Service modes, and
        /// token reuse through SetToken otherwise. GetToken and SetToken look the node up by side,
        /// so it must already be in its side slot.
        /// </summary>
        public void BleAuthenticate(FittingNetworkNode node)
        {
            if (UseAuthentication == false)
            {
                return;
            }
            LogTrace("Node {0} is being authenticated", node);

            node.MustBeCpdBleNodeOrThrow();

            try
            {
                if (node.AuthenticationToken == null || !node.AuthenticationToken.IsValid)
                {
                    // GetToken stores the new token on the side's node as well; the assignment
                    // here covers the case where the token is returned unchanged.
                    var token = GetToken(node.Side);
                    node.AuthenticationToken = token;
                }
                else
                {
                    // DFU and Service mode has a special requirement, they do need to update the
                    // tokens so they force full authentication, however even if the authentication fail
                    // then we restore the authentication token
                    if (DfuAndServiceMode.Contains(node.Mode))
                    {
                        var tokenBackup = node.AuthenticationToken;
                        node.AuthenticationToken = null;
                        try
                        {
                            // GetToken(side) sees a null token and runs full authentication,
                            // installing a new message transformer. The finally block then puts
                            // the previous token back even if authentication threw.
                            GetToken(node.Side);
                        }
                        finally
                        {
                            node.AuthenticationToken = tokenBackup;
                        }
                    }
                    else
                    {
                        SetToken(node.Side, node.AuthenticationToken);
                    }
                }

            }
            catch (Exception exception)
            {
                // Any failure disconnects the node first. Outside DFU and Service modes the token
                // is also discarded, so the next attempt starts with full authentication.
                LogWarn(exception, $"Disconnect the node: {node} due to the error: {exception.Message}");
                Disconnect(node, false);
                if (!DfuAndServiceMode.Contains(node.Mode))
                {
                    node.AuthenticationToken = null;
                }
                throw new AuthenticationFailedException(node.Side, "Connection is terminated as the authentication failed (" + exception.Message + ")", exception);
            }
            LogTrace("Node {0} is authenticated", node);
        }

        /// <summary>
        /// Requires the device to be in the registry. It discovers the service chosen by the node's
        /// mode, caches it and sets the connector's IsConnected. Any failure, including the
        /// missing-service exception thrown inside the try block, disconnects the node and is
        /// rethrown as a CommunicationException.
        /// </summary>
        public void FindServices(FittingNetworkNode node)
        {
            node.MustBeCpdBleNodeOrThrow();

            global::Nibelung.CPD.Device.IBleDevice bleDevice = GetConnectedDevice(node);
            if (bleDevice is null)
            {
                throw new CommunicationException(node.Side, "Node {0} is not connected", node);
            }
            Uuid serviceUuid = GetServiceUuid(node);
            try
            {
                // CPD Services are loaded and cached as part of the connection establishment. 
                var service = DiscoverService(bleDevice, serviceUuid);
                if (service is null)
                {
                    throw new CommunicationException(node.Side, "Could not find the GATT service for Uuid:" + serviceUuid);
                }

                AddService(node, service);
                IsConnected = true;
                LogTrace("Node {0}'s services have been discovered", node);
            }
            catch (Exception exception)
            {
                LogTrace($"Disconnect the node: {node} due to the error: {exception.Message}, stack trace:{exception.StackTrace}");
                Disconnect(node, false);
                throw new CommunicationException(node.Side, $"Connection is terminated as the service discovery is failed: {exception.Message}");
            }
        }

        /// <summary>
        /// Variant for the direct-connect path. It puts the node's device identity in the message
        /// and does not pass the side to the exception.
        /// </summary>
        private void LogThrowDirectConnectionFailedException(
            Exception exception, bool disconnectNode, FittingNetworkNode node, ConnectFailedReason reason, string message)
        {
            if (disconnectNode)
            {
                Disconnect(node, false);
            }

            LogTrace(message);
            throw new ConnectionFailedException(reason, exception, $"{message}, for {nameof(node.DeviceIdentity)} [{node.DeviceIdentity}]");
        }
        /// <summary>
        /// Disconnects first when asked, logs at trace level, then always throws; the reason
        /// defaults to GeneralFailure.
        /// </summary>
        private void LogThrowConnectionFailedException(
            Exception exception, bool disconnectNode, FittingNetworkNode node, string message,
            ConnectFailedReason? reason = null)
        {
            if (disconnectNode)
            {
                Disconnect(node, false);
            }

            LogTrace(message);
            throw new ConnectionFailedException(node.Side, reason ?? ConnectFailedReason.GeneralFailure, exception, message);
        }

        /// <summary>
        /// Same as the overload above but without an inner exception.
        /// </summary>
        private void LogThrowConnectionFailedException(
            bool disconnectNode, FittingNetworkNode node, string message, ConnectFailedReason? reason = null)
        {
            if (disconnectNode)
            {
                Disconnect(node, false);
            }

            LogTrace(message);
            throw new ConnectionFailedException(node.Side, reason ?? ConnectFailedReason.GeneralFailure, message);
        }

        /// <summary>
        /// Asks the device's CpDevice to connect with a 10 to 20 connection interval, latency 4,
        /// high priority and the fixed supervision timeout. The returned object may differ from the
        /// argument.
        /// </summary>
        private global::Nibelung.CPD.Device.IBleDevice ConnectNormalMode(global::Nibelung.CPD.Device.IBleDevice bleDevice)
        {
            lock (_connectorLock)
            {
                return bleDevice.CpDevice.ConnectToBleDevice(
                    bleDevice: bleDevice,
                    minConnectionInterval: 10,
                    maxConnectionInterval: 20,
                    latency: 4,
                    highPriority: true,
                    supervisionTimeout: SupervisionTimeoutMs,
                    eventHandlerSetupCallback: SetUpBleDeviceHandlers);
            }
        }

        /// <summary>
        /// Maps the sender to a node through its DeviceId, and ignores events from unknown senders.
        /// Disconnect is called with alreadyDisconnected true, so it neither disconnects the device
        /// again nor raises its own event; this handler raises ConnectionLost with the device's
        /// reason text instead.
        /// </summary>
        private void BleDeviceOnDisconnect(object sender, DisconnectEventArgs args)
        {
            if (!(sender is global::Nibelung.CPD.Device.IBleDevice cpdDevice))
            {
                return;
            }

            var node = GetNodeFromDeviceId(cpdDevice.DeviceId);
            if (node == null)
            {
                LogWarn($"BleDeviceOnDisconnect event: Received disconnect event from unrecognized node: {args}");
                return;
            }

            if (args.TerminatedByLocalHost)
            {
                LogTrace($"BleDeviceOnDisconnect event: Expected Disconnect of node ({args}) - {node} - {args}");
            }
            else
            {
                LogWarn($"BleDeviceOnDisconnect event: UNEXPECTED Disconnect from node ({args}) - {node} - {args}");
            }
            Disconnect(node, true);
            Transport.RaiseConnectionLost(new FittingNetworkNodeConnectionLostEventArgs(node, args.ReasonText));
        }

        /// <summary>
        /// Only the two side slots are searched, left first. A node in a slot that is not a CPD BLE
        /// node makes MustBeCpdBleNodeOrThrow throw.
        /// </summary>
        private FittingNetworkNode GetNodeFromDeviceId(int deviceId)
        {
            if (LeftNode?.MustBeCpdBleNodeOrThrow().DeviceId == deviceId)
            {
                return LeftNode;
            }

            return RightNode?.MustBeCpdBleNodeOrThrow().DeviceId == deviceId ? RightNode : null;
        }

        /// <summary>
        /// DFU and Service modes each have their own service; every other mode uses the fitting
        /// service.
        /// </summary>
        private static Uuid GetServiceUuid(FittingNetworkNode node)
        {
            switch (node.Mode)
            {
                case FittingNetworkNodeMode.Dfu:
                    return BleDfuCharacteristics.DfuServiceUuid;
                case FittingNetworkNodeMode.Service:
                    return HdiServiceCharacteristics.HdiServiceUuid;
                default:
                    return BleFitCharacteristics.FittingServiceUuid;
            }
        }


        /// <summary>
        /// A null node, a null address or an address missing from the registry all give null. This
        /// is the check most methods use to decide whether a node is connected.
        /// </summary>
        internal global::Nibelung.CPD.Device.IBleDevice GetConnectedDevice(FittingNetworkNode node)
        {
            if (node?.Address is null
                || !ConnectedDevice.TryGetValue(node.Address.ToString(), out var connectedDevice))
            {
                return null;
            }
            return connectedDevice;
        }

        /// <summary>
        /// Registers the device under the node's current address and assigns the node to its side;
        /// any side other than Left goes to the right slot.
        /// </summary>
        private void AddConnectedDevice(FittingNetworkNode node, global::Nibelung.CPD.Device.IBleDevice bleDevice)
        {
            ConnectedDevice[node.Address.ToString()] = bleDevice;

            if (node.Side == Side.Left)
            {
                LeftNode = node;
            }
            else
            {
                RightNode = node;
            }
        }

        /// <summary>
        /// Runs as the CPD connect callback. It clears every public handler on the device before
        /// attaching this connector's two handlers, and the registration set ensures that happens
        /// once per device object.
        /// </summary>
        private void SetUpBleDeviceHandlers(global::Nibelung.CPD.Device.IBleDevice bleDevice)
        {
            if (bleDevice == null)
            {
                LogWarn("SetUpBleDeviceHandlers called without device");
                return;
            }

            lock (_registerDeviceHandlerLock)
            {
                if (_registeredDeviceHandlers.Contains(bleDevice))
                {
                    LogDebug($"DeviceHandlers already registered for device={bleDevice}");
                    return;
                }

                bleDevice.ClearAllPublicHandlers();
                bleDevice.OnDisconnect += BleDeviceOnDisconnect;
                bleDevice.OnConnectionParametersUpdateRequested += HandleConnectionUpdateRequest;

                _registeredDeviceHandlers.Add(bleDevice);
            }
        }

        /// <summary>
        /// Clears and detaches handlers even when the device was never registered, and only then
        /// warns, so stray handlers are removed in every case.
        /// </summary>
        private void UnregisterDeviceHandlers(global::Nibelung.CPD.Device.IBleDevice bleDevice)
        {
            if (bleDevice == null)
            {
                LogWarn("UnregisterDeviceHandlers called with bleDevice==null");
                return;
            }

            lock (_registerDeviceHandlerLock)
            {
                bleDevice.ClearAllPublicHandlers();
                bleDevice.OnDisconnect -= BleDeviceOnDisconnect;
                bleDevice.OnConnectionParametersUpdateRequested -= HandleConnectionUpdateRequest;

                if (_registeredDeviceHandlers.Contains(bleDevice) == false)
                {
                    LogWarn($"Removing device handlers for device which is not registered | device={bleDevice}");
                    return;
                }

                _registeredDeviceHandlers.Remove(bleDevice);
            }
        }

        /// <summary>
        /// Lets ConnectionParameterUpdateValidator decide whether to veto a peer's request, based
        /// on the requested supervision timeout, the minimum interval and whether the node is in
        /// DFU or Service mode. An unknown sender is still handled, but counts as not DFU or
        /// Service.
        /// </summary>
        private void HandleConnectionUpdateRequest(object sender, ConnectionUpdateParametersEventArgs eventArgs)
        {
            if (!(sender is global::Nibelung.CPD.Device.IBleDevice cpdDevice))
            {
                return;
            }
            
            lock (_registerDeviceHandlerLock)
            {
                if (_registeredDeviceHandlers.Contains(cpdDevice) == false)
                {
                    LogWarn($"Getting update from device not being registered for device update | device={cpdDevice}");
                }
            }
            
            var node = GetNodeFromDeviceId(cpdDevice.DeviceId);
            if (node == null)
            {
                LogWarn($"HandleConnectionUpdateRequest event: Received Connection Update Parameter event from unrecognized node (Address={cpdDevice.Address}): {eventArgs}");
            }

            var isDfuOrService = node != null && (node.Mode == FittingNetworkNodeMode.Dfu || node.Mode == FittingNetworkNodeMode.Service);

            var cancelUpdate = ConnectionParameterUpdateValidator.ShouldCancelUpdate(eventArgs.SupervisionTimeoutMs, eventArgs.MinConnectionIntervalMs, isDfuOrService);

            Logger.Trace($"Connection update received: {eventArgs}, mode:{node?.Mode.ToString() ?? "Unknown"}. Cancelling update: {cancelUpdate}");
            eventArgs.CancelUpdate = cancelUpdate;

        }

        /// <summary>
        /// Takes the node's notification handlers out under the subscriptions lock and disposes
        /// them after the lock is released. It then drops the service caches, detaches device
        /// handlers and removes the registry entry, which comes last because the lookups above
        /// still use the node's address.
        /// </summary>
        private void RemoveDisconnectedDevice(FittingNetworkNode node, global::Nibelung.CPD.Device.IBleDevice bleDevice)
        {
            Dictionary<int, BleNotificationEventHandler> handlers = null;
            lock (subscriptions)
            {
                if (subscriptions.ContainsKey(node.Address.ToString()))
                {
                    handlers = subscriptions[node.Address.ToString()];
                    subscriptions.Remove(node.Address.ToString());
                }
            }
            if (handlers != null)
            {
                foreach (var characteristic in handlers.Keys)
                {
                    handlers[characteristic].Dispose();
                }
            }
            _services.TryRemove(node, out var _);
            _deviceToServiceMap.TryRemove(bleDevice, out var _);
            UnregisterDeviceHandlers(bleDevice);
            ConnectedDevice.TryRemove(node.Address.ToString(), out _);
        }

        /// <summary>
        /// Returns the stored list itself, or an empty sequence for a node with no services yet.
        /// </summary>
        private IEnumerable<CpdService> GetServices(FittingNetworkNode node)
        {
            if (!_services.TryGetValue(node, out var services))
            {
                return Enumerable.Empty<CpdService>();
            }

            return services;
        }

        /// <summary>
        /// The first service creates the list and later ones are appended. Lookups take the first
        /// service whose Uuid matches.
        /// </summary>
        private void AddService(FittingNetworkNode node, CpdService sv)
        {
            _services.AddOrUpdate(node,
                (_) => new List<CpdService> { sv },
                (_, currentServices) =>
                {
                    currentServices.Add(sv);
                    return currentServices;
                });
        }

        /// <summary>
        /// Connects left then right in sequence; an exception on the left node means the right node
        /// is not attempted.
        /// </summary>
        public void ConnectTwoNodes(FittingNetworkNode leftNode, FittingNetworkNode rightNode)
        {
            ConnectSingleNode(leftNode);
            ConnectSingleNode(rightNode);
        }

        public bool IsInFittingMode(Side side)
        {
            return IsAssigned(side);
        }
        /// <summary>
        /// Reruns the full connect, authenticate and discover sequence on each assigned node. The
        /// connect step is skipped for nodes still registered, but authentication and discovery run
        /// again.
        /// </summary>
        public void ReestablishConnection()
        {
            if (LeftNode != null)
            {
                ConnectSingleNode(LeftNode);
            }
            if (RightNode != null)
            {
                ConnectSingleNode(RightNode);
            }
        }
        public bool IsAssigned(Side side)
        {
            // Any side other than Left, including Both, checks only the right slot.
            return (side == Side.Left) ? LeftNode != null : RightNode != null;
        }
        /// <summary>
        /// Checks if the fitting nodes have been put in fitting mode for the given side.
        /// </summary>
        /// <param name="side">The side to check.</param>
        /// <returns><code>true</code> if both nodes are not null otherwise <code>false</code></returns>
        public bool IsPutInFittingMode(Side side)
        {
            return IsAssigned(side);
        }

        /// <summary>
        /// Because this is an iterator, the missing-node ArgumentException is thrown only when the
        /// result is enumerated, as callers do with foreach or First. Both and any other value need
        /// both slots filled and yield left then right.
        /// </summary>
        public IEnumerable<FittingNetworkNode> GetNodesForSide(Side side)
        {
            switch (side)
            {
                case Side.Left:
                    if (LeftNode == null)
                    {
                        throw new ArgumentException("No node for left side.", nameof(side));
                    }

                    yield return LeftNode;
                    break;

                case Side.Right:
                    if (RightNode == null)
                    {
                        throw new ArgumentException("No node for right side.", nameof(side));
                    }

                    yield return RightNode;
                    break;

                default:
                    if (LeftNode == null || RightNode == null)
                    {
                        throw new ArgumentException("Not in binaural mode.");
                    }

                    yield return LeftNode;
                    yield return RightNode;
                    break;
            }
        }

        /// <summary>
        /// Never throws; yields only the filled slots in left, right order, so Both with one node
        /// yields just that node.
        /// </summary>
        public IEnumerable<FittingNetworkNode> TryGetNodesForSide(Side side)
        {
            if (side == Side.Left || side == Side.Both)
            {
                if (LeftNode != null)
                {
                    yield return LeftNode;
                }
            }

            if (side == Side.Right || side == Side.Both)
            {
                if (RightNode != null)
                {
                    yield return RightNode;
                }
            }
        }

        /// <summary>
        /// Uses the first node for the side, which is the left node when side is Both. With an MTU
        /// of 247 and an active MIC, the result is 247 - 3 - 4 = 240, or 244 without the MIC.
        /// </summary>
        public int GetMaxPacketDataLength(Side side)
        {
            var node = GetNodesForSide(side).First();
            var bleDevice = GetConnectedDevice(node);
            if (bleDevice is null)
            {
                throw new CommunicationException(side, "Side {0} is not connected", side);
            }

            int encryptionHeaderSize = node.IsMicActive ? MicSize : 0;
            return bleDevice.MtuSize - AttHeaderSize - encryptionHeaderSize;
        }

        /// <summary>
        /// Only validates the value; the reported mode comes from IsConnected, not from anything
        /// set here.
        /// </summary>
        public void SetMode(WirelessConnectionMode mode)
        {
            if (mode != WirelessConnectionMode.StreamingDisallowed && mode != WirelessConnectionMode.StreamingAllowed)
            {
                throw new ArgumentException($"Unsupported streaming mode '{mode}'.", nameof(mode));
            }
        }

        /// <summary>
        /// With no registered device it only resets the node's flags and returns, which also skips
        /// the client release at the end. Otherwise it removes the bookkeeping, clears the side
        /// slot when the address matches, drops the transformer and disconnects the device. Errors
        /// in those steps are logged, not thrown.
        /// </summary>
        public void Disconnect(FittingNetworkNode node, bool alreadyDisconnected)
        {
            lock (_disconnectLock)
            {
                var device = GetConnectedDevice(node);
                if (device is null)
                {
                    node.BondingStatus = BleBondingStatus.None;
                    node.WasConnectedUsingDeviceIdentity = false;

                    if (node.IsConnected)
                    {
                        node.IsConnected = false;
                        LogWarn($"Disconnect called on node, no IBleDevice, but Node.IsConnected == true. Setting to false. Node={node}");
                    }
                    return;
                }

                try
                {
                    LogTrace("Disconnecting the node on {0} side", node.Side);

                    RemoveDisconnectedDevice(node, device);
                    // A side slot is cleared only when it holds a node with the same address, so
                    // disconnecting a stale node object leaves a newer node in the slot.
                    if (node.Side == Side.Left && LeftNode?.Address.Equals(node.Address) == true)
                    {
                        LeftNode = null;
                    }
                    else if (node.Side == Side.Right)
                    {
                        if (RightNode?.Address.Equals(node.Address) == true)
                        {
                            RightNode = null;
                        }
                    }

                    node.IsConnected = false;
                    node.MessageTransformer = null;
                    // True when the link is already gone, as in the disconnect event or detection;
                    // then the device is not told to disconnect and no ConnectionLost event is
                    // raised from here.
                    if (alreadyDisconnected == true)
                    {
                        LogTrace($"Node {node.SerialNumber} / {node.Side} already disconnected");
                    }
                    else
                    {
                        try
                        {
                            device.Disconnect();
                        }
                        catch (Exception ex)
                        {
                            LogWarn(ex, $"Node {node.SerialNumber} / {node.Side}. Disconnect error: {ex.Message}");
                        }
                        // Raised even if device.Disconnect threw, since that error is only logged.
                        Transport?.RaiseConnectionLost(new FittingNetworkNodeConnectionLostEventArgs(node, "Disconnect requested by API"));
                    }
                    LogTrace("Node {0} is disconnected", node);
                }
                catch (Exception ex)
                {
                    LogWarn(ex, "Failed to disconnect node on {0} side. Message: '{1}'", node.Side, ex.Message);
                }

                if (ConnectedDevice.Count == 0)
                {
                    IsConnected = false;
                }


                node.BondingStatus = BleBondingStatus.None;
                node.WasConnectedUsingDeviceIdentity = false;
                // Clearing the LoLA and RPT clients forces InitializeLola and GetRptClientForSide
                // to build new ones over the next connection.
                ReleaseLolaAndRptClientForSide(node.Side);
            }
        }

        /// <summary>
        /// Subscribes the callback on every node for the side. Enumeration throws if a required
        /// side slot is empty.
        /// </summary>
        public void SubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback)
        {
            foreach (FittingNetworkNode node in GetNodesForSide(side))
            {
                CpdCharacteristic characteristic = GetCharacteristic(gattCharacteristic, node);
                SubscribeNotificationToCharacteristics(node, characteristic, callback);
            }
        }

        /// <summary>
        /// The first callback for a node and characteristic creates one handler bound to the node's
        /// current transformer, or the pass-through, and enables notification on the device. Later
        /// callbacks are only added to that handler. The key is characteristic.GetHashCode(), and
        /// the authentication check runs only when a new handler is created.
        /// </summary>
        private void SubscribeNotificationToCharacteristics(FittingNetworkNode node, CpdCharacteristic characteristic, EventHandler<BleNotificationEventArgs> callback)
        {
            if (!characteristic.CanNotify)
            {
                throw new ArgumentException($"The requested GATT characteristic '{characteristic.Uuid}' does not support notification");
            }

            var nodeId = node.Address.ToString();
            var characteristicHash = characteristic.GetHashCode();
            lock (subscriptions)
            {
                BleNotificationEventHandler handler;
                if (!subscriptions.TryGetValue(nodeId, out Dictionary<int, BleNotificationEventHandler> handlers))
                {
                    handlers = new Dictionary<int, BleNotificationEventHandler>();
                    subscriptions[nodeId] = handlers;
                }
                if (!handlers.TryGetValue(characteristicHash, out handler))
                {
                    if (UseAuthentication)
                    {
                        node.ThrowIfNotAuthenticated();
                    }
                    handler = new BleNotificationEventHandler(node.MessageTransformer ?? _nullTransformer, characteristic.Uuid);
                    handler.OnBleNotification += callback;
                    handlers[characteristicHash] = handler;

                    // The device callback copies the value and hands it to the shared handler,
                    // which passes it through the transformer to every subscribed callback.
                    characteristic.EnableNotification(args =>
                    {
                        handler.NotificationCallback(args.Value.ToArray());
                    });
                    LogTrace("Notification is enabled for node {0}, characteristic {1}", node.SerialNumber, characteristic);
                }
                else
                {
                    handlers[characteristicHash].OnBleNotification += callback;
                }

                LogTrace($"Callback {callback.GetType().Name} is hooked up for node={node.SerialNumber}, characteristic={characteristic.Uuid}");
            }
        }

        public void UnsubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback)
        {
            foreach (FittingNetworkNode node in GetNodesForSide(side))
            {
                CpdCharacteristic characteristic = GetCharacteristic(gattCharacteristic, node);
                UnsubscribeNotificationFromCharacteristic(node, characteristic, callback);
            }
        }

        /// <summary>
        /// Only detaches the callback. The handler and the device-side notification stay in place
        /// until RemoveDisconnectedDevice disposes them on disconnect.
        /// </summary>
        private void UnsubscribeNotificationFromCharacteristic(
            FittingNetworkNode node, CpdCharacteristic source, EventHandler<BleNotificationEventArgs> callback)
        {
            lock (subscriptions)
            {
                string nodeId = node.Address.ToString();
                if (subscriptions.TryGetValue(nodeId, out Dictionary<int, BleNotificationEventHandler> value))
                {
                    int characteristic = source.GetHashCode();
                    if (value.TryGetValue(characteristic, out BleNotificationEventHandler handler))
                    {
                        handler.OnBleNotification -= callback;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the characteristic within an explicitly named service through UuidStore instead
        /// of through the name mapper.
        /// </summary>
        public void SubscribeSpecialNotification(
            Side side, string gattCharacteristic, string gattService, EventHandler<BleNotificationEventArgs> callback)
        {
            foreach (FittingNetworkNode node in GetNodesForSide(side))
            {
                CpdCharacteristic characteristic = GetCharacteristic(gattCharacteristic, gattService, node);
                SubscribeNotificationToCharacteristics(node, characteristic, callback);
            }
        }

        public void UnsubscribeSpecialNotification(
            Side side, string gattCharacteristic, string gattService, EventHandler<BleNotificationEventArgs> callback)
        {
            UnsubscribeSpecialNotification(
                side, UuidStore.Resolve(gattCharacteristic), UuidStore.Resolve(gattService), callback);
        }

        private void UnsubscribeSpecialNotification(
            Side side, Uuid gattCharacteristic, Uuid gattService, EventHandler<BleNotificationEventArgs> callback)
        {
            foreach (FittingNetworkNode node in GetNodesForSide(side))
            {
                if (Logger.IsTraceEnabled)
                {
                    LogTrace($"Notification {gattCharacteristic.ToString()} is being unsubscribed for node {node.SerialNumber}");
                }

                CpdCharacteristic characteristic = GetCharacteristic(gattCharacteristic, gattService, node);
                UnsubscribeNotificationFromCharacteristic(node, characteristic, callback);
            }
        }

        /// <summary>
        /// Nodes missing from the registry are skipped without error. Nodes are processed in order,
        /// so if a later node fails the earlier ones have already been written.
        /// </summary>
        public void GattSend(string gattCharacteristic, byte[] data, params FittingNetworkNode[] nodes)
        {
            foreach (FittingNetworkNode node in nodes.Where(n => GetConnectedDevice(n) != null))
            {
                CpdCharacteristic characteristic = GetCharacteristic(gattCharacteristic, node);
                if (!characteristic.CanWrite)
                {
                    throw new ArgumentException("The requested GATT characteristic '" + gattCharacteristic + "' cannot be written to.");
                }
                WriteCharacteristic(node, characteristic, data);
            }
        }


        /// <summary>
        /// Encrypts only when authentication is enabled and the characteristic is on the encrypted
        /// list, and checks authentication before using the transformer. The value is written
        /// without response, and any error is logged and rethrown.
        /// </summary>
        private void WriteCharacteristic(FittingNetworkNode node, CpdCharacteristic characteristic, byte[] source)
        {
            try
            {
                var outData = source;

                if (UseAuthentication && BleEncryptionHandler.IsCharacteristicEncrypted(characteristic.Uuid))
                {
                    if (Logger.IsTraceEnabled)
                    {
                        LogTrace($"Transforming outgoing data for encrypted characteristic:{characteristic}, node:{node.SerialNumber}");
                    }

                    node.ThrowIfNotAuthenticated();
                    outData = node.MessageTransformer.TransformOutgoingMessage(source);
                }
                characteristic.WriteValueWithoutResponse(outData);
            }
            catch (Exception ex)
            {
                LogError(ex, "Exception in WriteCharacteristic : {0}", ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Resolves, validates and writes in the same way as GattSend, through WriteCharacteristic.
        /// </summary>
        public void GattSendWithoutResponse(string gattCharacteristic, byte[] data, params FittingNetworkNode[] nodes)
        {
            foreach (FittingNetworkNode node in nodes.Where(n => GetConnectedDevice(n) != null))
            {
                CpdCharacteristic characteristic = GetCharacteristic(gattCharacteristic, node);
                if (!characteristic.CanWrite)
                {
                    throw new ArgumentException("The requested GATT characteristic '" + gattCharacteristic + "' cannot be written to.");
                }
                WriteCharacteristic(node, characteristic, data);
            }
        }

        public void GattSend(string gattCharacteristic, byte[] data, Side side)
        {
            GattSend(gattCharacteristic, data, GetNodesForSide(side).ToArray());
        }

        public void GattSendWithoutResponse(string gattCharacteristic, byte[] data, Side side)
        {
            GattSendWithoutResponse(gattCharacteristic, data, GetNodesForSide(side).ToArray());
        }

        /// <summary>
        /// Resolves by name and rejects characteristics without the read property before reading.
        /// </summary>
        public byte[] GattReceive(string gattCharacteristic, FittingNetworkNode node)
        {
            CpdCharacteristic characteristic = GetCharacteristic(gattCharacteristic, node);
            if (!characteristic.CanRead)
            {
                throw new ArgumentException("The requested GATT characteristic '" + gattCharacteristic + "' cannot be read from.");
            }
            return ReadCharacteristic(node, characteristic);
        }

        /// <summary>
        /// Plain characteristics return a copy of the raw data. Encrypted ones are decrypted with
        /// the node's transformer, and a MIC failure surfaces as MicVerificationException.
        /// </summary>
        private byte[] ReadCharacteristic(FittingNetworkNode node, CpdCharacteristic characteristic)
        {
            var characteristicValue = characteristic.ReadValue();
            if (characteristicValue == null)
            {
                LogError("characteristic.ReadValue() returned null.");
                throw new InvalidOperationException("Unable to read characteristic from node.");
            }
            var data = characteristicValue.Data;

            if (!UseAuthentication || !BleEncryptionHandler.IsCharacteristicEncrypted(characteristic.Uuid))
            {
                return data.ToArray();
            }

            var device = GetConnectedDevice(node);
         
            if (device == null)
            {
                LogError("GetConnectedDevice returned null.");
                throw new InvalidOperationException("Connection is null, cannot proceed with synchronization.");
            }

            if (Logger.IsTraceEnabled)
            {
                LogTrace($"Transforming incoming data for encrypted characteristic:{characteristic}, node:{node}");
            }

            lock (device)   // We need to lock to make the decryption lengths work.
            {
                try
                {
                    node.ThrowIfNotAuthenticated();
                    return node.MessageTransformer.TransformIncomingMessage(data.ToArray());
                }
                catch (Communication.Authentication.MicException ex)
                {
                    throw new MicVerificationException("MIC error occurred while reading data!", ex);
                }
            }
        }

        /// <summary>
        /// Both is rejected because a single byte array is returned; any other side reads from its
        /// one node.
        /// </summary>
        public byte[] GattReceive(string gattCharacteristic, Side side)
        {
            if (side == Side.Both)
            {
                throw new CommunicationException("Can only receive data from GATT characteristic in monaural mode.");
            }
            return GattReceive(gattCharacteristic, GetNodesForSide(side).First());
        }

        /// <summary>
        /// A token cancelled after timeOut milliseconds bounds the wait. Each connected node gets
        /// one awaiter that is subscribed before it starts, so no notification is missed. If the
        /// time runs out, WaitAll throws OperationCanceledException; callbacks are removed in every
        /// case. With no connected nodes, WaitAll on an empty array returns at once.
        /// </summary>
        public void GattAwaitNotification(string gattCharacteristic, byte[] expectedValue, int timeOut,
            FittingNetworkNode[] nodes)
        {
            if (!_bleUuidMapper.ContainsKey(gattCharacteristic))
            {
                throw new ArgumentException("The requested GATT characteristic '" + gattCharacteristic + "' is not known.");
            }

            List<Task> tasks = new List<Task>();
            using (var cancellationTokenSource = new CancellationTokenSource(timeOut))
            {
                var token = cancellationTokenSource.Token;
                var awaitors = new List<GattCharacteristicsAwaitingTask>();
                foreach (FittingNetworkNode node in nodes.Where(n => GetConnectedDevice(n) != null))
                {
                    CpdCharacteristic characteristic = GetCharacteristic(gattCharacteristic, node);
                    if (!characteristic.CanNotify)
                    {
                        throw new ArgumentException("The requested GATT characteristic '" + gattCharacteristic + "' cannot notify.");
                    }

                    var awaitor = new GattCharacteristicsAwaitingTask(characteristic, node, expectedValue);
                    awaitors.Add(awaitor);
                    SubscribeNotificationToCharacteristics(node, characteristic, awaitor.CharacteristicsOnNotification);
                    tasks.Add(awaitor.Start(token));
                }

                try
                {
                    Task.WaitAll(tasks.ToArray(), token);
                }
                finally
                {
                    foreach (GattCharacteristicsAwaitingTask awaitor in awaitors)
                    {
                        UnsubscribeNotificationFromCharacteristic(awaitor.Node, awaitor.Characteristic, awaitor.CharacteristicsOnNotification);
                    }
                }
            }
        }


        public void GattAwaitNotification(string gattCharacteristic, byte[] expectedValue, int timeOut, Side side)
        {
            GattAwaitNotification(gattCharacteristic, expectedValue, timeOut, GetNodesForSide(side).ToArray());
        }

        /// <summary>
        /// Maps a known characteristic name to its characteristic and service Uuids; an unknown
        /// name throws ArgumentException.
        /// </summary>
        private CpdCharacteristic GetCharacteristic(string gattCharacteristicName, FittingNetworkNode node)
        {
            if (_bleUuidMapper.ContainsKey(gattCharacteristicName))
            {
                var characteristic = _bleUuidMapper[gattCharacteristicName];
                return GetCharacteristic(characteristic.CharacteristicsUuid, characteristic.ServiceUuid, node);
            }

            throw new ArgumentException("The requested GATT characteristic '" + gattCharacteristicName + "' is not known.");
        }

        /// <summary>
        /// Reverse lookup from Uuid to the mapper's name; throws when the Uuid has no name.
        /// </summary>
        public string GetCharacteristic(Uuid uuid)
        {
            var s = _bleUuidMapper.NameFromUuid(uuid);
            if (s != null)
                return s;

            throw new ArgumentException($"The requested GATT characteristic '{uuid}' is not known.");
        }

        private CpdCharacteristic GetCharacteristic(string gattCharacteristic, string gattService, FittingNetworkNode node)
        {
            return GetCharacteristic(UuidStore.Resolve(gattCharacteristic), UuidStore.Resolve(gattService), node);
        }

        /// <summary>
        /// Looks in the node's cached services first, then asks the device and caches a found
        /// service on the node. If the service is missing, the exception lists what the device
        /// reported. A characteristic that the indexer returns as null throws
        /// CommunicationException.
        /// </summary>
        private CpdCharacteristic GetCharacteristic(Uuid gattCharacteristic, Uuid gattService, FittingNetworkNode node)
        {
            var bleDevice = GetConnectedDevice(node);
            if (bleDevice is null)
            {
                throw new CommunicationException(node.Side, "Node {0} is not connected", node);
            }
            var service = GetServices(node).FirstOrDefault(s => s.Uuid == gattService);

            if (service is null)
            {
                service = DiscoverService(bleDevice, gattService);
                if (service is null)
                {
                    var serviceNames = bleDevice.Services != null ? string.Join(",", bleDevice.Services.Select(service => service.ToString())) : "null";
                    throw new CommunicationException(node.Side, $"Could not find the GATT service for Uuid '{gattService}'. Actual services discovered={serviceNames}");
                }

                AddService(node, service);
            }

            var characteristic = service.Characteristics[gattCharacteristic];
            if (characteristic is null)
            {
                throw new CommunicationException(node.Side, "Could not access GATT characteristic '{0}' in service '{1}'.", gattCharacteristic, gattService);
            }
            return characteristic;
        }

        /// <summary>
        /// The first call for a device creates its per-service dictionary. GetOrAdd then stores
        /// whatever discovery returns, including null, so a service not found stays cached as
        /// absent for that device until the device is removed.
        /// </summary>
        private CpdService DiscoverService(global::Nibelung.CPD.Device.IBleDevice device, Uuid uuid)
        {
            if (!_deviceToServiceMap.ContainsKey(device))
            {
                _deviceToServiceMap[device] = new ConcurrentDictionary<Uuid, CpdService>();
            }
            return _deviceToServiceMap[device].GetOrAdd(uuid, c => DiscoverServiceInternal(device, c));
        }

        /// <summary>
        /// Tries a targeted discovery first and, if that returns nothing, scans the full service
        /// list for a matching Uuid; null means the device has no such service.
        /// </summary>
        private static CpdService DiscoverServiceInternal(global::Nibelung.CPD.Device.IBleDevice device, Uuid uuid)
        {
            global::Nibelung.Domain.Uuid uuidAsNibelungUuid = global::Nibelung.Domain.Uuid.Create(uuid.ToString());
            IService gattService = device.DiscoverService(uuidAsNibelungUuid);
            if (gattService != null)
            {
                return new CpdService(gattService, uuid);
            }

            foreach (IService gattServ in device.DiscoverServices())
            {
                if (gattServ.Uuid == uuidAsNibelungUuid)
                {
                    return new CpdService(gattServ, uuid);
                }
            }

            // Not found...
            return null;
        }

        /// <summary>
        /// Both names must be known. For each connected node, the write characteristic must be
        /// writable and the wait characteristic must notify or indicate. The awaiter is subscribed
        /// before the write so the reply cannot arrive first. Each node's write and wait run as one
        /// task, and all tasks share a single timeout token; errors are logged and rethrown, and
        /// subscriptions are always removed.
        /// </summary>
        public void GattSendAndWait(string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult, int timeOut, params FittingNetworkNode[] nodes)
        {
            if (!_bleUuidMapper.ContainsKey(sendGattCharacteristic) && !_bleUuidMapper.ContainsKey(sendGattCharacteristic))
            {
                throw new ArgumentException("The requested GATT characteristic '" + sendGattCharacteristic + "' is not known.", nameof(sendGattCharacteristic));
            }

            if (!_bleUuidMapper.ContainsKey(waitGattCharacteristic) && !_bleUuidMapper.ContainsKey(waitGattCharacteristic))
            {
                throw new ArgumentException("The requested GATT characteristic '" + waitGattCharacteristic + "' is not known.", nameof(waitGattCharacteristic));
            }

            List<Task> tasks = new List<Task>();
            using (var cancellationTokenSource = new CancellationTokenSource(timeOut))
            {
                var token = cancellationTokenSource.Token;
                var awaitors = new List<GattCharacteristicsAwaitingTask>();
                foreach (FittingNetworkNode node in nodes.Where(n => GetConnectedDevice(n) != null))
                {
                    CpdCharacteristic sendCharacteristic = GetCharacteristic(sendGattCharacteristic, node);
                    if (!sendCharacteristic.CanWrite)
                    {
                        throw new ArgumentException("Cannot write to the GATT characteristic '" + sendGattCharacteristic + "'.");
                    }
                    CpdCharacteristic waitCharacteristic = GetCharacteristic(waitGattCharacteristic, node);
                    if (!waitCharacteristic.CanIndicate && !waitCharacteristic.CanNotify)
                    {
                        throw new ArgumentException("Cannot await notification from GATT characteristic '" + waitGattCharacteristic + "'.");
                    }

                    if (Logger.IsTraceEnabled)
                    {
                        LogTrace("GattSendAndWait({0}):{1}sending: {2}{3}waiting: {4}", node.Side, Environment.NewLine, sendData.ToHexString(), Environment.NewLine, waitResult.ToHexString());
                    }

                    var awaitor = new GattCharacteristicsAwaitingTask(waitCharacteristic, node, waitResult);
                    awaitors.Add(awaitor);
                    SubscribeNotificationToCharacteristics(node, waitCharacteristic, awaitor.CharacteristicsOnNotification);

                    FittingNetworkNode capturedNode = node; // capture copy to prevent race
                    // Task.Run receives the token, so a task not started before the timeout is
                    // cancelled instead of writing late.
                    tasks.Add(Task.Run(() =>
                    {
                        WriteCharacteristic(capturedNode, sendCharacteristic, sendData);
                        awaitor.RunSynchronously(token);  // For DSP upgrade, too many packets are sent without response for Async 
                    }, token));
                }
                try
                {
                    Task.WaitAll(tasks.ToArray(), token);
                }
                catch (Exception e)
                {
                    LogError(e, "Exception writing/waiting-for Characteristic");
                    throw;
                }
                finally
                {
                    foreach (GattCharacteristicsAwaitingTask awaitor in awaitors)
                    {
                        UnsubscribeNotificationFromCharacteristic(awaitor.Node, awaitor.Characteristic, awaitor.CharacteristicsOnNotification);
                    }
                }
            }
        }


        public void GattSendAndWait(string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult, Side side)
        {
            GattSendAndWait(sendGattCharacteristic, sendData, waitGattCharacteristic, waitResult, GattSendAndWaitDefaultTimeoutMs, GetNodesForSide(side).ToArray());
        }

        public void GattSendAndWait(string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult, Side side, int timeOut)
        {
            GattSendAndWait(sendGattCharacteristic, sendData, waitGattCharacteristic, waitResult, timeOut, GetNodesForSide(side).ToArray());
        }

        /// <summary>
        /// Reports both sides; a missing or disconnected node reads as short.MinValue.
        /// </summary>
        internal SignalStrength GetSignalStrength()
        {
            return new SignalStrength(new BleSignalStrengthValue(GetRssi(LeftNode)), new BleSignalStrengthValue(GetRssi(RightNode)));
        }

        private short GetRssi(FittingNetworkNode node)
        {
            if (node != null)
            {
                var device = GetConnectedDevice(node);
                if (device != null && device.IsConnected)
                {
                    return (short)device.RSSI;
                }
            }
            return short.MinValue;
        }

        /// <summary>
        /// Returns the node's existing token without touching the device. Otherwise it runs full
        /// authentication and copies the key material and credential fields into a new token stored
        /// on the node.
        /// </summary>
        public BleAuthenticationToken GetToken(Side side)
        {
            var node = GetNodesForSide(side).First();
            if (node.AuthenticationToken != null)
            {
                return node.AuthenticationToken;
            }
            var result = GetToken(side, node);

            node.AuthenticationToken = new BleAuthenticationToken
            {
                TokenBaseKey = result.TokenBaseKey.ToArray(),
                SharedIndex = result.SharedIndex,
                HybridIdentifier = result.HIID.ToArray(),
                AesBaseKeyVersion = (int)result.CredentialInfo.KeyVersion,
                FittingKeyIndex = (int)result.CredentialInfo.KeyIndex,
                FittingType = (int)result.CredentialInfo.FittingType
            };

            return node.AuthenticationToken;
        }

        /// <summary>
        /// Authenticates over the node's connection with the hardware security module adapter;
        /// encryption is skipped in DFU and Service modes. A failure that permits a new token is
        /// retried once. A final failure throws, and on success the node's MIC state is taken from
        /// the transformer and NodeAuthenticated is raised.
        /// </summary>
        private Communication.Authentication.AuthenticationResult GetToken(Side side, FittingNetworkNode node)
        {
            var serviceUuid = GetServiceUuid(node).GetAsNibelungUuid();
            var bleDevice = GetConnectedDevice(node);
            if (bleDevice is null)
            {
                throw new InvalidOperationException("Not a BLE device");
            }
            var connection = CPDHelpers.GetConnection(bleDevice);

            // Recomputed on each authentication: the monitor follows !DisableMic, and a disabled
            // MIC also turns the test hook off for later calls.
            EnableMicMonitor = !DisableMic;
            if (DisableMic)
            {
                EnableMicTestHook = false;
            }

            var overloadSettings = new OverloadSettings();

            var authenticator = new Authenticator(connection, CPDHelpers.GetHardwareSecurityModuleAdapter(bleDevice.CpDevice), overloadSettings);
            bool encrypt = !DfuAndServiceMode.Contains(node.Mode);  // No encryption in DFU or Service mode.
            Communication.Authentication.AuthenticationResult result = authenticator.Authenticate(serviceUuid, encrypt, DisableMic, EnableMicMonitor, EnableMicTestHook);
            if (result.IsSuccess)
            {
                node.MessageTransformer = result.MessageTransformer;
            }
            if (!result.IsSuccess && result.RetryGetNewToken)
            {
                result = authenticator.Authenticate(serviceUuid, encrypt, DisableMic, EnableMicMonitor, EnableMicTestHook);
                // The retry's transformer is stored before the success check; a failed retry still
                // ends in the exception below.
                node.MessageTransformer = result.MessageTransformer;
            }
            if (!result.IsSuccess)
            {
                throw new AuthenticationFailedException(side, $"Failed to authenticate. Error code: {result.StatusCode}");
            }

            // IsMicActive feeds GetMaxPacketDataLength, which reserves MicSize bytes when it is
            // set.
            node.IsMicActive = !result.MessageTransformer.IsMicDisabled;
            node.RaiseNodeAuthenticated();
            return result;
        }

        /// <summary>
        /// Stores the token on the side's node and stops if the node is unregistered or already
        /// authenticated. Otherwise it authenticates with the token's base key and shared index. On
        /// failure the token is cleared and, when a new token is allowed, the node is reconnected
        /// the way it was first connected and fully authenticated; otherwise
        /// AuthenticationFailedException is thrown.
        /// </summary>
        public void SetToken(Side side, BleAuthenticationToken token)
        {
            var node = GetNodesForSide(side).First();
            node.AuthenticationToken = token;

            var bleDevice = GetConnectedDevice(node);
            if (bleDevice is null)
            {
                return;
            }
            var connection = CPDHelpers.GetConnection(bleDevice);
            if (node.IsAuthenticated)
            {
                return;
            }

            if (token.TokenBaseKey == null)
            {
                throw new CommunicationException("Node '" + node.SerialNumber + "' does not have a Token base key");
            }

            var serviceUUid = GetServiceUuid(node).GetAsNibelungUuid();
            EnableMicMonitor = !DisableMic;
            if (DisableMic)
            {
                EnableMicTestHook = false;
            }

            var overloadSettings = new OverloadSettings();

            var authenticator = new Authenticator(connection, CPDHelpers.GetHardwareSecurityModuleAdapter(bleDevice.CpDevice), overloadSettings);
            Communication.Authentication.AuthenticationResult result = authenticator.Authenticate(
                serviceUUid, token.TokenBaseKey.ToArray(), token.SharedIndex, DisableMic, EnableMicMonitor, EnableMicTestHook);
            if (result.IsSuccess)
            {
                node.MessageTransformer = result.MessageTransformer;
                node.IsMicActive = !result.MessageTransformer.IsMicDisabled;
            }
            else
            {
                node.AuthenticationToken = null;
                node.IsMicActive = false;
                if (result.RetryGetNewToken)
                {
                    // Identity-connected nodes have the link dropped with the MIC failure reason,
                    // waiting for the drop to complete. They are then reconnected by identity and
                    // put back in their side slot, which the direct path does not do on its own.
                    if (node.WasConnectedUsingDeviceIdentity)
                    {
                        connection.Disconnect(HciErrorCode.MicFailure, waitForDisconnect: true);
                        Disconnect(node, false);

                        BleDirectConnectSingleNode(node);
                        AssignConnectedNode(node);
                    }
                    else
                    {
                        // Normal-mode reconnect; AddConnectedDevice inside it puts the node back
                        // in its side slot before GetToken looks it up by side.
                        Disconnect(node, false);
                        BleConnectSingleNode(node);
                    }
                    node.AuthenticationToken = GetToken(node.Side);
                }
                else
                {
                    throw new AuthenticationFailedException(node.Side, "Authentication with current token failed. Retry with new token not permitted.");
                }
            }
            node.RaiseNodeAuthenticated();
        }

        /// <summary>
        /// When the node is not registered, Beep opens a temporary link without authentication or
        /// FindServices, looks the beep characteristic up in the fitting service and disconnects in
        /// the finally block. It answers the read challenge by writing the first 16 bytes of the
        /// SHA-256 of the challenge followed by a fixed four-byte suffix.
        /// </summary>
        public void Beep(FittingNetworkNode node)
        {
            global::Nibelung.CPD.Device.IBleDevice bleDevice = node.MustBeCpdBleNodeOrThrow();
            bool isNewConnection = false;
            try
            {
                CpdCharacteristic beepCharacteristic;

                if (GetConnectedDevice(node) is null)
                {
                    EstablishBleConnection(node);
                    isNewConnection = true;

                    CpdService service = DiscoverService(bleDevice, BleFitCharacteristics.FittingServiceUuid);
                    if (service is null)
                    {
                        throw new CommunicationException("Could not find the GATT service for Uuid:" + BleFitCharacteristics.FittingServiceUuid);
                    }

                    beepCharacteristic = service.Characteristics
                                                .FirstOrDefault(c => c.Uuid == BleFitCharacteristics.BeepUuid);
                }
                else
                {
                    beepCharacteristic = GetCharacteristic(BleFitCharacteristics.BeepName, node);
                }

                if (beepCharacteristic is null)
                {
                    throw new CommunicationException(node.Side, "Could not access GATT characteristic '{0}'.", BleFitCharacteristics.BeepUuid);
                }

                GattValue gattValue = beepCharacteristic.ReadValue();
                if (gattValue == null)
                {
                    LogError("beep.ReadValue() returned null.");
                    throw new InvalidOperationException("beep.ReadValue() returned null, unable to proceed.");
                }
                var challenge = gattValue.Data.ToArray();
                LogTrace("Got beep challenge from node({0}): {1}", node.Address, challenge.ToHexString());

                var sha256 = System.Security.Cryptography.SHA256.Create();
                sha256.Initialize();
                var beepSource = new byte[] { 0x62, 0x65, 0x65, 0x70 };
                // For a challenge of n bytes, the hash input is n + 4 bytes; the 32-byte digest is
                // cut to 16 before it is written.
                var hash = sha256.ComputeHash(challenge.Concat(beepSource).ToArray()).Take(16).ToArray();
                LogTrace("Sending the beep response from node({0}): {1}", node.Address, hash.ToHexString());
                beepCharacteristic.WriteValue(hash);
            }
            finally
            {
                if (isNewConnection)
                {
                    Disconnect(node, false);
                    LogTrace("Disconnected!");
                }
            }
        }

        /// <summary>
        /// Resolves both string Uuids through UuidStore before checking.
        /// </summary>
        internal bool IsCharacteristicAvailable(Side side, string serviceUuId, string characteristicUuid)
        {
            return IsCharacteristicAvailable(side, UuidStore.Resolve(serviceUuId), UuidStore.Resolve(characteristicUuid));
        }

        /// <summary>
        /// Both is true only when both sides have the characteristic. Any exception, such as an
        /// empty side slot or an unregistered device, is logged and reported as false.
        /// </summary>
        private bool IsCharacteristicAvailable(Side side, Uuid serviceUuId, Uuid characteristicUuid)
        {
            if (side == Side.Both)
            {
                return IsCharacteristicAvailable(Side.Left, serviceUuId, characteristicUuid) &&
                       IsCharacteristicAvailable(Side.Right, serviceUuId, characteristicUuid);
            }
            try
            {

                var node = GetNodesForSide(side).First();
                global::Nibelung.CPD.Device.IBleDevice bleDevice = GetConnectedDevice(node);
                var service = GetServices(node).FirstOrDefault(s => s.Uuid == serviceUuId);
                if (service is null)
                {
                    service = DiscoverService(bleDevice, serviceUuId);
                    if (service is null)
                    {
                        return false;
                    }
                    AddService(node, service);
                }

                var characteristic = service.Characteristics[characteristicUuid];
                return (characteristic != null);
            }
            catch (Exception e)
            {
                LogWarn(e, "Something is wrong when checking the service:{0}, characteristic:{1} on side {2}", serviceUuId, characteristicUuid, side);
            }
            return false;
        }

        /// <summary>
        /// Finds the device that matches the predicate within the timeout and updates the node's
        /// mode. If the node's connection flag disagrees with the device, the bookkeeping is
        /// cleared without disconnecting again. The node's address is then rebuilt and its identity
        /// resolution attempted. Timeouts stay TimeoutException; everything else becomes
        /// CommunicationException.
        /// </summary>
        public void DetectAndUpdateNode(FittingNetworkNode node, TimeSpan timeout, Predicate<FittingNetworkNode> predicate)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (Transport.CPD == null)
            {
                throw new InvalidOperationException("Transport.CPD is null");
            }

            var cpdDevice = Transport.CPD;
            try
            {
                var bleDevice = CpdDeviceDetection.DetectDeviceAndUpdateMode(cpdDevice, node, timeout, predicate, XPlatformLoggerFactory);
                if (node.IsConnected != bleDevice.IsConnected)
                {
                    Disconnect(node, true);
                }

                SetAddressFromNibelungBleDevice(node, bleDevice);

                ResolveDeviceIdentity(node);
            }
            catch (TimeoutException te)
            {
                LogError(te, $"Timeout while calling DetectAndUpdateNode. Serial={node.SerialNumber}, Address={node.Address}\nException:{te}");
                throw new TimeoutException($"Error while calling {nameof(DetectAndUpdateNode)}. Node={node}", te);
            }
            catch (Exception e)
            {
                LogError(e, $"Error while calling DetectAndUpdateNode. Serial={node.SerialNumber}, Address={node.Address}\nException:{e}");
                throw new CommunicationException(e, $"Error while calling {nameof(DetectAndUpdateNode)}. Node={node}");
            }
        }

        /// <summary>
        /// Percentage uses integer division and is capped at 100: operation 3 of total 4 gives 75,
        /// and 5 of 4 gives 100. A total of 0 throws DivideByZeroException.
        /// </summary>
        protected void ReportProgress(string message, int operation, int total)
        {
            var connectChannelProgressHandler = ConnectChannelProgressHandler;
            connectChannelProgressHandler?.Invoke(this, new ConnectChannelProgressEventArgs(Math.Min(100, operation * 100 / total), message));
        }

        /// <summary>
        /// Needs a LoLA client from InitializeLola. The progress handler forwards to the device
        /// only for the duration of this read and is removed even when the read throws.
        /// </summary>
        public byte[] DirectAccessRead(CommunicationDevice device, Side side, SpaceMarker space, int address, int length)
        {
            if (address < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(address), "Invalid address");
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Invalid length");
            }

            var client = GetLolaClientForSide(side);
            EventHandler<LolaProgressEventArgs> lolaProgressHandler = (_, e) => LolaProgressEventHandler(e, device, side);
            client.OnLolaProgress += lolaProgressHandler;
            try
            {
                return client.Read(space, address, length);
            }
            finally
            {
                client.OnLolaProgress -= lolaProgressHandler;
            }
        }

        /// <summary>
        /// Same pattern as DirectAccessRead; data must not be null and address must not be
        /// negative.
        /// </summary>
        public void DirectAccessWrite(CommunicationDevice device, Side side, SpaceMarker space, int address, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (address < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(address), "Invalid address");
            }

            var client = GetLolaClientForSide(side);
            EventHandler<LolaProgressEventArgs> lolaProgressHandler = (_, e) => LolaProgressEventHandler(e, device, side);
            client.OnLolaProgress += lolaProgressHandler;
            try
            {
                client.Write(space, address, data);
            }
            finally
            {
                client.OnLolaProgress -= lolaProgressHandler;
            }
        }

        /// <summary>
        /// False for Both or when no client exists, instead of throwing as GetLolaClientForSide
        /// does.
        /// </summary>
        public bool CanUseLolaBoot(Side side)
        {
            var client = TryGetLolaClientForSide(side);
            return client?.IsLolaBootEnabled == true;
        }

        public bool CanUseLolaReadWrite(Side side)
        {
            var client = TryGetLolaClientForSide(side);
            return client?.IsLolaReadWriteEnabled == true;
        }

        /// <summary>
        /// Maps each supported boot type to a fixed set of DSP OS, radio, DSP app and OS flag
        /// images; any other type throws NotSupportedException.
        /// </summary>
        public void LolaBoot(Side side, BootType bootType)
        {
            var client = GetLolaClientForSide(side);
            switch (bootType)
            {
                case BootType.DspStopped:
                    client.Boot(BootDspOsImage.BootDspStopped, BootRadioImage.Normal, BootDspAppImage.None, BootOsFlags.None);
                    break;
                case BootType.Normal:
                    client.Boot(BootDspOsImage.BootNormal, BootRadioImage.Normal, BootDspAppImage.Normal, BootOsFlags.None);
                    break;
                case BootType.DfuMode:
                    client.Boot(BootDspOsImage.BootToDfu, BootRadioImage.Dfu, BootDspAppImage.None, BootOsFlags.None);
                    break;
                default:
                    throw new NotSupportedException($"BootType '{bootType}' not supported over BLE");
            }
        }

        public MemoryInfo GetLolaMemoryInfo(Side side, SpaceMarker spaceMarker)
        {
            var info = GetLolaInfo(side);
            return info.GetMemoryInfo(spaceMarker);
        }

        public LolaInfo GetLolaInfo(Side side)
        {
            return GetLolaClientForSide(side).LolaInfo;
        }

        public LolaProtocolInfo GetLolaProtocolInfo(Side side)
        {
            return GetLolaClientForSide(side).LolaProtocolInfo;
        }

        public byte[] ReadLolaInfo(Side side, LolaInfoKind kind)
        {
            return GetLolaClientForSide(side).ReadLolaInfo(kind);
        }


        /// <summary>
        /// Both initializes right, then left, for whichever slots are filled, so a missing side is
        /// skipped instead of throwing.
        /// </summary>
        public void InitializeLola(Side side)
        {
            LogTrace("InitializeLola : {0}", side);
            if (side == Side.Both)
            {
                if (RightNode != null)
                {
                    InitializeLola(Side.Right);
                }

                if (LeftNode != null)
                {
                    InitializeLola(Side.Left);
                }

                return;
            }

            // State checks run in order. Enabled without a client resets the state to Unknown and
            // throws. Enabled with a client returns. NotAvailable returns. An existing client in
            // any other state returns.
            ILolaServiceClient client = lolaServiceClients[(int)side];
            FittingNetworkNode node = GetNodesForSide(side).First();
            // Enabled without a client is inconsistent. The state is reset so the next call
            // can rebuild the client.
            if (node.LolaState == LolaState.Enabled)
            {
                if (client == null)
                {
                    var oldState = node.LolaState;
                    node.LolaState = LolaState.Unknown;
                    LogError("Internal error: LoLA client not initialized (side: {0}, old state: {1}, new state: {2})", side, oldState, node.LolaState);
                    throw new LolaException(side, $"Internal error: LoLA client not initialized (side: {side}, old state: {oldState}, new state: {node.LolaState})");
                }

                LogTrace("LoLA is already enabled (side: {0}, state: {1})", side, node.LolaState);
                return;
            }

            if (node.LolaState == LolaState.NotAvailable)
            {
                LogTrace("LoLA is not available (side: {0}, state: {1})", side, node.LolaState);
                return;
            }

            // Covers NotEnabled with a live client: the node is waiting for UploadLolaCertificate,
            // so no new client is built.
            if (client != null)
            {
                LogTrace("LoLA client already initialized (side: {0}, state: {1})", side, node.LolaState);
                return;
            }

            node.LolaState = LolaState.Unknown;
            // The new client runs over a CpdBleDevice wrapper of the registered device and an
            // Encryptor built from the node's current transformer, so authentication must come
            // first when it is enabled.
            var device = GetConnectedDevice(node) ?? throw new CommunicationException("Cannot get connected device.");
            var deviceId = DeviceIdHelpers.CreateDeviceIdFromBleDevice(device);
            var cpdBleDevice = new CpdBleDevice(null, device, deviceId, XPlatformLoggerFactory);

            if (UseAuthentication)
            {
                node.ThrowIfNotAuthenticated();
            }

            var encryptor = new Encryptor(node.MessageTransformer);
            var newClient = new LolaServiceClient(cpdBleDevice, encryptor, XPlatformLoggerFactory.CreateLogger("LolaClient"));
            try
            {
                // A client that cannot initialize marks the node NotAvailable and is disposed;
                // later calls return early until EstablishBleConnection resets the state to
                // Unknown.
                if (!newClient.Initialize())
                {
                    node.LolaState = LolaState.NotAvailable;
                    LogTrace("LoLA is not available (side: {0}, state: {1})", side, node.LolaState);
                    newClient.Dispose();
                    return;
                }

                LogTrace("LoLA initialized for side: {0}", side);
                if (newClient.IsLolaReadWriteEnabled)
                {
                    node.LolaState = LolaState.Enabled;

                    LogTrace("LoLA Read/Write access was automatically enabled by build-in certificate (side: {0}, state: {1})", side, node.LolaState);
                }
                else
                {
                    // Read and write stay unavailable until UploadLolaCertificate succeeds and
                    // moves the state to Enabled.
                    node.LolaState = LolaState.NotEnabled;

                    LogTrace("LoLA has been initialized but Read/Write access require a certificate to be uploaded (side: {0}, state: {1})", side, node.LolaState);
                }

                if (newClient.LolaInfo != null && node.Platform != null)
                {
                    node.Platform.UpdatePlatform(side, newClient.LolaInfo);
                }

                // The client is stored only after every step has succeeded. On any exception the
                // state returns to Unknown, the client is disposed and the error is rethrown.
                SetLolaClientForSide(side, newClient);
            }
            catch (Exception ex)
            {
                node.LolaState = LolaState.Unknown;
                newClient.Dispose();
                LogError(ex, "Error initializing LoLA client (side: {0}, state: {1})", side, node.LolaState);
                throw;
            }
        }

        /// <summary>
        /// Any failure, including a missing client, is logged and wrapped in LolaException.
        /// </summary>
        public byte[] LolaGetDeviceId(Side side)
        {
            try
            {
                return GetLolaClientForSide(side).GetDeviceId();
            }
            catch (Exception e)
            {
                LogError(e, "Error retrieving Device ID (side: {0})", side);
                throw new LolaException(side, "Error retrieving Device ID", e);
            }
        }

        /// <summary>
        /// A successful upload moves the node to Enabled and updates the platform from the client's
        /// info. Any failure sets NotEnabled and throws LolaCertificateException.
        /// </summary>
        public void UploadLolaCertificate(Side side, byte[] certificate)
        {
            FittingNetworkNode node = GetNodesForSide(side).First();
            try
            {
                ILolaServiceClient lolaClient = GetLolaClientForSide(side);
                lolaClient.UploadCertificate(certificate);
                node.LolaState = LolaState.Enabled;
                if (lolaClient.LolaInfo != null)
                {
                    node.Platform.UpdatePlatform(side, lolaClient.LolaInfo);
                }
            }
            catch (Exception e)
            {
                node.LolaState = LolaState.NotEnabled;
                LogError(e, "Error uploading LoLA certificate (side: {0})", side);
                throw new LolaCertificateException(side, "Error uploading LoLA certificate", e);
            }
        }

        /// <summary>
        /// The RPT client is created over the side's connection on first use.
        /// </summary>
        public void SendRptCommand(Side side, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            var client = GetRptClientForSide(side);
            client.SendRptCommand(data);
        }

        private static void LolaProgressEventHandler(
            LolaProgressEventArgs lolaProgress, CommunicationDevice device, Side side)
        {
            device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(
                lolaProgress.Percentage, lolaProgress.Message, side));
        }

        /// <summary>
        /// Throws for Both, and throws LolaNotEnabledException until InitializeLola has stored a
        /// client for the side.
        /// </summary>
        internal ILolaServiceClient GetLolaClientForSide(Side side)
        {
            if (side == Side.Both)
            {
                throw new ArgumentException("Cannot use Side: Both with Direct Access", nameof(side));
            }

            ILolaServiceClient lolaClient = lolaServiceClients[(int)side];
            if (lolaClient == null)
            {
                throw new LolaNotEnabledException(side, "LoLA must be enabled first");
            }

            return lolaClient;
        }

        /// <summary>
        /// Creates and caches a RptServiceClient over the side node's connection on first use. The
        /// client stays cached until Disconnect or Dispose releases it.
        /// </summary>
        internal IRptServiceClient GetRptClientForSide(Side side)
        {
            if (side == Side.Both)
            {
                throw new ArgumentException("Cannot use Side: Both with Direct Access", nameof(side));
            }

            if (rptServiceClients[(int)side] != null)
            {
                return rptServiceClients[(int)side];
            }

            IConnection connection = CPDHelpers.GetConnection(GetConnectedDevice(side == Side.Left ? LeftNode : RightNode));
            rptServiceClients[(int)side] = new RptServiceClient(connection, side);
            return rptServiceClients[(int)side];
        }

        /// <summary>
        /// Non-throwing lookup; null for Both or an empty slot.
        /// </summary>
        internal ILolaServiceClient TryGetLolaClientForSide(Side side)
        {
            if (side == Side.Both)
            {
                return null;
            }

            return lolaServiceClients[(int)side];
        }

        private void SetLolaClientForSide(Side side, ILolaServiceClient client)
        {
            if (side == Side.Both)
            {
                throw new ArgumentException("Cannot use Side: Both with Direct Access", nameof(side));
            }

            lolaServiceClients[(int)side] = client;
        }

        /// <summary>
        /// Clears each slot before disposing its client, so the slot is already empty if Dispose
        /// throws.
        /// </summary>
        private void ReleaseLolaAndRptClientForSide(Side side)
        {
            if (side == Side.Both)
            {
                ReleaseLolaAndRptClientForSide(Side.Left);
                ReleaseLolaAndRptClientForSide(Side.Right);
            }
            else
            {
                ILolaServiceClient lolaClient = lolaServiceClients[(int)side];
                IRptServiceClient rptClient = rptServiceClients[(int)side];
                if (lolaClient != null)
                {
                    lolaServiceClients[(int)side] = null;
                    lolaClient.Dispose();
                }
                if (rptClient != null)
                {
                    rptServiceClients[(int)side] = null;
                    rptClient.Dispose();
                }
            }
        }

        /// <summary>
        /// These helpers prefix each message with a one-letter level marker.
        /// </summary>
        private static void LogTrace(string message, params object[] args)
        {
            Logger.Trace("I " + message, args);
        }

        private static void LogWarn(string message, params object[] args)
        {
            Logger.Warn("W " + message, args);
        }
        private static void LogWarn(Exception ex, string message, params object[] args)
        {
            Logger.Warn(ex, "W " + message, args);
        }
        private static void LogError(string message, params object[] args)
        {
            Logger.Error("E " + message, args);
        }

        private static void LogDebug(string message, params object[] args)
        {
            Logger.Debug("D " + message, args);
        }
        private static void LogError(Exception ex, string message, params object[] args)
        {
            Logger.Error(ex, "E " + message, args);
        }
        /// <summary>
        /// Runs once. It releases both sides' clients, disposes every device still in the registry
        /// directly instead of calling Disconnect, and drops all event subscribers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                ReleaseLolaAndRptClientForSide(Side.Both);

                foreach (var device in ConnectedDevice.Values)
                {
                    device?.Dispose(); 
                }
                ConnectChannelProgressHandler = null;
                OnConnectionEstablished = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
