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

        [Fact]
        public void TheElectronicLabelIsReadUpToItsStopCode()
        {
            var flash = new byte[0x10000];
            // Version 1 and a size of 12: "M", "FC" and "I", each after its length, then the stop code.
            new byte[] { 1, 0, 12, 0, 1, 0, 0x4D, 2, 0, 0x46, 0x43, 1, 0, 0x49, 0xFF, 0xFF }.CopyTo(flash, 0xF800);
            var airLink = new AirLink(new AirLinkProtocol(new SimulatedDongle(DongleAddress, flash)));

            var labels = Nibelung.CPD.EccHelpers.LoadAndParseEcc(airLink, out _);

            Assert.Equal(new[] { "M", "FC", "I" }, labels);
        }
    }
}
