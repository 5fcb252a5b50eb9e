using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Ratatosk.Communication.Cpd.Ble;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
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
            using (var manager = new CpdBleManager(CPDevice.Create(enumerated, new DefaultCPDNibelungFactory()), null, null))
            {
                var found = new ManualResetEventSlim();
                manager.DeviceUpdate += (sender, e) => found.Set();
                manager.StartScanning(TimeSpan.FromSeconds(10), ScanType.Passive).Wait();
                for (var i = 0; i < 50 && !found.Wait(100); i++)
                {
                    dongle.ReportAdvertising(0x00, 0x01, new byte[] { 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xC6 },
                                             new byte[] { 0x02, 0x01, 0x06, 0x05, 0x09, 0x48, 0x49, 0x2D, 0x31 }, -60);
                }
                manager.StopScanning().Wait();
                var device = manager.FoundDevices.Single();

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

        [Fact]
        public void ScanForTheFittingServiceFindsAnInstrumentListingItAsIncomplete()
        {
            var dongle = new SimulatedDongle(new byte[] { 6, 5, 4, 3, 2, 1 }, new byte[256]);
            var enumerated = new EnumeratedDevice(new DongleFactory(dongle), dongle.DevicePath, 0, true);
            using (var manager = new CpdBleManager(CPDevice.Create(enumerated, new DefaultCPDNibelungFactory()), null, null))
            {
                var found = new ManualResetEventSlim();
                manager.DeviceUpdate += (sender, e) => found.Set();
                manager.StartScanning(TimeSpan.FromSeconds(10), ScanType.Passive, Uuid.Parse("A53062B9-7DFD-446C-BCA5-1E13269560BD")).Wait();
                for (var i = 0; i < 20 && !found.Wait(100); i++)
                {
                    // Flags, then the fitting service in an incomplete list of 128-bit services.
                    dongle.ReportAdvertising(0x00, 0x01, new byte[] { 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xC6 },
                                             new byte[] { 0x02, 0x01, 0x06, 0x11, 0x06, 0xBD, 0x60, 0x95, 0x26, 0x13, 0x1E, 0xA5, 0xBC, 0x6C, 0x44, 0xFD, 0x7D, 0xB9, 0x62, 0x30, 0xA5 }, -60);
                }
                manager.StopScanning().Wait();

                Assert.Single(manager.FoundDevices);
            }
        }

        [Fact]
        public void AScanStateHandlerThatThrowsDoesNotKeepTheEventFromTheHandlersAfterIt()
        {
            var dongle = new SimulatedDongle(new byte[] { 6, 5, 4, 3, 2, 1 }, new byte[256]);
            var enumerated = new EnumeratedDevice(new DongleFactory(dongle), dongle.DevicePath, 0, true);
            using (var manager = new CpdBleManager(CPDevice.Create(enumerated, new DefaultCPDNibelungFactory()), null, null))
            {
                var states = new List<ScanState>();
                manager.ScanStateChanged += (sender, e) => throw new InvalidOperationException("first handler");
                manager.ScanStateChanged += (sender, e) => states.Add(e.State);

                Assert.Throws<AggregateException>(() => manager.StartScanning(TimeSpan.FromSeconds(10), ScanType.Passive).Wait());

                Assert.Equal(new[] { ScanState.Scanning }, states);
            }
        }
    }
}
