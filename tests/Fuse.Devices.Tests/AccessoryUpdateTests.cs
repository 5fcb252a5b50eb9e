using System;
using System.Collections.Generic;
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
        public void AnAccessoryOnTheAvailableFirmwareIsNotTooNew()
        {
            var usb = new UsbAccessories { Firmware = new Version(1, 2) };
            usb.Packages.Add(new FirmwareUpdatePackage { Version = new Version(1, 2), FirmwareUpdateType = FirmwareUpdateType.FirmwareUpdate });
            var controller = new AccessoryUpdateController(usb);

            Assert.False(controller.IsDeviceTooNew());
            Assert.NotEqual(AccessoryUpdateState.TooNew, controller.GetUpdateState());
        }

        [Fact]
        public void APackageForAnotherAccessoryIsNotWrittenAndItsRefusalEndsTheUpdate()
        {
            // 223's service can't be built here (353's USB watch, WMI), so its DoUpgrade's call to 341's helper is made
            // as it makes it, with the completion it subscribes to, which ends the service's update.
            var device = new CommunicationDeviceId("Accessory", "1", "USB#" + Guid.NewGuid().ToString("N"));
            Exception completed = null;
            EventHandler<UpdateCompletedEventArgs> onCompleted = (sender, e) => completed = e.Error;
            FirmwareUpdateHelper.UpdateCompletedHandler += onCompleted;
            FirmwareUpdateHelper.Update(new FirmwareUpdatePackage { DeviceName = "Other", Version = new Version(1, 2) }, device, false, true);
            FirmwareUpdateHelper.UpdateCompletedHandler -= onCompleted;

            Assert.IsType<InvalidOperationException>(completed);
            Assert.NotEqual(new Version(1, 2), FirmwareUpdateHelper.GetAccessoryDeviceVersion(device).Version);
        }
    }
}
