using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    [Collection("CommunicationReflector")]
    public class NoahLinkDeviceTests
    {
        [Fact]
        public void TheNoahLinkIsDetectedAndWritesAndReadsThroughItsServiceProgram()
        {
            CommunicationReflector.Instance.AddAdditionalAssemblyForReflectionScan(typeof(NoahLink).Assembly.GetName().Name);
            CommunicationReflector.Instance.Rescan();
            Assert.Equal("0", CommunicationReflector.Instance.DetectDevices()["NoahLink:0"].DevicePath);

            // Created the way the NOAHlink communicator asks for it: by name, opened at once.
            var noahLink = (NoahLink)CommunicationDevice.CreateDevice(new CommunicationDeviceId("NoahLink"));
            try
            {
                noahLink.Send(Side.Right, 0x40, 5, 6, 7, 8);
                var received = new byte[4];
                noahLink.Receive(Side.Right, 0x40, received);
                Assert.Equal(new byte[] { 5, 6, 7, 8 }, received);
            }
            finally
            {
                noahLink.Dispose();
            }
        }
    }
}
