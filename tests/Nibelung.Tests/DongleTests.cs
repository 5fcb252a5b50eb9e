using System.Linq;
using CyveZo.Nibelung.NoahLink;
using NoahLinkDongle;
using Xunit;

namespace Nibelung.Tests
{
    public class DongleTests
    {
        private static readonly byte[] DongleAddress = { 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

        [Fact]
        public void FlashIsReadInPagesOfTheDongleProtocol()
        {
            var flash = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            var dongle = new SimulatedDongle(DongleAddress, flash);

            var read = new AirLinkProtocol(dongle).ReadFlash(0x0010, 120);

            Assert.Equal(flash.Skip(0x10).Take(120), read);
            Assert.Equal(new[] { 55, 55, 10 }, dongle.Written.Select(w => (int)w[4]));
        }
    }
}
