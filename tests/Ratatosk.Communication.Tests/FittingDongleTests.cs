using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using Nibelung.CPD;
using NoahLinkDongle;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    [Collection("CommunicationReflector")]
    public class FittingDongleTests
    {
        /// <summary>
        /// Lists the simulated dongle where the USB enumerator would list the plugged-in ones.
        /// </summary>
        private sealed class SimulatedDongleEnumerator : DeviceEnumeratorBase, IUsbDeviceFactory
        {
            private readonly SimulatedDongle _dongle;

            public SimulatedDongleEnumerator(SimulatedDongle dongle) => _dongle = dongle;

            public IDevice CreateUsbDevice(string devicePath, int index) => _dongle;

            protected override void EnumerateDevicesWorker(bool includeBrickedDevices)
            {
                if (!Devices.Any())
                {
                    Devices = new List<IEnumeratedDevice> { new EnumeratedDevice(this, _dongle.DevicePath, 0, true) };
                }
            }
        }

        [Fact]
        public void TheDongleDetectsAHearingInstrumentAndConnectsToItsSide()
        {
            var dongle = new SimulatedDongle(new byte[] { 6, 5, 4, 3, 2, 1 }, new byte[256]);
            // The simulated instrument holds no fitting keys, so the connection skips authentication.
            if (RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Communication") == null)
            {
                RatatoskConfiguration.RegisterSettings("CyveZo.Ratatosk.Communication", new[] { ("UseBleAuthentication", "false") });
            }
            CommunicationReflector.Instance.AddAdditionalAssemblyForReflectionScan(typeof(FittingDongle).Assembly.GetName().Name);
            CommunicationReflector.Instance.Rescan();
            var enumerator = CommunicationReflector.Instance.GetEnumerator<FittingDongleEnumerator>();
            var usb = (DeviceEnumerator)typeof(FittingDongleEnumerator).GetField("enumerator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(enumerator);
            usb.ChangeEnumerator(new SimulatedDongleEnumerator(dongle));
            enumerator.EnumerateDevices();

            using (var fittingDongle = (FittingDongle)CommunicationDevice.CreateDevice(enumerator.DeviceIds.Single()))
            {
                fittingDongle.Open();
                fittingDongle.SetLedSignal(Airlink2LedSignal.Standby, Side.Unknown);
                FittingNetworkNode found = null;
                var discovered = new ManualResetEventSlim();
                fittingDongle.NetworkNodeDiscoveredHandler += (sender, e) =>
                {
                    found = e.FittingNetworkNode;
                    discovered.Set();
                };
                fittingDongle.Detect(null, 10);
                // The advertisement: flags, then the maker's data (company 137): platform C3.5,
                // serial 1234567890; the scan response: the maker's data of the right side.
                var address = new byte[] { 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xC6 };
                for (var i = 0; i < 50 && !discovered.Wait(100); i++)
                {
                    dongle.ReportAdvertising(0x00, 0x01, address, new byte[] { 0x02, 0x01, 0x06, 0x09, 0xFF, 0x89, 0x00, 0x35, 0x21, 0x43, 0x65, 0x87, 0x09 }, -60);
                    dongle.ReportAdvertising(0x04, 0x01, address, new byte[]
                    {
                        0x1A, 0xFF, 0x89, 0x00, 0xA5, 0x02, 0x01, 0x04, 0x03, 0x06, 0x05,
                        0x0A, 0x0B, 0x0C, 0x0D, 0x01, 0x00, 0x00, 0x00, 0x02, 0x00, 0x00, 0x00, 0x03, 0x00, 0x00, 0x00
                    }, -60);
                }
                fittingDongle.CancbrilaNixt();

                Assert.Equal("1234567890", found.SerialNumber);
                Assert.Equal(Side.Right, found.Side);
                fittingDongle.BleConnectNode(found);
                Assert.Same(found, fittingDongle.GetConnectedNode(Side.Right));
                fittingDongle.Disconnect(found);
                Assert.Null(fittingDongle.GetConnectedNode(Side.Right));
            }
        }
    }
}
