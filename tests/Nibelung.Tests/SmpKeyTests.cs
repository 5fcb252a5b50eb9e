using System.Linq;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.SMP;
using CyveZo.Nibelung.SMP.Domain;
using Xunit;

namespace Nibelung.Tests
{
    public class SmpKeyTests
    {
        // Arrays here are little endian, as the pairing code holds them; the spec writes them most significant byte first.
        private static byte[] Le(string hex) =>
            Enumerable.Range(0, hex.Length / 2).Select(i => System.Convert.ToByte(hex.Substring(i * 2, 2), 16)).Reverse().ToArray();

        [Fact]
        public void LegacyConfirmValueMatchesTheSpecificationSample()
        {
            var ia = Le("A1A2A3A4A5A6").Reverse().ToArray();
            var ra = Le("B1B2B3B4B5B6").Reverse().ToArray();

            var c1 = CryptoToolbox.C1(new byte[16], Le("5783D52156AD6F0E6388274EC6702EE0"), Le("05000800000302"), Le("07071000000101"), true, ia, false, ra);

            Assert.Equal(Le("1E1E3FEF878988EAD2A74DC5BEF13B86"), c1);
        }

        [Fact]
        public void ShortTermKeyMatchesTheSpecificationSample()
        {
            var stk = CryptoToolbox.S1(new byte[16], Le("000F0E0D0C0B0A091122334455667788"), Le("010203040506070899AABBCCDDEEFF00"));

            Assert.Equal(Le("9A1FE1F0E8B0F49B5B4216AE796DA062"), stk);
        }

        [Fact]
        public void PairingRequestFieldsCarryTheSpecificationBits()
        {
            Assert.Equal(0x07, (LeKeyDistributionFormats.EncKey | LeKeyDistributionFormats.IdKey | LeKeyDistributionFormats.Sign).EncodeKeyDistFormat());
            Assert.Equal(LeKeyDistributionFormats.EncKey | LeKeyDistributionFormats.LinkKey, EncodingHelpers.DecodeKeyDistFormat(0x09));
            Assert.Equal(NibelungSecurityCapabilities.RequestBonding | NibelungSecurityCapabilities.RequestMitm | NibelungSecurityCapabilities.RequestLeSecurePairing,
                         ((byte)0x0D).DecodeAuthReq());
        }
    }
}
