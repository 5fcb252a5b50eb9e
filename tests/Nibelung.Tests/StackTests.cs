using CyveZo.Nibelung;
using NoahLinkDongle;
using Xunit;

namespace Nibelung.Tests
{
    public class StackTests
    {
        private static readonly byte[] DongleAddress = { 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

        [Fact]
        public void StackComesUpOnTheDongle()
        {
            var dongle = new SimulatedDongle(DongleAddress, new byte[256]);
            using (var factory = (NibelungAbstractFactory)NibelungAbstractFactory.Create(dongle, false))
            {
                factory.Start();

                Assert.True(factory.Controller.ConnectAndInitialize());
                Assert.True(factory.Controller.IsValidBluetoothAddress());
            }
        }
    }
}
