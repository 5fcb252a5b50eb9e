using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveZo.Ratatosk.Communication.Helpers;
using CyveZo.Ratatosk.Communication.LolaServiceClient;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.WebLink
{
    /// <summary>
    /// The WebLink device: the instruments of a remote patient, reached over GATT through the BLE
    /// manager that the remote end hands in (see <see cref="RemoteCommunication"/>). Each side holds
    /// one connected node; its memory is read and written over LoLa, and encrypted characteristics
    /// pass through the side's message transformer. Detection is left to the subclass's StartDetect.
    /// </summary>
    [CLSCompliant(false)]
    public abstract class WebLink : BluetoothCommunicationDevice, IBluetoothLowEnergyBatchDevice, IWireless
    {
        private static readonly TimeSpan OperationTimeout = TimeSpan.FromSeconds(30);
        private const int DefaultAwaitTimeoutMs = 1000;

        private readonly IGNMessageTransformerProvider _messageTransformerProvider;
        private readonly IFittingAuthenticator _fittingAuthenticator;
        private readonly BleUuidMapper _uuidMapper = new BleUuidMapper();
        private readonly object _nodesLock = new object();
        private readonly List<FittingNetworkNode> _discoveredNodes = new List<FittingNetworkNode>();
        private readonly Dictionary<Side, ConnectedNode> _connectedNodes = new Dictionary<Side, ConnectedNode>();
        private WirelessConnectionMode _mode;

        protected WebLink(CommunicationDeviceId deviceId, IBleManager bleManager, IGNMessageTransformerProvider messageTransformerProvider, IFittingAuthenticator fittingAuthenticator)
        {
            CommunicationDeviceId = deviceId;
            BleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _messageTransformerProvider = messageTransformerProvider ?? throw new ArgumentNullException(nameof(messageTransformerProvider));
            _fittingAuthenticator = fittingAuthenticator;
            Logger = new NullLogger();
            Sides = new[] { Side.Left, Side.Right };
            SupportedProtocols = Protocols.Ble;
            IsWireless = true;
        }

        public event EventHandler<FittingNetworkNodeConnectionEstablishedEventArgs> OnConnectionEstablished;

        public event EventHandler<FittingNetworkNodeConnectionLostEventArgs> OnConnectionLost;

        private event EventHandler<ConnectChannelProgressEventArgs> ConnectProgress;

        protected IBleManager BleManager { get; }

        protected ILogger Logger { get; set; }

        public override int MaxReceiveBytes => 244;

        public override int MaxSendBytes => 244;

        public override Protocols CurrentProtocol => Protocols.Ble;

        public virtual bool IsWriteBatchSupported => false;

        public override void Open()
        {
        }

        public override void Close()
        {
            foreach (var node in ConnectedNodes().Select(c => c.Node))
            {
                Disconnect(node);
            }
        }

        /// <summary>
        /// Detection runs in StartDetect, not through a discoverer.
        /// </summary>
        public override FittingNodeDiscoverer CreateDiscoverer() => null;

        protected abstract void StartDetect(DiscoverStartOptions discoverStartOptions, bool resume);

        internal override void Detect(DiscoverStartOptions options, bool preserveStateDuringWiredDetection) => StartDetect(options, false);

        public abstract void DiscoverStart(DiscoverStartOptions discoverStartOptions);

        public abstract void DiscoverStart();

        public abstract void DiscoverStop();

        public abstract bool BleBondDevice(FittingNetworkNode fittingNetworkNode);

        #region Detection reports

        protected void ReportNode(FittingNetworkNode node)
        {
            lock (_nodesLock)
            {
                _discoveredNodes.RemoveAll(n => Equals(n.Address, node.Address));
                _discoveredNodes.Add(node);
            }

            OnNetworkNodeDiscovered(this, new NetworkNodeDiscoveredEventArgs(node));
        }

        protected void ReportProgress(int percentage) => OnNetworkDiscoveryProgress(this, new NetworkDiscoveryProgressEventArgs(percentage));

        protected void ReportCompletion(NetworkDiscoveryCompletedEventArgs args) => OnNetworkDiscoveryCompleted(this, args);

        public List<FittingNetworkNode> GetDiscoveredFittingNetworkNodes()
        {
            lock (_nodesLock)
            {
                return _discoveredNodes.ToList();
            }
        }

        protected IBleDevice GetRemoteDeviceFromFittingNetworkNode(FittingNetworkNode node) => (node?.Address as BleNodeIdentifier)?.Device;

        #endregion

        #region Connection

        public FittingNetworkNode GetConnectedNode(Side side)
        {
            lock (_nodesLock)
            {
                return _connectedNodes.TryGetValue(side, out var connected) ? connected.Node : null;
            }
        }

        public void Connect(FittingNetworkNode node) => BleConnectNode(node);

        public void BleDirectConnectNode(FittingNetworkNode node) => BleConnectNode(node);

        public void AssignConnectedNode(FittingNetworkNode node) => BleConnectNode(node);

        /// <summary>
        /// Connects the node's device, finds its services, authenticates it when an authenticator
        /// is set, and opens LoLa on it; the node then stands for its side.
        /// </summary>
        public void BleConnectNode(FittingNetworkNode node)
        {
            var device = GetRemoteDeviceFromFittingNetworkNode(node)
                ?? throw new ConnectionFailedException(node.Side, ConnectFailedReason.NotSelected, $"WebLink does not recognize the FittingNetworkNode with address={node.Address}");

            RaiseConnectProgress(0, $"Connecting {node.Side}");
            using (var cts = new CancellationTokenSource(OperationTimeout))
            {
                device.Connect(cts.Token).Wait();
            }

            BleFindServices(node);
            BleAuthenticate(node);

            var lola = new LolaServiceClient.LolaServiceClient(device, new TransformerEncryptor(_messageTransformerProvider.Get(node.Side)), Logger);
            lola.Initialize();
            node.LolaState = lola.IsLolaReadWriteEnabled ? LolaState.Enabled : LolaState.NotEnabled;

            lock (_nodesLock)
            {
                _connectedNodes[node.Side] = new ConnectedNode(node, device, lola);
            }

            device.Disconnected += OnDeviceDisconnected;
            RaiseConnectProgress(100, $"Connected {node.Side}");
            OnConnectionEstablished?.Invoke(this, new FittingNetworkNodeConnectionEstablishedEventArgs(node));
        }

        public void BleFindServices(FittingNetworkNode node)
        {
            var device = GetRemoteDeviceFromFittingNetworkNode(node);
            foreach (var service in device.DiscoverServices().Result)
            {
                service.DiscoverCharacteristics().Wait();
            }
        }

        /// <summary>
        /// Without an authenticator the side's messages pass unchanged.
        /// </summary>
        public void BleAuthenticate(FittingNetworkNode node)
        {
            IGNMessageTransformer transformer = new PlainTransformer();
            if (_fittingAuthenticator != null)
            {
                var config = FittingAuthenticationConfig.CreateFromConfig();
                config.EnableMicMonitor = !config.DisableMic;
                var result = _fittingAuthenticator.Authenticate(node, config).Result;
                if (!result.IsSuccess && result.RetryGetNewToken)
                {
                    result = _fittingAuthenticator.Authenticate(node, config).Result;
                }

                if (!result.IsSuccess)
                {
                    throw new AuthenticationFailedException(node.Side, "Fitting authentication failed");
                }

                transformer = result.MessageTransformer;
            }

            _messageTransformerProvider.Clear(node.Side);
            _messageTransformerProvider.Add(node.Side, transformer);
        }

        public void Disconnect(FittingNetworkNode node)
        {
            ConnectedNode connected;
            lock (_nodesLock)
            {
                if (!_connectedNodes.TryGetValue(node.Side, out connected) || connected.Node != node)
                {
                    return;
                }

                _connectedNodes.Remove(node.Side);
            }

            connected.Device.Disconnected -= OnDeviceDisconnected;
            connected.Lola.Dispose();
            _messageTransformerProvider.Clear(node.Side);
            connected.Device.Disconnect().Wait(OperationTimeout);
            OnConnectionLost?.Invoke(this, new FittingNetworkNodeConnectionLostEventArgs(node, "Disconnected"));
        }

        public void ReEstablishConnection()
        {
            foreach (var connected in ConnectedNodes().Where(c => c.Device.State != DeviceState.Connected))
            {
                BleConnectNode(connected.Node);
            }
        }

        private void OnDeviceDisconnected(object sender, DisconnectedEventArgs e)
        {
            ConnectedNode connected;
            lock (_nodesLock)
            {
                connected = _connectedNodes.Values.FirstOrDefault(c => c.Device == sender);
                if (connected == null)
                {
                    return;
                }

                _connectedNodes.Remove(connected.Node.Side);
            }

            connected.Device.Disconnected -= OnDeviceDisconnected;
            connected.Lola.Dispose();
            OnConnectionLost?.Invoke(this, new FittingNetworkNodeConnectionLostEventArgs(connected.Node, "Device disconnected"));
        }

        #endregion

        #region GATT

        public void MonauralGattSend(Side side, string gattCharacteristicName, byte[] data) => Write(side, Characteristic(side, gattCharacteristicName), data, false);

        public void MonauralGattSend(Side side, Uuid uuid, byte[] data) => Write(side, Characteristic(side, uuid), data, false);

        public void MonauralGattSendWithoutResponse(Side side, string gattCharacteristicName, byte[] data) => Write(side, Characteristic(side, gattCharacteristicName), data, true);

        public void GattSend(string gattCharacteristicName, byte[] data, params FittingNetworkNode[] nodes)
        {
            foreach (var node in nodes)
            {
                MonauralGattSend(node.Side, gattCharacteristicName, data);
            }
        }

        public void MonauralGattSendAndWait(Side side, string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult) =>
            MonauralGattSendAndWait(side, sendGattCharacteristic, sendData, waitGattCharacteristic, waitResult, DefaultAwaitTimeoutMs);

        public void MonauralGattSendAndWait(Side side, string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult, int timeOut) =>
            SendAndWait(side, Characteristic(side, sendGattCharacteristic), sendData, Characteristic(side, waitGattCharacteristic), waitResult, timeOut);

        public void MonauralGattSendAndWait(Side side, Uuid uuid, byte[] sendData, Uuid waitGattCharacteristic, byte[] waitResult, int timeOut) =>
            SendAndWait(side, Characteristic(side, uuid), sendData, Characteristic(side, waitGattCharacteristic), waitResult, timeOut);

        public void GattSendAndWait(string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult, params FittingNetworkNode[] nodes)
        {
            foreach (var node in nodes)
            {
                MonauralGattSendAndWait(node.Side, sendGattCharacteristic, sendData, waitGattCharacteristic, waitResult);
            }
        }

        [Obsolete("This method is deprecated, please use byte[] GattReceive(string gattCharacteristicName, FittingNetworkNode node) instead.", true)]
        public void GattReceive(string gattCharacteristicName, byte[] data, FittingNetworkNode node) => GattReceive(gattCharacteristicName, node).CopyTo(data, 0);

        public byte[] GattReceive(string gattCharacteristicName, FittingNetworkNode node) => MonuaralGattReceive(node.Side, gattCharacteristicName);

        [Obsolete("This method is deprecated, please use byte[] MonuaralGattReceive(Side side, string gattCharacteristicName) instead.", true)]
        public void MonuaralGattReceive(Side side, string gattCharacteristicName, byte[] data) => MonuaralGattReceive(side, gattCharacteristicName).CopyTo(data, 0);

        public byte[] MonuaralGattReceive(Side side, string gattCharacteristicName)
        {
            var characteristic = Characteristic(side, gattCharacteristicName);
            return _messageTransformerProvider.ProcessDataFromCharacteristic(side, characteristic.Uuid.ToString(), characteristic.Read().Result);
        }

        public void GattAwaitNotification(string gattCharacteristicName, byte[] expectedValue, int timeOut, params FittingNetworkNode[] nodes)
        {
            foreach (var node in nodes)
            {
                MonauralGattAwaitNotification(node.Side, gattCharacteristicName, expectedValue, timeOut);
            }
        }

        public void MonauralGattAwaitNotification(Side side, string gattCharacteristicName, byte[] expectedValue, int timeOut) =>
            SendAndWait(side, null, null, Characteristic(side, gattCharacteristicName), expectedValue, timeOut);

        public void SubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback) =>
            Connected(side).Subscribe(Characteristic(side, gattCharacteristic), callback, _messageTransformerProvider);

        public void SubscribeNotification(Side side, Uuid gattCharacteristic, EventHandler<BleNotificationEventArgs> callback) =>
            Connected(side).Subscribe(Characteristic(side, gattCharacteristic), callback, _messageTransformerProvider);

        public void UnsubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback) =>
            Connected(side).Unsubscribe(Characteristic(side, gattCharacteristic), callback);

        public void UnsubscribeNotification(Side side, Uuid gattCharacteristic, EventHandler<BleNotificationEventArgs> callback) =>
            Connected(side).Unsubscribe(Characteristic(side, gattCharacteristic), callback);

        public void SubscribeSpecialNotification(Side side, string gattCharacteristicUuid, string gattServiceUuid, EventHandler<BleNotificationEventArgs> callback) =>
            Connected(side).Subscribe(Characteristic(side, gattCharacteristicUuid, gattServiceUuid), callback, _messageTransformerProvider);

        public void UnsubscribeSpecialNotification(Side side, string gattCharacteristicUuid, string gattServiceUuid, EventHandler<BleNotificationEventArgs> callback) =>
            Connected(side).Unsubscribe(Characteristic(side, gattCharacteristicUuid, gattServiceUuid), callback);

        public void GattWriteBatch(Side side, string writeGattCharacteristicName, List<byte[]> batches, TimeSpan timeout)
        {
            var characteristic = Characteristic(side, writeGattCharacteristicName);
            foreach (var batch in batches)
            {
                Write(side, characteristic, batch, false);
            }
        }

        public void GattWriteBatchAndAwaitNotification(Side side, string writeGattCharacteristicName, List<byte[]> batches, TimeSpan timeout, string waitGattCharacteristicName, byte[] waitResult)
        {
            using (var awaiter = new GattCharacteristicAwaiter(Characteristic(side, waitGattCharacteristicName), Connected(side).Node, waitResult, Logger))
            {
                SubscribeNotification(side, awaiter.Characteristic.Uuid, awaiter.NotificationHandler);
                try
                {
                    GattWriteBatch(side, writeGattCharacteristicName, batches, timeout);
                    awaiter.Await(timeout);
                }
                finally
                {
                    UnsubscribeNotification(side, awaiter.Characteristic.Uuid, awaiter.NotificationHandler);
                }
            }
        }

        public bool IsCharacteristicAvailable(Side side, string serviceUuId, string characteristicUuid) =>
            FindCharacteristic(Connected(side).Device, UuidStore.Resolve(characteristicUuid), UuidStore.Resolve(serviceUuId)) != null;

        /// <summary>
        /// A write with response takes the 16-byte header of the ATT write, one without it 3 bytes.
        /// </summary>
        public int GetMaxGattPacketDataLength(Side side) => Connected(side).Device.MtuSize - 16;

        public BleAuthenticationToken GetToken(Side side) => Connected(side).Node.AuthenticationToken;

        public void SetToken(Side side, BleAuthenticationToken token) => Connected(side).Node.AuthenticationToken = token;

        public void Beep(FittingNetworkNode node) => MonauralGattSend(node.Side, BleFitCharacteristics.BeepName, new byte[] { 0x01 });

        private void SendAndWait(Side side, IBleCharacteristic sendCharacteristic, byte[] sendData, IBleCharacteristic waitCharacteristic, byte[] waitResult, int timeOutMs)
        {
            using (var awaiter = new GattCharacteristicAwaiter(waitCharacteristic, Connected(side).Node, waitResult, Logger))
            {
                Connected(side).Subscribe(waitCharacteristic, awaiter.NotificationHandler, _messageTransformerProvider);
                try
                {
                    if (sendCharacteristic != null)
                    {
                        Write(side, sendCharacteristic, sendData, false);
                    }

                    awaiter.Await(TimeSpan.FromMilliseconds(timeOutMs));
                }
                finally
                {
                    Connected(side).Unsubscribe(waitCharacteristic, awaiter.NotificationHandler);
                }
            }
        }

        private void Write(Side side, IBleCharacteristic characteristic, byte[] data, bool withoutResponse)
        {
            var payload = _messageTransformerProvider.EncryptBleCharacteristicData(side, characteristic, data);
            characteristic.Write(payload, withoutResponse).Wait(OperationTimeout);
        }

        private IBleCharacteristic Characteristic(Side side, string gattCharacteristicName)
        {
            var uuids = _uuidMapper[gattCharacteristicName];
            if (uuids.CharacteristicsUuid == null)
            {
                return Characteristic(side, UuidStore.Resolve(gattCharacteristicName));
            }

            return Characteristic(side, uuids.CharacteristicsUuid, uuids.ServiceUuid);
        }

        private IBleCharacteristic Characteristic(Side side, string characteristicUuid, string serviceUuid) =>
            FindCharacteristic(Connected(side).Device, UuidStore.Resolve(characteristicUuid), UuidStore.Resolve(serviceUuid))
            ?? throw new CommunicationException(side, $"Characteristic {characteristicUuid} not found");

        private IBleCharacteristic Characteristic(Side side, Uuid uuid) =>
            FindCharacteristic(Connected(side).Device, uuid, default(Uuid))
            ?? throw new CommunicationException(side, $"Characteristic {uuid} not found");

        private static IBleCharacteristic FindCharacteristic(IBleDevice device, Uuid characteristicUuid, Uuid serviceUuid) =>
            device.Services
                .Where(s => serviceUuid == null || s.Uuid == serviceUuid)
                .SelectMany(s => s.Characteristics)
                .FirstOrDefault(c => c.Uuid == characteristicUuid);

        #endregion

        #region LoLa

        internal override byte[] DirectAccessRead(Side side, SpaceMarker space, int address, int length) => Connected(side).Lola.Read(space, address, length);

        internal override void DirectAccessWrite(Side side, SpaceMarker space, int address, byte[] data) => Connected(side).Lola.Write(space, address, data);

        public override byte[] GetDeviceId(Side side) => Connected(side).Lola.GetDeviceId();

        internal override bool IsLolaBootEnabled(Side side) => Connected(side).Lola.IsLolaBootEnabled;

        internal override LolaState GetLolaState(Side side) => GetConnectedNode(side)?.LolaState ?? LolaState.NotAvailable;

        public override void InitializeLola(Side side) => Connected(side).Lola.Initialize();

        public override void UploadLolaCertificate(Side side, byte[] certificate) => Connected(side).Lola.UploadCertificate(certificate);

        public override void SendRptCommand(Side side, byte[] data) => MonauralGattSend(side, BleFitCharacteristics.CommandBufferName, data);

        /// <summary>
        /// DFU boots DSP and radio into DFU, a stopped DSP keeps the radio running, any other boot
        /// starts both normally with the host connected.
        /// </summary>
        internal override void LolaBoot(Side side, BootType bootType)
        {
            var lola = Connected(side).Lola;
            switch (bootType)
            {
                case BootType.DfuMode:
                    lola.Boot(BootDspOsImage.BootToDfu, BootRadioImage.Dfu, BootDspAppImage.None, BootOsFlags.None);
                    break;
                case BootType.DspStopped:
                    lola.Boot(BootDspOsImage.BootDspStopped, BootRadioImage.Normal, BootDspAppImage.None, BootOsFlags.None);
                    break;
                default:
                    lola.Boot(BootDspOsImage.BootNormal, BootRadioImage.Normal, BootDspAppImage.Normal, BootOsFlags.HostConnected);
                    break;
            }
        }

        internal override MemoryInfo GetLolaMemoryInfo(Side side, SpaceMarker spaceMarker) => Connected(side).Lola.LolaInfo?.GetMemoryInfo(spaceMarker);

        public override LolaInfo GetLolaInfo(Side side) => Connected(side).Lola.LolaInfo;

        public override LolaProtocolInfo GetLolaProtocolInfo(Side side) => Connected(side).Lola.LolaProtocolInfo;

        public override byte[] ReadLolaInfo(Side side, LolaInfoKind kind) => Connected(side).Lola.ReadLolaInfo(kind);

        #endregion

        #region IWireless

        public void SubscribeConnectProgressEventHandler(EventHandler<ConnectChannelProgressEventArgs> handler) => ConnectProgress += handler;

        public void UnsubscribeConnectProgressEventHandler(EventHandler<ConnectChannelProgressEventArgs> handler) => ConnectProgress -= handler;

        public void SetMode(WirelessConnectionMode mode) => _mode = mode;

        public WirelessConnectionMode GetMode() => _mode;

        public SignalStrength GetSignalStrength() => new NodeSignalStrength(GetConnectedNode(Side.Left)?.SignalStrength, GetConnectedNode(Side.Right)?.SignalStrength);

        private void RaiseConnectProgress(int percentage, string message) => ConnectProgress?.Invoke(this, new ConnectChannelProgressEventArgs(percentage, message));

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var connected in ConnectedNodes())
                {
                    connected.Device.Disconnected -= OnDeviceDisconnected;
                    connected.Lola.Dispose();
                }

                lock (_nodesLock)
                {
                    _connectedNodes.Clear();
                }
            }

            base.Dispose(disposing);
        }

        private List<ConnectedNode> ConnectedNodes()
        {
            lock (_nodesLock)
            {
                return _connectedNodes.Values.ToList();
            }
        }

        private ConnectedNode Connected(Side side)
        {
            lock (_nodesLock)
            {
                if (_connectedNodes.TryGetValue(side, out var connected))
                {
                    return connected;
                }
            }

            throw new NotConnectedException("No node connected on side {0}", side);
        }

        /// <summary>
        /// One side's node, its device and its LoLa client, with the notification handlers
        /// subscribed through this device.
        /// </summary>
        private sealed class ConnectedNode
        {
            private readonly Dictionary<EventHandler<BleNotificationEventArgs>, EventHandler<NotificationReceivedEventArgs>> _handlers =
                new Dictionary<EventHandler<BleNotificationEventArgs>, EventHandler<NotificationReceivedEventArgs>>();

            public ConnectedNode(FittingNetworkNode node, IBleDevice device, ILolaServiceClient lola)
            {
                Node = node;
                Device = device;
                Lola = lola;
            }

            public FittingNetworkNode Node { get; }

            public IBleDevice Device { get; }

            public ILolaServiceClient Lola { get; }

            public void Subscribe(IBleCharacteristic characteristic, EventHandler<BleNotificationEventArgs> callback, IGNMessageTransformerProvider transformers)
            {
                EventHandler<NotificationReceivedEventArgs> handler = (sender, e) =>
                    callback(this, new BleNotificationEventArgs(transformers.ProcessDataFromCharacteristic(Node.Side, characteristic.Uuid.ToString(), e.Data.ToArray())));
                lock (_handlers)
                {
                    _handlers[callback] = handler;
                }

                characteristic.NotificationReceived += handler;
                if (!characteristic.NotificationsEnabled)
                {
                    characteristic.EnableNotifications().Wait(OperationTimeout);
                }
            }

            public void Unsubscribe(IBleCharacteristic characteristic, EventHandler<BleNotificationEventArgs> callback)
            {
                lock (_handlers)
                {
                    if (_handlers.TryGetValue(callback, out var handler))
                    {
                        characteristic.NotificationReceived -= handler;
                        _handlers.Remove(callback);
                    }
                }
            }
        }

        private sealed class TransformerEncryptor : IConnectionEncryptor
        {
            private readonly IGNMessageTransformer _transformer;

            public TransformerEncryptor(IGNMessageTransformer transformer)
            {
                _transformer = transformer;
            }

            public byte[] Encrypt(Uuid uuid, byte[] data) => _transformer.TransformOutgoingMessage(data);

            public byte[] Decrypt(Uuid uuid, byte[] data) => _transformer.TransformIncomingMessage(data);

            public int EncryptionHeaderSize => !_transformer.IsMicDisabled ? 4 : 0;
        }

        private sealed class PlainTransformer : IGNMessageTransformer
        {
            public bool IsMicDisabled => true;

            public byte[] TransformOutgoingMessage(byte[] data) => data;

            public byte[] TransformIncomingMessage(byte[] data) => data;

            public void Dispose()
            {
            }
        }

        private sealed class NodeSignalStrength : SignalStrength
        {
            public NodeSignalStrength(SignalStrengthValue left, SignalStrengthValue right)
            {
                Left = left;
                Right = right;
            }
        }
    }
}
