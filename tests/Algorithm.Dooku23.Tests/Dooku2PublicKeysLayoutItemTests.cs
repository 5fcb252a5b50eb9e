using CyveZo.OperatingSystem.Dooku2.Controls;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class Dooku2PublicKeysLayoutItemTests
    {
        [Fact]
        public void PublicKeysAtAnOffsetAreReadBackFromTheDeviceMemory()
        {
            var written = new Dooku2PublicKeysLayoutItem { ItemCfg_LayoutDataOffsetInBytes = 4 };
            var read = new Dooku2PublicKeysLayoutItem { ItemCfg_LayoutDataOffsetInBytes = 4 };

            read.Read(written.ToMemoryBlock());

            Assert.Equal(4 + 3772, read.Size);
            Assert.Equal(written.RawContent, read.RawContent);
        }
    }
}
