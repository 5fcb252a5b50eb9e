using System;
using System.Linq;
using System.Threading;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Ratatosk.Communication.Cpd.Ble;
using CyveZo.XPlatform.Ble.Contracts;
using Nibelung.CPD;
using Nibelung.CPD.Device;
using Nibelung.CPD.Factory;
using NoahLinkDongle;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class CpdChannelTests
    {
        private sealed class DongleFactory : IUsbDeviceFactory
        {
            private readonly IDevice _dongle;

            public DongleFactory(IDevice dongle) => _dongle = dongle;

            public IDevice CreateUsbDevice(string devicePath, int index) => _dongle;
        }

        [Fact]
        public void InstrumentIsConnectedReadWrittenAndNotifiesOverTheCpdStack()
        {
            var dongle = new SimulatedDongle(new byte[] { 6, 5, 4, 3, 2, 1 }, new byte[256]);
            dongle.AddService(0xFFF0);
            var handle = dongle.AddCharacteristic(0xFFF1, 0x1A, new byte[] { 1 });
            var enumerated = new EnumeratedDevice(new DongleFactory(dongle), dongle.DevicePath, 0, true);
            using (var cpd = CPDevice.Create(enumerated, new DefaultCPDNibelungFactory()))
            {
                cpd.Initialize();
                var instrument = cpd.CreateBleDevice(new byte[] { 0xC6, 0xA5, 0xA4, 0xA3, 0xA2, 0xA1 }, BleAddressType.RandomDeviceAddress);
                var device = new CpdBleDevice(null, null, instrument, Guid.NewGuid(), null);

                device.Connect(CancellationToken.None).Wait();
                var service = device.DiscoverServices().Result.Single();
                var characteristic = service.DiscoverCharacteristics().Result.Single();

                Assert.Equal(new byte[] { 1 }, characteristic.Read().Result);
                characteristic.Write(new byte[] { 7 }, false).Wait();
                Assert.Equal(new byte[] { 7 }, dongle.GetValue(handle));
                var received = new ManualResetEventSlim();
                characteristic.NotificationReceived += (sender, e) => received.Set();
                characteristic.EnableNotifications().Wait();
                Assert.True(dongle.Notify(handle, new byte[] { 9 }));
                Assert.True(received.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal(new byte[] { 9 }, characteristic.Value);
            }
        }
    }
}
