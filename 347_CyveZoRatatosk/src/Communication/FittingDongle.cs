using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyveZo.Ratatosk.FittingDongleDriver;
using CyveZo.XPlatform.Ble.Contracts;
using Nibelung.CPD;
using Nibelung.CPD.Internal;
using NLog;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The NoahLink Wireless fitting dongle ("FittingDongle:n"): it detects the BLE nodes around it
    /// through its transport and connects, authenticates and talks to one node a side through its
    /// connector.
    /// </summary>
    [CLSCompliant(false)]
    public class FittingDongle : BluetoothCommunicationDevice, IWireless, IBluetoothLowEnergyDeviceEx
    {
        internal static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Communication");

        private readonly int _instance;
        private FittingDongleTransport _transport;
        private BleNodeConnectorCpd _connector;

        public event EventHandler<FittingNetworkNodeConnectionEstablishedEventArgs> OnConnectionEstablished;

        public event EventHandler<FittingNetworkNodeConnectionLostEventArgs> OnConnectionLost;

        public FittingDongle()
            : this("0")
        {
        }

        public FittingDongle(string instanceName)
        {
            _instance = int.Parse(instanceName, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The dongle's firmware version; null while it is not open.
        /// </summary>
        public Version Version => _transport?.GetVersion();

        public Airlink AirlinkType => _transport?.AirlinkType ?? Airlink.None;

        public override int MaxReceiveBytes => int.MaxValue;

        public override int MaxSendBytes => int.MaxValue;

        public override Protocols CurrentProtocol => Protocols.Ble;

        public override void Open()
        {
            if (_transport != null)
            {
                return;
            }

            var enumerator = CommunicationReflector.Instance.GetEnumerator<FittingDongleEnumerator>();
            var enumeratedDevice = (IEnumeratedDeviceEx)enumerator.GetEnumeratedDevice(_instance);
            var transport = FittingDongleTransport.Create(CommunicationDeviceId?.DevicePath ?? enumeratedDevice.Win32DevicePath, enumeratedDevice);
            try
            {
                transport.Open();
            }
            catch
            {
                transport.Dispose();
                throw;
            }

            _transport = transport;
            _transport.LostConnection += (sender, e) => OnConnectionLost?.Invoke(this, e);
            _connector = new BleNodeConnectorCpd(transport);
            _connector.OnConnectionEstablished += (sender, e) => OnConnectionEstablished?.Invoke(this, e);
        }

        public override void Close()
        {
            _connector?.Dispose();
            _connector = null;
            _transport?.Dispose();
            _transport = null;
        }

        public override FittingNodeDiscoverer CreateDiscoverer() => new WirelessCommunicationDeviceDiscoverer(this);

        public void SetLedSignal(Airlink2LedSignal signal) => SetLedSignal(signal, Side.Both);

        public void SetLedSignal(Airlink2LedSignal signal, Side side) => _transport.SetLed(signal, side);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }

            base.Dispose(disposing);
        }

        #region IWireless

        public void DiscoverStart(DiscoverStartOptions discoverStartOptions) => _transport.DiscoverStart(discoverStartOptions);

        public void DiscoverStart() => DiscoverStart(new DiscoverStartOptions(TimeSpan.FromSeconds(30)));

        public void DiscoverStop() => _transport.DiscoverStop();

        public List<FittingNetworkNode> GetDiscoveredFittingNetworkNodes() => _transport.GetDiscoveredFittingNetworkNodes();

        public void SubscribeConnectProgressEventHandler(EventHandler<ConnectChannelProgressEventArgs> handler) => _connector.ConnectChannelProgressHandler += handler;

        public void UnsubscribeConnectProgressEventHandler(EventHandler<ConnectChannelProgressEventArgs> handler) => _connector.ConnectChannelProgressHandler -= handler;

        public void Beep(FittingNetworkNode node) => _connector.Beep(node);

        public void ReEstablishConnection() => _connector.ReestablishConnection();

        public void SetMode(WirelessConnectionMode mode) => _connector.SetMode(mode);

        public WirelessConnectionMode GetMode() => _connector.WirelessConnectionMode;

        public SignalStrength GetSignalStrength() => _connector.GetSignalStrength();

        #endregion

        #region BluetoothCommunicationDevice

        internal override byte[] DirectAccessRead(Side side, SpaceMarker space, int address, int length) => _connector.DirectAccessRead(this, side, space, address, length);

        internal override void DirectAccessWrite(Side side, SpaceMarker space, int address, byte[] data) => _connector.DirectAccessWrite(this, side, space, address, data);

        public override byte[] GetDeviceId(Side side) => _connector.LolaGetDeviceId(side);

        internal override bool IsLolaBootEnabled(Side side) => _connector.CanUseLolaBoot(side);

        internal override LolaState GetLolaState(Side side) => _connector.TryGetNodesForSide(side).FirstOrDefault()?.LolaState ?? LolaState.Unknown;

        public override void InitializeLola(Side side) => _connector.InitializeLola(side);

        public override void UploadLolaCertificate(Side side, byte[] certificate) => _connector.UploadLolaCertificate(side, certificate);

        public override void SendRptCommand(Side side, byte[] data) => _connector.SendRptCommand(side, data);

        internal override void LolaBoot(Side side, BootType bootType) => _connector.LolaBoot(side, bootType);

        internal override MemoryInfo GetLolaMemoryInfo(Side side, SpaceMarker spaceMarker) => _connector.GetLolaMemoryInfo(side, spaceMarker);

        public override LolaInfo GetLolaInfo(Side side) => _connector.GetLolaInfo(side);

        public override LolaProtocolInfo GetLolaProtocolInfo(Side side) => _connector.GetLolaProtocolInfo(side);

        public override byte[] ReadLolaInfo(Side side, LolaInfoKind kind) => _connector.ReadLolaInfo(side, kind);

        #endregion

        #region IBluetoothLowEnergyDeviceEx

        public FittingNetworkNode GetConnectedNode(Side side) => _connector.TryGetNodesForSide(side).FirstOrDefault();

        public void GattSend(string gattCharacteristicName, byte[] data, params FittingNetworkNode[] nodes) => _connector.GattSend(gattCharacteristicName, data, nodes);

        public void GattSendAndWait(string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult, params FittingNetworkNode[] nodes) =>
            _connector.GattSendAndWait(sendGattCharacteristic, sendData, waitGattCharacteristic, waitResult, BleNodeConnectorCpd.GattSendAndWaitDefaultTimeoutMs, nodes);

        public void MonauralGattSend(Side side, string gattCharacteristicName, byte[] data) => _connector.GattSend(gattCharacteristicName, data, side);

        public void MonauralGattSend(Side side, Uuid uuid, byte[] data) => _connector.GattSend(_connector.GetCharacteristic(uuid), data, side);

        public void MonauralGattSendWithoutResponse(Side side, string gattCharacteristicName, byte[] data) => _connector.GattSendWithoutResponse(gattCharacteristicName, data, side);

        public void MonauralGattSendAndWait(Side side, string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult) =>
            _connector.GattSendAndWait(sendGattCharacteristic, sendData, waitGattCharacteristic, waitResult, side);

        public void MonauralGattSendAndWait(Side side, string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult, int timeOut) =>
            _connector.GattSendAndWait(sendGattCharacteristic, sendData, waitGattCharacteristic, waitResult, side, timeOut);

        public void MonauralGattSendAndWait(Side side, Uuid uuid, byte[] sendData, Uuid waitGattCharacteristic, byte[] waitResult, int timeOut) =>
            _connector.GattSendAndWait(_connector.GetCharacteristic(uuid), sendData, _connector.GetCharacteristic(waitGattCharacteristic), waitResult, side, timeOut);

        [Obsolete("This method is deprecated, please use byte[] GattReceive(string gattCharacteristicName, FittingNetworkNode node) instead.", true)]
        public void GattReceive(string gattCharacteristicName, byte[] data, FittingNetworkNode node)
        {
            var received = GattReceive(gattCharacteristicName, node);
            Array.Copy(received, data, Math.Min(received.Length, data.Length));
        }

        public byte[] GattReceive(string gattCharacteristicName, FittingNetworkNode node) => _connector.GattReceive(gattCharacteristicName, node);

        [Obsolete("This method is deprecated, please use byte[] MonuaralGattReceive(Side side, string gattCharacteristicName) instead.", true)]
        public void MonuaralGattReceive(Side side, string gattCharacteristicName, byte[] data)
        {
            var received = MonuaralGattReceive(side, gattCharacteristicName);
            Array.Copy(received, data, Math.Min(received.Length, data.Length));
        }

        public byte[] MonuaralGattReceive(Side side, string gattCharacteristicName) => _connector.GattReceive(gattCharacteristicName, side);

        public void GattAwaitNotification(string gattCharacteristicName, byte[] expectedValue, int timeOut, params FittingNetworkNode[] nodes) =>
            _connector.GattAwaitNotification(gattCharacteristicName, expectedValue, timeOut, nodes);

        public void MonauralGattAwaitNotification(Side side, string gattCharacteristicName, byte[] expectedValue, int timeOut) =>
            _connector.GattAwaitNotification(gattCharacteristicName, expectedValue, timeOut, side);

        public void Connect(FittingNetworkNode node) => _connector.ConnectSingleNode(node);

        public void BleConnectNode(FittingNetworkNode node) => _connector.BleConnectSingleNode(node);

        public void AssignConnectedNode(FittingNetworkNode node) => _connector.AssignConnectedNode(node);

        public void BleDirectConnectNode(FittingNetworkNode node) => _connector.BleDirectConnectSingleNode(node);

        public void BleAuthenticate(FittingNetworkNode node) => _connector.BleAuthenticate(node);

        public void BleFindServices(FittingNetworkNode node) => _connector.FindServices(node);

        public void Disconnect(FittingNetworkNode node) => Disconnect(node, false);

        public void Disconnect(FittingNetworkNode node, bool alreadyDisconnected) => _connector.Disconnect(node, alreadyDisconnected);

        public void SubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback) => _connector.SubscribeNotification(side, gattCharacteristic, callback);

        public void SubscribeNotification(Side side, Uuid gattCharacteristic, EventHandler<BleNotificationEventArgs> callback) => SubscribeNotification(side, _connector.GetCharacteristic(gattCharacteristic), callback);

        public void UnsubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback) => _connector.UnsubscribeNotification(side, gattCharacteristic, callback);

        public void UnsubscribeNotification(Side side, Uuid gattCharacteristic, EventHandler<BleNotificationEventArgs> callback) => UnsubscribeNotification(side, _connector.GetCharacteristic(gattCharacteristic), callback);

        public void SubscribeSpecialNotification(Side side, string gattCharacteristicUuid, string gattServiceUuid, EventHandler<BleNotificationEventArgs> callback) =>
            _connector.SubscribeSpecialNotification(side, gattCharacteristicUuid, gattServiceUuid, callback);

        public void UnsubscribeSpecialNotification(Side side, string gattCharacteristicUuid, string gattServiceUuid, EventHandler<BleNotificationEventArgs> callback) =>
            _connector.UnsubscribeSpecialNotification(side, gattCharacteristicUuid, gattServiceUuid, callback);

        public BleAuthenticationToken GetToken(Side side) => _connector.GetToken(side);

        public void SetToken(Side side, BleAuthenticationToken token) => _connector.SetToken(side, token);

        public int GetMaxGattPacketDataLength(Side side) => _connector.GetMaxPacketDataLength(side);

        public bool IsCharacteristicAvailable(Side side, string serviceUuId, string characteristicUuid) => _connector.IsCharacteristicAvailable(side, serviceUuId, characteristicUuid);

        public bool BleBondDevice(FittingNetworkNode fittingNetworkNode) => _connector.PerformBleBonding(fittingNetworkNode);

        public void DetectAndUpdateNode(FittingNetworkNode node, TimeSpan timeout) => DetectAndUpdateNode(node, timeout, null);

        public void DetectAndUpdateNode(FittingNetworkNode node, TimeSpan timeout, Predicate<FittingNetworkNode> predicate) => _connector.DetectAndUpdateNode(node, timeout, predicate);

        #endregion

    }
}
