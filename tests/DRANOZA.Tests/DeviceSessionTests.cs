using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Ratatosk;
using DRANOZA.Fitting.DeviceAccess;
using DRANOZA.Fitting.DeviceAccess.DeviceCommunicators;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The device session as the device access registers it: it takes the communicator of the
    /// programmer it is told and detects through it, here on the simulated device. The USB monitor
    /// (WMI) is replaced by one that reports the given programmers plugged in.
    /// </summary>
    public class DeviceSessionTests
    {
        [Fact]
        public async Task TheRegisteredSessionTakesTheNamedCommunicatorAndDetectsThroughIt()
        {
            await using var provider = new ServiceCollection().AddLogging().UseDeviceAccess(o => o.ServiceAsSingleton = true)
                .AddScoped<ICommunicationDeviceMonitor>(_ => new PluggedIn("Hipro:0", "SimulatedCommunicationDevice")).BuildServiceProvider();
            var session = (DeviceSession)provider.GetRequiredService<IDeviceSession>();

            session.SetCommunicationDevice("Hipro:0");
            Assert.Equal("Hipro:0", session.GetCurrentCommunicationDeviceId());
            Assert.Throws<ArgumentException>(() => session.SetCommunicationDevice("Unknown:0"));

            session.FittingSession.Options.ShouldEnableFittingMode = false;
            session.DeviceCommunicator = new DeviceCommunicatorTests.SimulatedCommunicator(
                new FittingNetworkNode { SerialNumber = "1001", Side = Side.Left, Protocol = Protocols.Legacy });
            await session.InitializeCommunicationDevice();
            var found = new List<FittingNetworkNode>();
            await session.Detect(node => { lock (found) found.Add(node); return Task.CompletedTask; }, new DetectionOptions { DetectTimeout = 1 });

            Assert.Equal("1001", Assert.Single(found).SerialNumber);
            await session.StopDetection();
        }

        private sealed class PluggedIn : ICommunicationDeviceMonitor
        {
            private readonly string[] _Names;

            public PluggedIn(params string[] names) => _Names = names;

            public event Action<string> CommunicationDeviceRemoved { add { } remove { } }
            public event Action<string> CommunicationDeviceAdded { add { } remove { } }
            public Task Initialize() => Task.CompletedTask;
            public bool IsCommunicationDeviceConnected(string communicationDeviceName) => _Names.Contains(communicationDeviceName);
            public void Dispose() { }
        }
    }
}
