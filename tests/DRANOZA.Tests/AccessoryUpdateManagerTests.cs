using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Helpers;
using DRANOZA.Rfu.Service.Client;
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
        private static IServiceScope CreateScope()
        {
            var configuration = new ConfigurationBuilder().Build();
            return new ServiceCollection()
                .AddLogging()
                .AddSingleton<IConfiguration>(configuration)
                .RegisterRfuServiceClient()
                .RegisterUpdatesFWServices(configuration)
                .BuildServiceProvider()
                .CreateScope();
        }

        [Fact]
        public void ValidatorAcceptsOnlyAccessoryNodes()
        {
            using var scope = CreateScope();
            var validator = scope.ServiceProvider.GetRequiredService<INodeValidator>();

            Assert.True(validator.VerifyAccessory(new FittingNetworkNode { NodeType = FittingNetworkNodeType.Accessory, SerialNumber = "2001" }));
            Assert.False(validator.VerifyAccessory(new FittingNetworkNode { NodeType = FittingNetworkNodeType.HearingInstrument, SerialNumber = "1001" }));
            Assert.False(validator.VerifyAccessory(null));
        }

        [Fact]
        public async Task DetectionReportsOnlyTheAccessoryOnTheNetwork()
        {
            using var scope = CreateScope();
            var device = new SimulatedCommunicationDevice();
            device.Nodes.Add(new FittingNetworkNode { NodeType = FittingNetworkNodeType.HearingInstrument, SerialNumber = "1001" });
            device.Nodes.Add(new FittingNetworkNode { NodeType = FittingNetworkNodeType.Accessory, SerialNumber = "2001" });
            using var detect = new AccessoryDetect(new FittingSession(device),
                scope.ServiceProvider.GetRequiredService<INodeValidator>(),
                scope.ServiceProvider.GetRequiredService<ILogger<AccessoryDetect>>());
            var detected = new TaskCompletionSource<FittingNetworkNode>();
            detect.AccessoryDetected += (_, node) => detected.TrySetResult(node);

            detect.StartDetect();

            Assert.Same(detected.Task, await Task.WhenAny(detected.Task, Task.Delay(10000)));
            Assert.Equal("2001", detected.Task.Result.SerialNumber);
        }

        [Fact]
        public async Task AnAccessoryIsOfferedTheNewestRfuPackageAndUpdatedToIt()
        {
            // The RFU install folder holds two packages of the accessory's firmware, and the
            // firmware update package the accessory takes.
            var folder = Directory.CreateTempSubdirectory("rfu").FullName;
            File.WriteAllText(Path.Combine(folder, "TVStreamerH7.1.2.0.0.rfu"), "{}");
            File.WriteAllText(Path.Combine(folder, "TVStreamerH7.1.4.0.0.rfu"), "{}");
            File.WriteAllText(Path.Combine(folder, "TVStreamerH7.fwu"), "<FirmwareUpdatePackage Device='TVStreamerH7' Version='1.4.0.0' Type='FirmwareUpdate' />");
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { { "Rfu:InstallFolders", folder } }).Build();
            using var scope = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(configuration)
                .RegisterRfuServiceClient().RegisterUpdatesFWServices(configuration).BuildServiceProvider().CreateScope();
            Assert.NotNull(scope.ServiceProvider.GetRequiredService<IAccessoryUpdateManager>());
            var update = scope.ServiceProvider.GetRequiredService<IAccessoryUpdate>();
            var node = new FittingNetworkNode { NodeType = FittingNetworkNodeType.Accessory, DeviceName = "TVStreamerH7", SerialNumber = "2001" };

            Assert.Equal(new System.Version(1, 4, 0, 0), await update.GetLatestFirmwareVersionFromRFU(node));
            Assert.Equal(AccessoryUpdateStatus.Success, await update.UpdateFirmware(node));

            Assert.Equal(new System.Version(1, 4, 0, 0), FirmwareUpdateHelper.GetAccessoryDeviceVersion(new CommunicationDeviceId("TVStreamerH7", "2001", "2001")).Version);
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task ManagerRefusesAnAccessoryItDidNotDetect()
        {
            using var scope = CreateScope();
            var manager = scope.ServiceProvider.GetRequiredService<IAccessoryUpdateManager>();

            var status = await manager.UpdateAccessory(new AccessoryDevice { SerialNumber = "2001", IsUpdateAvailable = true, IsBatteryLow = false });

            Assert.Equal(AccessoryUpdateStatus.CommandFailed, status);
        }
    }
}
