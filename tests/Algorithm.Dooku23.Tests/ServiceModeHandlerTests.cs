using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Hybrid.Dooku3.Controls.Shared;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    [Collection("Ratatosk communication settings")]
    public class ServiceModeHandlerTests
    {
        [Fact]
        public void CertificateGoesOutInEvenPacketsAndOnlyTheLastAwaitsTheStatus()
        {
            LowBatHandlerTests.RegisterStrategyAssemblies();

            var instrument = new ServiceModeInstrument();
            var certificate = Enumerable.Range(0, 50).Select(i => (byte)i).ToArray();

            using (var channel = Channel.CreateChannel(instrument, Side.Left))
            {
                channel.Platform = new C7Platform();
                new ServiceModeHandler().WriteTheCertificate(channel, certificate);
            }

            // The certificate goes out as a chunk: its length and address (6 bytes), then the data;
            // an MTU of 21 is rounded down to 20 bytes a packet.
            Assert.Equal(new[] { 20, 20, 16 }, instrument.Packets.Select(p => p.Length));
            var sent = instrument.Packets.SelectMany(p => p).ToArray();
            Assert.Equal(new byte[] { 54, 0, 0, 0, 0, 0 }, sent.Take(6));
            Assert.Equal(certificate, sent.Skip(6));
            Assert.Equal(new byte[] { 0x20, 0, 1, 0 }, instrument.Awaited);
        }
    }

    /// <summary>An instrument in service mode, reached over BLE.</summary>
    public sealed class ServiceModeInstrument : SimulatedCommunicationDevice
    {
        public List<byte[]> Packets { get; } = new List<byte[]>();

        public byte[] Awaited { get; set; }

        public override Protocols CurrentProtocol => Protocols.Ble;
    }

    [ImplementsCommunicationStrategy(typeof(ServiceModeInstrument), typeof(C7Platform), Protocols.Ble)]
    public sealed class ServiceModeInstrumentGattStrategy : GattCharacteristicStrategy
    {
        private readonly ServiceModeInstrument instrument;

        public ServiceModeInstrumentGattStrategy(CommunicationDevice device, Platform platform) { instrument = (ServiceModeInstrument)device; }

        public override int GetMaxPacketDataLength(Side side) => 21;

        public override void Write(Side side, string gattCharacteristic, byte[] value)
        {
            Assert.Equal(HdiServiceCharacteristics.HdiCertificateWrite, gattCharacteristic);
            instrument.Packets.Add(value);
        }

        public override void WriteAndAwaitResult(Side side, string gattCharacteristic, byte[] value, string notifyCharacteristic, byte[] expectedValue, int timeout)
        {
            Write(side, gattCharacteristic, value);
            Assert.Equal(HdiServiceCharacteristics.HdiNotify, notifyCharacteristic);
            instrument.Awaited = expectedValue;
        }

        public override byte[] Read(Side side, string gattCharacteristic) => throw new NotSupportedException();
        public override void WriteWithoutResponse(Side side, string gattCharacteristic, byte[] value) => throw new NotSupportedException();
        public override void WriteAndAwaitResult(Side side, string gattCharacteristic, byte[] value, byte[] expectedValue) => throw new NotSupportedException();
        public override void WriteAndAwaitResult(Side side, string gattCharacteristic, byte[] value, byte[] expectedValue, int timeout) => throw new NotSupportedException();
        public override void SubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback) => throw new NotSupportedException();
        public override void UnsubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback) => throw new NotSupportedException();
        public override void WriteLargeBuffer(Side side, short command, byte[] data) => throw new NotSupportedException();
        public override void WriteLargeBuffer(Side side, short command, byte[] data, bool waitForNotification) => throw new NotSupportedException();
        public override void WriteLargeBuffer(Side side, short command, short[] data, bool waitForNotification) => throw new NotSupportedException();
        public override void WriteLargeBuffer(Side side, short command, int[] data, bool waitForNotification) => throw new NotSupportedException();
        public override BleAuthenticationToken GetAuthenticationToken(Side side) => throw new NotSupportedException();
    }
}
