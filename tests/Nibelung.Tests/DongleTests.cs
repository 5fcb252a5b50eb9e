using System.Linq;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Domain;
using CyveZo.Nibelung.HCI.Manager.Event;
using CyveZo.Nibelung.HCI.Manager.PackageReader;
using CyveZo.Nibelung.NoahLink;
using NoahLinkDongle;
using Xunit;

namespace Nibelung.Tests
{
    public class DongleTests
    {
        private static readonly byte[] DongleAddress = { 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

        [Fact]
        public void AdvertisingReportIsReadFromTheDongleAndDecoded()
        {
            var dongle = new SimulatedDongle(DongleAddress, new byte[0]);
            dongle.ReportAdvertising(0x00, 0x01, new byte[] { 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xC6 },
                                     new byte[] { 0x02, 0x01, 0x06, 0x05, 0x09, 0x48, 0x49, 0x2D, 0x31 }, -60);
            LeAdvertisingReport report = null;
            var reader = new BlePackageReader
            {
                ReadFromDeviceCallback = dongle.Read,
                ProcessHciLeMetaEvent = (subEvent, data, header, info) =>
                {
                    Assert.Equal(HciLeMetaEvent.LeMetaAdvertisingReport, subEvent);
                    report = new EventDataParser(new DataTypeDecoder(), _ => { }).ParseLeAdvertisingReports(data, 1, info).Single();
                },
            };

            reader.ReadAndProcessData();

            Assert.Equal(-60, report.RSSI);
            Assert.Equal(AdvertisingEventType.ADV_IND, report.EventType);
            Assert.Equal("HI-1", report.DataTypes.GetUnconnectedName());
        }

        [Fact]
        public void CommandCompleteOfAnHciCommandIsReadAsAnEvent()
        {
            var dongle = new SimulatedDongle(DongleAddress, new byte[0]);
            dongle.Write(0x01, 0x09, 0x10, 0x00); // Read BD_ADDR
            byte[] parameters = null;
            var reader = new BlePackageReader
            {
                ReadFromDeviceCallback = dongle.Read,
                ProcessHciEvent = (code, data, header, info) => { Assert.Equal(HciEvent.CommandComplete, code); parameters = data; },
            };

            reader.ReadAndProcessData();

            var response = CyveZo.Nibelung.Communication.Base.HCI.Response.ReadBDAddrResponse.CreateFromData(parameters, 3, null);
            Assert.True(response.IsSuccess);
            Assert.Equal(DongleAddress.Reverse(), response.BdAddr.ToByteArray());
        }

        [Fact]
        public void FlashIsReadInPagesOfTheDongleProtocol()
        {
            var flash = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            var dongle = new SimulatedDongle(DongleAddress, flash);

            var read = new AirLinkProtocol(dongle).ReadFlash(0x0010, 120);

            Assert.Equal(flash.Skip(0x10).Take(120), read);
            Assert.Equal(new[] { 55, 55, 10 }, dongle.Written.Select(w => (int)w[4]));
        }
    }
}
