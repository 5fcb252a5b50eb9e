using System.Linq;
using Xunit;
using Dooku2Configuration = CyveZo.OperatingSystem.Dooku2.Controls.MIConfigurationDataLayoutItem;
using Dooku3Configuration = CyveZo.OperatingSystem.Dooku3.Controls.MIConfigurationDataLayoutItem;

namespace Algorithm.Dooku23.Tests
{
    public class MIConfigurationDataLayoutItemTests
    {
        [Fact]
        public void ConfigurationDataAtALargerOffsetKeepsItsSizeAndIsCutAtTheItemsEnd()
        {
            var dooku2 = new Dooku2Configuration { LayoutItemDataOffsetInBytes = 8 };
            var dooku3 = new Dooku3Configuration { LayoutItemDataOffsetInBytes = 8 };

            Assert.Equal(24, dooku2.Size);
            Assert.Equal(24, dooku3.Size);
            Assert.Equal(new Dooku2Configuration().RawContent.Take(16), dooku2.RawContent.Skip(8));
            Assert.Equal(new Dooku3Configuration().RawContent.Take(16), dooku3.RawContent.Skip(8));
        }
    }
}
