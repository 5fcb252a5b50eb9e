using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    [Collection("CommunicationReflector")]
    public class ChannelTests
    {
        [Fact]
        public void ProgrammersAreDetectedAndAChannelOpensToOneSide()
        {
            var devices = Channel.AvailableDevices;
            Assert.NotNull(devices);

            using (var channel = SimulatedCommunicationDevice.CreateChannel(Side.Right))
            {
                Assert.Equal(Side.Right, channel.Side);
                Assert.Equal("SimulatedCommunicationDevice", channel.Device.Name);
            }
        }
    }
}
