using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;
using DRANOZA.Fitting.DeviceAccess;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// Detection as the device access runs them, on Ratatosk's simulated
    /// communication device in place of a programmer.
    /// </summary>
    public class DeviceCommunicatorTests
    {
        internal class SimulatedCommunicator : DeviceCommunicator
        {
            private readonly SimulatedCommunicationDevice _Device = new SimulatedCommunicationDevice();

            public SimulatedCommunicator(params FittingNetworkNode[] nodes) => _Device.Nodes.AddRange(nodes);

            public override string DeviceId => "SimulatedCommunicationDevice";

            protected override Task InitializeCommunicationDevice()
            {
                _Device.NetworkNodeDiscoveredHandler += OnHearingInstrumentDetected;
                _Device.Open();
                return Task.CompletedTask;
            }

            protected override void DetectDevices(IEnumerable<FittingNetworkNode> expectedNodes, int? detectTimeout, bool isExactDetect, int? multiDetectMaxRetryCount)
                => FittingSession.Detect(expectedNodes);

            protected override void StopDetectingDevices() => FittingSession.CancbrilaNixt();

            protected override void ConnectDevices(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions options = null)
            {
                SetFittingSessionNodes(networkNodes);
                options ??= CreateDefaultOptions();
                FittingSession.Connect(options.ShouldCreatePrograms, options.ShouldReadPrograms, 0, CreateHearingInstrument, options.ShouldLoadFittingBlockToRam, options.ShouldReceiveFittingBlock);
            }

            protected override CommunicationDevice GetCommunicationDevice() => _Device;
        }

        [Fact]
        public async Task DetectsBothSimulatedInstrumentsThroughTheFittingSession()
        {
            var session = new GNFittingSession();
            session.Options.ShouldEnableFittingMode = false;
            var communicator = new SimulatedCommunicator(
                new FittingNetworkNode { SerialNumber = "1001", Side = Side.Left, Protocol = Protocols.Legacy },
                new FittingNetworkNode { SerialNumber = "1002", Side = Side.Right, Protocol = Protocols.Legacy });
            await communicator.Initialize(session);

            var found = new List<FittingNetworkNode>();
            await communicator.Detect(node => { lock (found) found.Add(node); return Task.CompletedTask; }, new List<FittingNetworkNode>(), 1, false, null);
            Assert.Equal(new[] { "1001", "1002" }, found.Select(n => n.SerialNumber).OrderBy(s => s));

            Assert.Same(communicator.GetChannelFor(Side.Left).Device, session.CommunicationDevice);
            await communicator.StopDetection();
            await communicator.DisposeAsync();
        }
    }
}
