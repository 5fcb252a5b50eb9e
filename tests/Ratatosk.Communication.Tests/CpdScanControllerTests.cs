using System;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Ratatosk.Communication.Advertisement;
using CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations;
using Nibelung.CPD;
using Nibelung.CPD.Factory;
using NoahLinkDongle;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class CpdScanControllerTests
    {
        private sealed class DongleFactory : IUsbDeviceFactory
        {
            private readonly IDevice _dongle;

            public DongleFactory(IDevice dongle) => _dongle = dongle;

            public IDevice CreateUsbDevice(string devicePath, int index) => _dongle;
        }

        [Fact]
        public void TheDongleScansFromTheLastResumeUntilTheFirstSuspend()
        {
            var dongle = new SimulatedDongle(new byte[] { 6, 5, 4, 3, 2, 1 }, new byte[256]);
            using var cpd = CPDevice.Create(new EnumeratedDevice(new DongleFactory(dongle), dongle.DevicePath, 0, true), new DefaultCPDNibelungFactory());
            cpd.Initialize();
            var parameters = new ScanParameters(true, false, TimeSpan.FromSeconds(30), TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(60), TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(5));
            using var controller = new CpdScanController(cpd, parameters);

            controller.RequestResumeScan().Wait();
            Assert.True(cpd.IsScanning);

            controller.SuspendScan().Wait();
            controller.SuspendScan().Wait();
            Assert.False(cpd.IsScanning);
            controller.RequestResumeScan().Wait();
            Assert.False(cpd.IsScanning);
            controller.RequestResumeScan().Wait();
            Assert.True(cpd.IsScanning);
            controller.SuspendScan().Wait();
        }
    }
}
