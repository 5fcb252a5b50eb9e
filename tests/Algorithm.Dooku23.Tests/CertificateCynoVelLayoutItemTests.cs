using System.Linq;
using Xunit;
using Dooku2Certificate = CyveZo.OperatingSystem.Dooku2.Controls.CertificateCynoVelLayoutItem;
using Dooku3Certificate = CyveZo.OperatingSystem.Dooku3.Controls.CertificateCynoVelLayoutItem;

namespace Algorithm.Dooku23.Tests
{
    public class CertificateCynoVelLayoutItemTests
    {
        [Fact]
        public void CertificateIsReadBackFromTheDeviceMemory()
        {
            var data = Enumerable.Range(0, 864).Select(i => (byte)i).ToArray();

            var dooku2 = new Dooku2Certificate();
            dooku2.Read(new Dooku2Certificate { CertificateData = data }.ToMemoryBlock());
            var dooku3 = new Dooku3Certificate();
            dooku3.Read(new Dooku3Certificate { CertificateData = data }.ToMemoryBlock());

            Assert.Equal(data, dooku2.CertificateData);
            Assert.Equal(data, dooku3.CertificateData);
        }
    }
}
