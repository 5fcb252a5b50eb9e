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
            Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11 }, instrument.Pram[0x40..0x44]);
            Assert.Equal(new byte[] { 0x88, 0x77, 0x66, 0x55 }, instrument.Pram[0x54..0x58]);
            Assert.Equal(new[] { 0x10, 0x14 }, instrument.WriteAddresses);
        }

        /// <summary>
        /// A LoLa-enabled instrument over BLE with a 4 KB PRAM of 32-bit words, one address a word,
        /// that takes at most 16 bytes a direct-access command.
        /// </summary>
        private sealed class LolaInstrument : BluetoothCommunicationDevice
        {
            private readonly MemoryInfo _pramInfo = new MemoryInfo(SpaceMarker.Pram, MemoryInfo.LolaMemoryProtocol.None, 4, 1, 4, 0, 16, 16, 4096);

            public LolaInstrument()
            {
                Enumerator = new Coyote4Chip.NoEnumerator();
                CommunicationDeviceId = new CommunicationDeviceId("LolaInstrument");
            }

            public byte[] Pram { get; } = new byte[4096];
            public List<int> WriteAddresses { get; } = new List<int>();

            internal override byte[] DirectAccessRead(Side side, SpaceMarker space, int address, int length) =>
                Pram[(address * _pramInfo.AddressDepth)..(address * _pramInfo.AddressDepth + length)];

            internal override void DirectAccessWrite(Side side, SpaceMarker space, int address, byte[] data)
            {
                WriteAddresses.Add(address);
                data.CopyTo(Pram, address * _pramInfo.AddressDepth);
            }

            internal override LolaState GetLolaState(Side side) => LolaState.Enabled;
            internal override MemoryInfo GetLolaMemoryInfo(Side side, SpaceMarker spaceMarker) => spaceMarker == SpaceMarker.Pram ? _pramInfo : null;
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
        }
    }
}
