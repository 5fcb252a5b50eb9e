using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer.CommunicationService;
using CyveZo.Fuse.DeviceAccessLayer.Interfaces;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Helpers;
using Xunit;

namespace Fuse.Devices.Tests
{
    /// <summary>
    /// 223's accessory update controller and finder. Its Ratatosk accessory service watches USB through WMI
    /// (353's device-change handler, System.Management), which runs only on Windows, so the service is followed
    /// through the code and the accessories on USB are the fake below: a programmer and Ratatosk's simulated device.
    /// </summary>
    public class AccessoryUpdateTests
    {
        private sealed class UsbAccessories : IRatatoskAccessoryService
        {
            public readonly List<FirmwareUpdatePackage> Packages = new List<FirmwareUpdatePackage>();
            public Version Firmware = new Version(1, 0);
            public Exception Failure;

            public event EventHandler DeviceArrived;
            public event EventHandler<EventArgs<string>> DeviceRemoved;
            public event EventHandler<EventArgs<Exception>> UpdateComplete;
            public event EventHandler<EventArgs<int>> UpdateProgress;

            public ICollection<CommunicationDeviceId> ConnectedDevices { get; } = new List<CommunicationDeviceId>
            {
                new CommunicationDeviceId("NOAHlink"), new CommunicationDeviceId("SimulatedCommunicationDevice")
            };

            public void ActivateSingleDevice() { }
            public List<FirmwareUpdatePackage> GetAllUpgradePackages(CommunicationDeviceId deviceId) => Packages.ToList();
            public FirmwareUpdatePackage GetUpgradePackage(CommunicationDeviceId deviceId, FirmwareUpdateType updateType) =>
                Packages.FirstOrDefault(p => p.FirmwareUpdateType == updateType);
            public void AddUpdateLocation(string path) { }
            public Version GetDeviceVersion(CommunicationDeviceId deviceId) => Firmware;
            public Version GetAvailableUpdateVersion(CommunicationDeviceId device) => GetUpgradePackage(device, FirmwareUpdateType.FirmwareUpdate)?.Version;
            public string GetDeviceSerialNumber(CommunicationDeviceId deviceId) => "2001000001";
            public void Dispose() { }

            public void Update(CommunicationDeviceId device, bool fullUpdate, bool skipCalibration)
            {
                UpdateProgress?.Invoke(this, new EventArgs<int>(100));
                if (Failure == null)
                {
                    Firmware = GetAvailableUpdateVersion(device);
                }
                UpdateComplete?.Invoke(this, new EventArgs<Exception>(Failure));
            }
        }

        [Fact]
        public void TheAccessoryIsUpdatedToTheNewerFirmwareAndFurtherActionIsBlockedOnlyAfterASuccess()
        {
            var usb = new UsbAccessories();
            usb.Packages.Add(new FirmwareUpdatePackage { Version = new Version(1, 2), FirmwareUpdateType = FirmwareUpdateType.FirmwareUpdate });
            var controller = new AccessoryUpdateController(usb);

            // The programmer is no accessory: the one accessory is the simulated device, with a newer firmware to get.
            Assert.Equal(1, controller.GetConnectedDeviceCount());
            Assert.Equal("SimulatedCommunicationDevice", controller.AccessoryName);
            Assert.Equal("2001000001", controller.AccessorySerialNumber);
            Assert.Equal(AccessoryUpdateState.UpdateAvailable, controller.GetUpdateState());

            // A failed update leaves the controller usable.
            Exception completed = null;
            controller.UpdateComplete += (sender, e) => completed = e.Value;
            usb.Failure = new InvalidOperationException("write failed");
            controller.Update(false);
            Assert.Same(usb.Failure, completed);
            Assert.False(controller.IsUpdating);
            Assert.False(controller.BlockAllAction);

            usb.Failure = null;
            completed = new TimeoutException();
            controller.Update(false);
            Assert.Null(completed);
            Assert.Equal(new Version(1, 2), usb.Firmware);
            Assert.False(controller.IsUpdating);
            Assert.True(controller.BlockAllAction);
        }

        [Fact]
        public void AnUpdateIsWrittenOnTheAccessoryAsTheServiceWritesItAndOnlyARepairMendsAnInterruptedOne()
        {
            // 223's service can't be built here (353's USB watch, WMI), so its DoUpgrade's call to 341's helper is made
            // as it makes it, with the events it subscribes to; the accessory behind the helper is the simulated one.
            var folder = Directory.CreateTempSubdirectory("fwu").FullName;
            var device = new CommunicationDeviceId("Accessory" + Guid.NewGuid().ToString("N"), "1", "USB#" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(Path.Combine(folder, "update.fwu"), $"<FirmwareUpdatePackage Device=\"{device.DeviceName}\" Version=\"1.2\" Type=\"FirmwareUpdate\" />");
            File.WriteAllText(Path.Combine(folder, "repair.fwu"), $"<FirmwareUpdatePackage Device=\"{device.DeviceName}\" Version=\"2.0\" Type=\"Repair\" />");
            FirmwareUpdateHelper.AddUpdateLocation(folder);
            var packages = FirmwareUpdateHelper.GetUpdateInformation(device).ToList();
            var update = packages.Single(p => p.FirmwareUpdateType == FirmwareUpdateType.FirmwareUpdate);
            var repair = packages.Single(p => p.FirmwareUpdateType == FirmwareUpdateType.Repair);
            var progress = new List<int>();
            var unplugAt = 101;
            Exception completed = null;
            EventHandler<UpdateProgressEventArgs> onProgress = (sender, e) =>
            {
                progress.Add(e.Percentage);
                if (e.Percentage >= unplugAt)
                {
                    throw new IOException("unplugged");
                }
            };
            EventHandler<UpdateCompletedEventArgs> onCompleted = (sender, e) => completed = e.Error;
            FirmwareUpdateHelper.UpdateProgressHandler += onProgress;
            FirmwareUpdateHelper.UpdateCompletedHandler += onCompleted;
            try
            {
                FirmwareUpdateHelper.Update(update, device, false, true);
                Assert.Null(completed);
                Assert.Equal(new Version(1, 2), FirmwareUpdateHelper.GetAccessoryDeviceVersion(device).Version);
                var written = progress.ToList();

                // Unplugged halfway through: the accessory is left corrupt and takes only a full update.
                unplugAt = 50;
                FirmwareUpdateHelper.Update(repair, device, true, true);
                Assert.IsType<IOException>(completed);
                Assert.True(FirmwareUpdateHelper.GetAccessoryDeviceVersion(device).IsDeviceCorrupted);
                unplugAt = 101;
                FirmwareUpdateHelper.Update(update, device, false, true);
                Assert.IsType<InvalidOperationException>(completed);
                progress.Clear();
                FirmwareUpdateHelper.Update(repair, device, true, true);
                Assert.Null(completed);
                Assert.Equal(new Version(2, 0), FirmwareUpdateHelper.GetAccessoryDeviceVersion(device).Version);

                // The progress is the accessory's blocks as they are written, and a full update writes more of them.
                Assert.True(progress.Count > written.Count);
                Assert.All(new[] { written, progress }, p => Assert.Equal(p.OrderBy(v => v).Distinct(), p));
                Assert.All(new[] { written, progress }, p => Assert.Equal(100, p.Last()));
            }
            finally
            {
                FirmwareUpdateHelper.UpdateProgressHandler -= onProgress;
                FirmwareUpdateHelper.UpdateCompletedHandler -= onCompleted;
                Directory.Delete(folder, true);
            }
        }
    }
}
