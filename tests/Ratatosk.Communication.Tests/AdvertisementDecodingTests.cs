using System;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class AdvertisementDecodingTests
    {
        [Fact]
        public void AdvertisementAndScanResponseDecodeIntoNodeFields()
        {
            var advertisement = new byte[] { 0x35, 0x21, 0x43, 0x65, 0x87, 0x09 };
            var scanResponse = new byte[]
            {
                0xA5, 0x02, 0x01, 0x04, 0x03, 0x06, 0x05,
                0x0A, 0x0B, 0x0C, 0x0D, 0x01, 0x00, 0x00, 0x00, 0x02, 0x00, 0x00, 0x00, 0x03, 0x00, 0x00, 0x00
            };

            var data = new GNSpecificManufacturerData(new[] { advertisement, scanResponse }, AdvertisementNodeMode.Normal);

            Assert.Equal("C3.5", data.PlatformName);
            Assert.Equal("1234567890", data.SerialNumber);
            Assert.Equal((byte)1, data.Side);
            Assert.Equal((byte)2, data.Brand);
            Assert.Equal((byte)10, data.DeviceReceiverConfig);
            Assert.Equal((ushort)0x0102, data.ReceiverConfigVersion);
            Assert.Equal((ushort)0x0506, data.PrivateLabel);
            Assert.Equal(0x0D0C0B0Au, data.DeviceIdentifier);
            Assert.Equal(1u, data.OwnNetworkId);
            Assert.Equal(3u, data.LastFittingId);
            Assert.Equal(GNSpecificManufacturerData.DataTypes.Normal23, data.DataType);
        }

        [Fact]
        public void ServiceModeNeedsAFullPackage()
        {
            Assert.Throws<InvalidOperationException>(() => new GNSpecificManufacturerData(new[] { new byte[] { 1, 2 } }, AdvertisementNodeMode.Service));
        }
    
        [Fact]
        public void FittingDataEntriesParseAfterTheServiceHeader()
        {
            var data = new byte[]
            {
                11, 0x16, 0xFE, 0xFE,
                4, (byte)CustomDataType.CompleteDeviceId, 0xAA, 0xBB, 0xCC,
                2, (byte)CustomDataType.ChargingIndication, 0x35
            };

            var fittingData = FittingDataParser.Parse(data);

            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, fittingData.DeviceId);
            Assert.Equal(5, fittingData.BatteryLevel);
            Assert.True(fittingData.IsCharging);

            data[1] = 0xFF;
            Assert.Throws<ArgumentException>(() => FittingDataParser.Parse(data));
        }
    }
}
