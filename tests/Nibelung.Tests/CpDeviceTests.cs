using System;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.GAP;
using Microsoft.Win32;
using Nibelung.CPD;
using Nibelung.CPD.Device;
using Nibelung.CPD.Factory;
using Nibelung.CPD.Internal;
using NoahLinkDongle;
using Xunit;

namespace Nibelung.Tests
{
    public class CpDeviceTests
    {
        private static readonly byte[] DongleAddress = { 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

        private sealed class DongleFactory : IUsbDeviceFactory
        {
            private readonly IDevice _dongle;

            public DongleFactory(IDevice dongle) => _dongle = dongle;

            public IDevice CreateUsbDevice(string devicePath, int index) => _dongle;
        }

        private sealed class LateFirstDiscoverFactory : DefaultCPDNibelungFactory
        {
            public readonly ManualResetEventSlim ReleaseFirstDiscover = new ManualResetEventSlim(false);

            public override ICPDExtender CreateExtender(INibelungAbstractFactory factory, ICPDExenderHost host) => new LateFirstDiscoverExtender(factory, host, ReleaseFirstDiscover);
        }

        private sealed class LateFirstDiscoverExtender : CPDStandardExtender
        {
            private readonly ManualResetEventSlim _release;
            private int _discovers;

            public LateFirstDiscoverExtender(INibelungAbstractFactory factory, ICPDExenderHost host, ManualResetEventSlim release) : base(factory, host) => _release = release;

            public override DiscoverResult Discover(DiscoverConfig discoverConfig)
            {
                DiscoverResult result = base.Discover(discoverConfig);
                if (Interlocked.Increment(ref _discovers) == 1)
                    _release.Wait(TimeSpan.FromSeconds(10));
                return result;
            }
        }

        [Fact]
        public async Task CpDeviceStopsWhileTheMachineSuspendsAndResumesAfter()
        {
            var dongle = new SimulatedDongle(DongleAddress, new byte[256]);
            var enumerated = new EnumeratedDevice(new DongleFactory(dongle), dongle.DevicePath, 0, true);
            using (var cpd = CPDevice.Create(enumerated, new DefaultCPDNibelungFactory()))
            {
                cpd.Initialize();
                Assert.True(cpd.IsInitialized);
                Assert.Equal("01-02-03-04-05-06", cpd.GetLocalBluetoothAddress());
                var disconnected = new TaskCompletionSource<UsbDisconnectReason>(TaskCreationOptions.RunContinuationsAsynchronously);
                cpd.OnUSBDisconnect += (sender, e) => disconnected.TrySetResult(e.Reason);

                SystemEvents.RaisePowerModeChanged(PowerModes.Suspend);
                Assert.False(cpd.IsInitialized);
                Assert.Equal(UsbDisconnectReason.PowerSaveMode, await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(10)));

                SystemEvents.RaisePowerModeChanged(PowerModes.Resume);
                Assert.True(cpd.IsInitialized);
            }
        }

        [Fact]
        public void AScanStoppedByTheUserReportsThatReason()
        {
            var dongle = new SimulatedDongle(DongleAddress, new byte[256]);
            var enumerated = new EnumeratedDevice(new DongleFactory(dongle), dongle.DevicePath, 0, true);
            using (var cpd = CPDevice.Create(enumerated, new DefaultCPDNibelungFactory()))
            {
                cpd.Initialize();
                ScanStatus status = cpd.StartScanning(false);

                cpd.StopScanning();

                Assert.Equal(ScanStopReason.UserStopped, status.WaitForScan());
            }
        }

        [Fact]
        public void AResumedTimedScanKeepsScanningWhenThePausedDiscoveryReturnsLate()
        {
            var dongle = new SimulatedDongle(DongleAddress, new byte[256]);
            var enumerated = new EnumeratedDevice(new DongleFactory(dongle), dongle.DevicePath, 0, true);
            var factory = new LateFirstDiscoverFactory();
            using (var cpd = CPDevice.Create(enumerated, factory))
            {
                cpd.Initialize();
                cpd.StartScanning(false, TimeSpan.FromSeconds(30));
                Assert.True(cpd.PauseScanning());
                cpd.ResumeScanning();

                factory.ReleaseFirstDiscover.Set();
                Thread.Sleep(500); // the paused scan's discovery returns on its pool thread

                Assert.True(cpd.IsScanning);
                cpd.StopScanning();
            }
        }

        [Fact]
        public void AConnectionPolicyMayNotAskForMoreThanTheBaseTime()
        {
            var dongle = new SimulatedDongle(DongleAddress, new byte[256]);
            var enumerated = new EnumeratedDevice(new DongleFactory(dongle), dongle.DevicePath, 0, true);
            using (var cpd = CPDevice.Create(enumerated, new DefaultCPDNibelungFactory()))
            {
                cpd.Initialize(15.0);

                cpd.SetConnectionPolicy(1, 2, 10);
                Assert.Throws<ArgumentException>(() => cpd.SetConnectionPolicy(1, 2, 20));
            }
        }
    }
}
