using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;
using DRANOZA.Fitting.DeviceAccess;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The device access's communicator on Ratatosk's simulated communication device in place of a
    /// programmer, for the tests that detect through it.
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
    }
}
