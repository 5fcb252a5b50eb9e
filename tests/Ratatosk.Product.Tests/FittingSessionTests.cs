using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Ratatosk.Product.Tests
{
    public class FittingSessionTests
    {
        [Fact]
        public void FittingSessionDetectsConnectsAndSynchronizesTheSimulatedInstruments()
        {
            var device = new SimulatedCommunicationDevice();
            device.Nodes.Add(new FittingNetworkNode { SerialNumber = "1001", Side = Side.Left, Protocol = Protocols.Legacy });
            device.Nodes.Add(new FittingNetworkNode { SerialNumber = "1002", Side = Side.Right, Protocol = Protocols.Legacy });
            var session = new FittingSession(device);
            session.Options.ShouldEnableFittingMode = false;

            var nodes = session.Detect(1).OrderBy(n => n.SerialNumber).ToList();
            Assert.Equal(new[] { "1001", "1002" }, nodes.Select(n => n.SerialNumber));

            session.LeftNode = nodes[0];
            session.RightNode = nodes[1];
            session.Connect(false, false, 0, node => new HearingInstrument { StorageLayout = new StorageLayout() }, false, false);
            Assert.True(session.LeftInstrument.IsConnected && session.RightInstrument.IsConnected);
            Assert.Equal(HearingInstrumentMode.Online, session.LeftInstrument.Mode);

            session.Synchronize(SynchronizationType.Full);
            Assert.True(session.LeftNode.IsConnected);
        }
    }
}
