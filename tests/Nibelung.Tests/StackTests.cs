using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.GAP;
using CyveZo.Nibelung.GAP.Domain;
using NoahLinkDongle;
using Xunit;

namespace Nibelung.Tests
{
    public class StackTests
    {
        private static readonly byte[] DongleAddress = { 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

        [Fact]
        public void OptionsWithATimeoutBelowOneSecondArePrinted()
        {
            var options = new NibelungOptionsBuilder().WithAttCommandResponseTimeout(TimeSpan.FromMilliseconds(250)).Build();

            Assert.Contains("AttCommandResponseTimeout : (250ms)", options.ToString());
        }

        [Fact]
        public void DiscoverReportsTheAdvertisingDevice()
        {
            var dongle = new SimulatedDongle(DongleAddress, new byte[256]);
            using (var factory = (NibelungAbstractFactory)NibelungAbstractFactory.Create(dongle, false))
            {
                factory.Start();
                Assert.True(factory.Controller.ConnectAndInitialize());
                Assert.True(factory.Controller.IsValidBluetoothAddress());
                var config = new DiscoverConfig { LeScanInterval = 0x10, LeScanWindow = 0x10, Timeout = TimeSpan.FromSeconds(5), ScanRunningEvent = new ManualResetEvent(false),
                                                  EventFilter = AdvertingEventTypeFilters.ConnectableUndirectedAdvertising, OnDeviceFoundCallback = report => true };
                var advertiser = Task.Run(() =>
                {
                    config.ScanRunningEvent.WaitOne(TimeSpan.FromSeconds(5));
                    dongle.ReportAdvertising(0x00, 0x01, new byte[] { 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xC6 },
                                             new byte[] { 0x02, 0x01, 0x06, 0x05, 0x09, 0x48, 0x49, 0x2D, 0x31 }, -60);
                });

                var result = factory.GapLayer.Discover(config);
                advertiser.Wait();

                Assert.False(result.ScanTimeout);
                var found = (LeAdvertisingReport)result.BleReports.Single();
                Assert.Equal("HI-1", found.DataTypes.GetUnconnectedName());
                Assert.Equal(-60, found.RSSI);
                Assert.Equal(AdvertisingEventType.ADV_IND, found.EventType);
            }
        }

        [Fact]
        public void AdvertisingDataIsSentInOrderAndPaddedTo31Bytes()
        {
            var dongle = new SimulatedDongle(DongleAddress, new byte[256]);
            using (var factory = (NibelungAbstractFactory)NibelungAbstractFactory.Create(dongle, false))
            {
                factory.Start();
                Assert.True(factory.Controller.ConnectAndInitialize());

                var data = new byte[] { 0x02, 0x01, 0x06, 0x03, 0x09, 0x48, 0x49 };
                Assert.True(factory.Controller.Hci.LeSetAdvertisingData((byte)data.Length, data).IsSuccess);

                var command = dongle.Written.Last(w => w.Length > 3 && w[0] == 0x01 && w[1] == 0x08 && w[2] == 0x20);
                Assert.Equal(new byte[] { (byte)data.Length }.Concat(data).Concat(new byte[31 - data.Length]), command.Skip(4));
            }
        }
    }
}
