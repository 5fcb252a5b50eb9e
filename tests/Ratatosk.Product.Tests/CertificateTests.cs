using System.IO;
using System.Linq;
using CyveZo.Ratatosk;
using Xunit;

namespace Ratatosk.Product.Tests
{
    public class CertificateTests
    {
        private static FirmwareCertificate MakeCertificate()
        {
            return new FirmwareCertificate
            {
                HsmType = 3,
                HsmId = 7,
                IntendedHWPlatform = 0x1234,
                IntendedSWPlatform = 0x0042,
                DspFWVersion = new byte[] { 1, 2, 3, 4 },
                RadioFWVersion = new byte[] { 5, 6, 7, 8 },
                AddressFirmwareStart = 0x1000,
                LengthFirmware = 0x2000,
                ImageType = 2,
            };
        }

        [Fact]
        public void FirmwareCertificateRoundTripsThroughBytesAndXml()
        {
            var certificate = MakeCertificate();

            var parsed = (FirmwareCertificate)Certificate.Parse(new MemoryStream(certificate.ToBytes()));
            var fromXml = (FirmwareCertificate)Certificate.FromXml(certificate.ToXml());

            foreach (var copy in new[] { parsed, fromXml })
            {
                Assert.Equal(CertificateTypes.Firmware, copy.CertificateType);
                Assert.Equal(SigningAlgorithms.Sha256Rsa512, copy.SignatureType);
                Assert.Equal((ushort)7, copy.HsmId);
                Assert.Equal(0x1234, copy.IntendedHWPlatform);
                Assert.Equal(new byte[] { 5, 6, 7, 8 }, copy.RadioFWVersion);
                Assert.Equal(0x2000, copy.LengthFirmware);
                Assert.Equal(certificate.Signature, copy.Signature);
            }
        }

        [Fact]
        public void TruncatedCertificateFailsWithTheFieldItStoppedAt()
        {
            var bytes = MakeCertificate().ToBytes();

            var error = Assert.Throws<FirmwareException>(() => Certificate.Parse(new MemoryStream(bytes.Take(bytes.Length - 10).ToArray())));
            Assert.Contains("Hash", error.Message);
        }
    }
}
