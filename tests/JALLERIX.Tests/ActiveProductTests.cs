using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using Xunit;

namespace JALLERIX.Tests
{
    public class ActiveProductTests
    {
        [Fact]
        public void TheSessionStoresAnActiveProductAsXmlAndReadsItBack()
        {
            var product = new ActiveProduct { EarSide = EarSide.Left, SerialNumber = "2100123", FirmwareVersion = "4.2.1", Options = (int)DeviceOptions.VC };

            var stored = product.ToXElement<ActiveProduct>().FromXElement<ActiveProduct>();

            Assert.Equal(EarSide.Left, stored.EarSide);
            Assert.Equal("2100123", stored.SerialNumber);
            Assert.Equal(new System.Version(4, 2, 1), stored.GetFirmwareVersion());
            Assert.True(stored.HasDeviceOption(DeviceOptions.VC));
            Assert.False(stored.HasDeviceOption(DeviceOptions.Telecoil));
        }
    }
}
