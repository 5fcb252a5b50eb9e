using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Helpers;
using CyveZo.XPlatform.BleIdentifier;
using DRANOZA.Fitting.DeviceAccess;
using DRANOZA.Fitting.DeviceAccess.DeviceCommunicators;
using DRANOZA.Rfu.Service.Client;
using Nibelung.CPD;
using NoahLinkDongle;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Implementations;
using DRANOZA.Updates.FW.Services;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Interfaces;
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Interfaces;
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

// Ratatosk runs every fitting session's detection on one scheduler, so tests that detect
// must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRANOZA.Tests
{
    /// <summary>
    /// The accessory firmware back end as the web host registers it.
    /// </summary>
    public class AccessoryUpdateManagerTests
    {
        /// <summary>
        /// The services as the web host's InitializeWebServices registers them (132; it needs WPF's
        /// Application and Unity, so its calls are made here as it makes them), the USB monitor (WMI)
        /// replaced by the given plug events.
        /// </summary>
        internal static IServiceCollection Register(IServiceCollection services, IConfiguration configuration, PlugEvents plugEvents = null)
        {
            return services.AddLogging().AddSingleton(configuration).RegisterRfuServiceClient(options => options.ServiceAsSingleton = true)
                .RegisterUpdatesFWServices(configuration, options => options.ServiceAsSingleton = true)
                .UseDeviceAccess(options => options.ServiceAsSingleton = true).AddSingleton<ICommunicationDeviceMonitor>(plugEvents ?? new PlugEvents());
        }

        private static ServiceProvider Services(PlugEvents plugEvents = null)
        {
            return Register(new ServiceCollection(), new ConfigurationBuilder().Build(), plugEvents).BuildServiceProvider();
        }

        /// <summary>
        /// The plug and unplug events the USB monitor raises, and the devices plugged in.
        /// </summary>
        internal sealed class PlugEvents : ICommunicationDeviceMonitor
        {
            private readonly ConcurrentDictionary<string, bool> _Plugged = new ConcurrentDictionary<string, bool>();
            public event Action<string> CommunicationDeviceRemoved;
            public event Action<string> CommunicationDeviceAdded;

            public void Plug(string name)
            {
                _Plugged[name] = true;
                CommunicationDeviceAdded?.Invoke(name);
            }

            public void Unplug(string name)
            {
                _Plugged.TryRemove(name, out _);
                CommunicationDeviceRemoved?.Invoke(name);
            }

            public Task Initialize() => Task.CompletedTask;
            public bool IsCommunicationDeviceConnected(string communicationDeviceName) => _Plugged.ContainsKey(communicationDeviceName);
            public void Dispose() { }
        }

        /// <summary>
        /// Lists the simulated dongle where the USB enumerator would list the plugged-in ones.
        /// </summary>
        private sealed class SimulatedDongleEnumerator : DeviceEnumeratorBase, IUsbDeviceFactory
        {
            private readonly SimulatedDongle _Dongle = new SimulatedDongle(new byte[] { 6, 5, 4, 3, 2, 1 }, new byte[256]);

            public SimulatedDongle Dongle => _Dongle;

            public IDevice CreateUsbDevice(string devicePath, int index) => _Dongle;

            protected override void EnumerateDevicesWorker(bool includeBrickedDevices)
            {
                Devices = new List<IEnumeratedDevice> { new EnumeratedDevice(this, _Dongle.DevicePath, 0, true) };
            }
        }

        /// <summary>
        /// The USB enumerator the reflector's dongle enumerator lists from, made to list the given one.
        /// </summary>
        private static DeviceEnumerator DongleUsb(SimulatedDongleEnumerator enumerator)
        {
            CommunicationReflector.Instance.AddAdditionalAssemblyForReflectionScan(typeof(FittingDongle).Assembly.GetName().Name);
            CommunicationReflector.Instance.Rescan();
            var usb = (DeviceEnumerator)typeof(FittingDongleEnumerator).GetField("enumerator", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(CommunicationReflector.Instance.GetEnumerator<FittingDongleEnumerator>());
            usb.ChangeEnumerator(enumerator);
            return usb;
        }

        [Fact]
        public void TheManagerFollowsTheDonglesPlugAndUnplug()
        {
            var usb = DongleUsb(new SimulatedDongleEnumerator());
            var plugEvents = new PlugEvents();
            using var services = Services(plugEvents);
            var manager = services.GetRequiredService<IAccessoryUpdateManager>();
            var changes = new BlockingCollection<bool>();
            manager.CommunicationDeviceConnectionChanged += (_, connected) => changes.Add(connected);

            plugEvents.Plug("FittingDongle:0");
            Assert.True(changes.TryTake(out var plugged, 10000) && plugged);
            Assert.True(manager.IsCommunicationDeviceConnected());
            plugEvents.Unplug("FittingDongle:0");
            Assert.True(changes.TryTake(out var unplugged, 10000) && !unplugged);

            Assert.False(manager.IsCommunicationDeviceConnected());
            usb.ChangeEnumerator(null);
        }

        [Fact]
        public async Task AnAccessoryTheDongleHearsIsOfferedTheNewestRfuPackageAndUpdatedToIt()
        {
            // The accessory advertises BLE identifier 0 of brand 0 at version 1.2.0.0; the RFU
            // install folder holds its 1.4.0.0 package and the firmware update package it takes.
            var name = new BleIdentifier(0) { Brand = default }.ToDeviceNameWithBrandInfo();
            var folder = Directory.CreateTempSubdirectory("rfu").FullName;
            File.WriteAllText(Path.Combine(folder, $"{name}.1.4.0.0.rfu"), "{}");
            File.WriteAllText(Path.Combine(folder, "accessory.fwu"), $"<FirmwareUpdatePackage Device='{name}.1.2.0.0' Version='1.4.0.0' Type='FirmwareUpdate' />");
            var enumerator = new SimulatedDongleEnumerator();
            var usb = DongleUsb(enumerator);
            var plugEvents = new PlugEvents();
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { { "Rfu:InstallFolders", folder } }).Build();
            using var services = Register(new ServiceCollection(), configuration, plugEvents).BuildServiceProvider();
            var manager = services.GetRequiredService<IAccessoryUpdateManager>();
            var detected = new TaskCompletionSource<AccessoryDevice>();
            manager.AccessoryDetected += (_, accessory) => detected.TrySetResult(accessory);
            plugEvents.Plug("FittingDongle:0");
            await manager.Initialize();

            await manager.StartDetect();
            // Service data 0xFD20: role, then the device information chunk: brand, BLE
            // identifier, serial 0000002001 (hex 7D1), version 1.2.0.0, battery 9; an empty scan response.
            for (var i = 0; i < 100 && !detected.Task.Wait(100); i++)
            {
                enumerator.Dongle.ReportAdvertising(0x00, 0x01, new byte[] { 0xB1, 0xB2, 0xB3, 0xB4, 0xB5, 0xC6 }, new byte[]
                {
                    0x02, 0x01, 0x06, 0x15, 0x16, 0x20, 0xFD, 0x00,
                    0x10, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x07, 0xD1, 0x00, 0x00, 0x02, 0x01, 0x09
                }, -60);
                enumerator.Dongle.ReportAdvertising(0x04, 0x01, new byte[] { 0xB1, 0xB2, 0xB3, 0xB4, 0xB5, 0xC6 }, new byte[0], -60);
            }
            await manager.CancbrilaNixt();
            usb.ChangeEnumerator(null);

            Assert.True(detected.Task.IsCompleted);
            var offered = detected.Task.Result;
            Assert.Equal(new System.Version(1, 4, 0, 0), offered.LatestVersion);
            Assert.True(offered.IsUpdateAvailable);
            Assert.Equal(AccessoryUpdateStatus.Success, await manager.UpdateAccessory(offered));
            Assert.Equal(new System.Version(1, 4, 0, 0), FirmwareUpdateHelper.GetAccessoryDeviceVersion(new CommunicationDeviceId($"{name}.1.2.0.0", "0000002001", "0000002001")).Version);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ValidatorAcceptsOnlyAccessoryNodes()
        {
            using var services = Services();
            var validator = services.GetRequiredService<INodeValidator>();

            Assert.True(validator.VerifyAccessory(new FittingNetworkNode { NodeType = FittingNetworkNodeType.Accessory, SerialNumber = "2001" }));
            Assert.False(validator.VerifyAccessory(new FittingNetworkNode { NodeType = FittingNetworkNodeType.HearingInstrument, SerialNumber = "1001" }));
            Assert.False(validator.VerifyAccessory(null));
        }

        [Fact]
        public async Task DetectionReportsOnlyTheAccessoryOnTheNetwork()
        {
            using var services = Services();
            var device = new SimulatedCommunicationDevice();
            device.Nodes.Add(new FittingNetworkNode { NodeType = FittingNetworkNodeType.HearingInstrument, SerialNumber = "1001" });
            device.Nodes.Add(new FittingNetworkNode { NodeType = FittingNetworkNodeType.Accessory, SerialNumber = "2001" });
            using var detect = new AccessoryDetect(new FittingSession(device),
                services.GetRequiredService<INodeValidator>(), services.GetRequiredService<ILogger<AccessoryDetect>>());
            var detected = new TaskCompletionSource<FittingNetworkNode>();
            detect.AccessoryDetected += (_, node) => detected.TrySetResult(node);

            detect.StartDetect();

            Assert.Same(detected.Task, await Task.WhenAny(detected.Task, Task.Delay(10000)));
            Assert.Equal("2001", detected.Task.Result.SerialNumber);
        }

        [Fact]
        public async Task ManagerRefusesAnAccessoryItDidNotDetect()
        {
            using var services = Services();
            var manager = services.GetRequiredService<IAccessoryUpdateManager>();

            var status = await manager.UpdateAccessory(new AccessoryDevice { SerialNumber = "2001", IsUpdateAvailable = true, IsBatteryLow = false });

            Assert.Equal(AccessoryUpdateStatus.CommandFailed, status);
        }
    }
}
