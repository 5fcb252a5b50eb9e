using System;
using System.Collections.Generic;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Platforms;
using Xunit;

namespace Ratatosk.Platforms.Tests
{
    public class BleRamStrategyTests
    {
        static BleRamStrategyTests() => OsEventTests.RegisterStrategyAssemblies();

        [Fact]
        public void PramWrittenOverLolaLandsAtTheWordAddressesAndReadsBack()
        {
            var instrument = new LolaInstrument();
            using var channel = Channel.CreateChannel(instrument, Side.Left);
            channel.Platform = new Coyote5Platform();

            var words = new[] { 0x11223344, 2, 3, 4, 5, 0x55667788 };
            channel.Write("Pram", 0x10, words);
            var read = new int[6];
            channel.Read("Pram", 0x10, read);

            Assert.Equal(words, read);
            Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11 }, instrument.Memory[SpaceMarker.Pram][0x40..0x44]);
            Assert.Equal(new byte[] { 0x88, 0x77, 0x66, 0x55 }, instrument.Memory[SpaceMarker.Pram][0x54..0x58]);
            Assert.Equal(new[] { 0x10, 0x14 }, instrument.WriteAddresses);
        }

        [Fact]
        public void PramWithTwoByteWordsReadsBackOneWordAnInt()
        {
            var instrument = new LolaInstrument(pramAddressDepth: 2);
            using var channel = Channel.CreateChannel(instrument, Side.Left);
            channel.Platform = new Coyote5Platform();

            var words = new[] { 0x1122, 2, 3 };
            channel.Write("Pram", 0x10, words);
            var read = new int[4];
            channel.Read("Pram", 0x10, read, 1, 3);

            Assert.Equal(new[] { 0, 0x1122, 2, 3 }, read);
        }

        [Fact]
        public void NvramWriteAcrossAPageContinuesAtTheNextPage()
        {
            var instrument = new LolaInstrument();
            using var channel = Channel.CreateChannel(instrument, Side.Left);
            channel.Platform = new Coyote5Platform();

            var data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            channel.Write("Nvram", 12, data);

            Assert.Equal(new[] { 12, 16 }, instrument.WriteAddresses);
            Assert.Equal(data, instrument.Memory[SpaceMarker.Nvram][12..22]);
        }

        /// <summary>
        /// A LoLa-enabled instrument over BLE with a 4 KB PRAM of 32-bit words, one address a word,
        /// and a paged NVRAM of 16-byte pages, byte-addressed in 16-bit words; each takes at most 16
        /// bytes a direct-access command.
        /// </summary>
        private sealed class LolaInstrument : BluetoothCommunicationDevice, IBluetoothLowEnergyDevice
        {
            private readonly Dictionary<SpaceMarker, MemoryInfo> _info;

            public LolaInstrument(byte pramAddressDepth = 4)
            {
                _info = new Dictionary<SpaceMarker, MemoryInfo>
                {
                    [SpaceMarker.Pram] = new MemoryInfo(SpaceMarker.Pram, MemoryInfo.LolaMemoryProtocol.None, pramAddressDepth, 1, pramAddressDepth, 0, 16, 16, 4096),
                    [SpaceMarker.Nvram] = new MemoryInfo(SpaceMarker.Nvram, MemoryInfo.LolaMemoryProtocol.LolaPaged, 1, 2, 2, 16, 16, 16, 4096),
                };
                Enumerator = new Coyote4Chip.NoEnumerator();
                CommunicationDeviceId = new CommunicationDeviceId("LolaInstrument");
            }

            public Dictionary<SpaceMarker, byte[]> Memory { get; } = new Dictionary<SpaceMarker, byte[]> { [SpaceMarker.Pram] = new byte[4096], [SpaceMarker.Nvram] = new byte[4096] };
            public List<int> WriteAddresses { get; } = new List<int>();

            internal override byte[] DirectAccessRead(Side side, SpaceMarker space, int address, int length) =>
                Memory[space][(address * _info[space].AddressDepth)..(address * _info[space].AddressDepth + length)];

            internal override void DirectAccessWrite(Side side, SpaceMarker space, int address, byte[] data)
            {
                WriteAddresses.Add(address);
                data.CopyTo(Memory[space], address * _info[space].AddressDepth);
            }

            internal override LolaState GetLolaState(Side side) => LolaState.Enabled;
            internal override MemoryInfo GetLolaMemoryInfo(Side side, SpaceMarker spaceMarker) => _info.GetValueOrDefault(spaceMarker);
            internal override bool IsLolaBootEnabled(Side side) => true;
            internal override void LolaBoot(Side side, BootType bootType) { }
            public override byte[] GetDeviceId(Side side) => new byte[6];
            public override void InitializeLola(Side side) { }
            public override void UploadLolaCertificate(Side side, byte[] certificate) { }
            public override void SendRptCommand(Side side, byte[] data) { }
            public override LolaInfo GetLolaInfo(Side side) => throw new NotSupportedException();
            public override LolaProtocolInfo GetLolaProtocolInfo(Side side) => throw new NotSupportedException();
            public override byte[] ReadLolaInfo(Side side, LolaInfoKind kind) => throw new NotSupportedException();
            public override int MaxReceiveBytes => 244;
            public override int MaxSendBytes => 244;
            public override Protocols CurrentProtocol => Protocols.Ble;
            public override void Open() { }
            public override void Close() { }
            public override FittingNodeDiscoverer CreateDiscoverer() => throw new NotSupportedException();

            // The BLE transport of a program's BLE device, which its platform detectors require; the
            // memory jobs here go over LoLa only.
            event EventHandler<FittingNetworkNodeConnectionEstablishedEventArgs> IBluetoothLowEnergyDevice.OnConnectionEstablished { add { } remove { } }
            event EventHandler<FittingNetworkNodeConnectionLostEventArgs> IBluetoothLowEnergyDevice.OnConnectionLost { add { } remove { } }
            FittingNetworkNode IBluetoothLowEnergyDevice.GetConnectedNode(Side side) => null;
            void IBluetoothLowEnergyDevice.GattSend(string name, byte[] data, params FittingNetworkNode[] nodes) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.GattSendAndWait(string send, byte[] data, string wait, byte[] result, params FittingNetworkNode[] nodes) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.MonauralGattSend(Side side, string name, byte[] data) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.MonauralGattSend(Side side, CyveZo.XPlatform.Ble.Contracts.Uuid uuid, byte[] data) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.MonauralGattSendWithoutResponse(Side side, string name, byte[] data) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.MonauralGattSendAndWait(Side side, string send, byte[] data, string wait, byte[] result) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.MonauralGattSendAndWait(Side side, string send, byte[] data, string wait, byte[] result, int timeOut) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.MonauralGattSendAndWait(Side side, CyveZo.XPlatform.Ble.Contracts.Uuid send, byte[] data, CyveZo.XPlatform.Ble.Contracts.Uuid wait, byte[] result, int timeOut) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.GattReceive(string name, byte[] data, FittingNetworkNode node) => throw new NotSupportedException();
            byte[] IBluetoothLowEnergyDevice.GattReceive(string name, FittingNetworkNode node) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.MonuaralGattReceive(Side side, string name, byte[] data) => throw new NotSupportedException();
            byte[] IBluetoothLowEnergyDevice.MonuaralGattReceive(Side side, string name) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.GattAwaitNotification(string name, byte[] expected, int timeOut, params FittingNetworkNode[] nodes) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.MonauralGattAwaitNotification(Side side, string name, byte[] expected, int timeOut) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.Connect(FittingNetworkNode node) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.BleConnectNode(FittingNetworkNode node) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.AssignConnectedNode(FittingNetworkNode node) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.BleDirectConnectNode(FittingNetworkNode node) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.BleAuthenticate(FittingNetworkNode node) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.BleFindServices(FittingNetworkNode node) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.Disconnect(FittingNetworkNode node) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.SubscribeNotification(Side side, string name, EventHandler<BleNotificationEventArgs> callback) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.SubscribeNotification(Side side, CyveZo.XPlatform.Ble.Contracts.Uuid uuid, EventHandler<BleNotificationEventArgs> callback) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.UnsubscribeNotification(Side side, string name, EventHandler<BleNotificationEventArgs> callback) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.UnsubscribeNotification(Side side, CyveZo.XPlatform.Ble.Contracts.Uuid uuid, EventHandler<BleNotificationEventArgs> callback) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.SubscribeSpecialNotification(Side side, string uuid, string service, EventHandler<BleNotificationEventArgs> callback) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.UnsubscribeSpecialNotification(Side side, string uuid, string service, EventHandler<BleNotificationEventArgs> callback) => throw new NotSupportedException();
            BleAuthenticationToken IBluetoothLowEnergyDevice.GetToken(Side side) => throw new NotSupportedException();
            void IBluetoothLowEnergyDevice.SetToken(Side side, BleAuthenticationToken token) => throw new NotSupportedException();
            int IBluetoothLowEnergyDevice.GetMaxGattPacketDataLength(Side side) => 244;
            bool IBluetoothLowEnergyDevice.IsCharacteristicAvailable(Side side, string service, string characteristic) => false;
            bool IBluetoothLowEnergyDevice.BleBondDevice(FittingNetworkNode node) => throw new NotSupportedException();
        }
    }
}
