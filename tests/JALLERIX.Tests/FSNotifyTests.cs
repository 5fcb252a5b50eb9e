using System.IO;
using CyveZo.Fuse2.FSNotify.Support;
using Xunit;

namespace JALLERIX.Tests
{
    public class FSNotifyTests
    {
        [Fact]
        public void ABrandsMarketPreferenceIsReadWithItsType()
        {
            var brandDir = Directory.CreateTempSubdirectory().FullName;
            var marketDir = Path.Combine(brandDir, @"Data\Market");
            Directory.CreateDirectory(marketDir);
            File.WriteAllText(Path.Combine(marketDir, "market.pref"),
                "<Prefs><Pref ID=\"WhatsNewUrl\" Type=\"String\" DefaultValue=\"http://127.0.0.1/news\" />" +
                "<Pref ID=\"Enabled\" Type=\"Boolean\" DefaultValue=\"true\" />" +
                "<Pref ID=\"Delay\" Type=\"Int\" DefaultValue=\"15\" /></Prefs>");
            var brand = new Brand { BrandPath = Path.Combine(brandDir, "JALLERIX.exe") };

            Assert.Equal("http://127.0.0.1/news", PreferenceReader.GetBrandMarketPreferenceValue(brand, "WhatsNewUrl", null));
            Assert.Equal(true, PreferenceReader.GetBrandMarketPreferenceValue(brand, "Enabled", null));
            Assert.Equal(15, PreferenceReader.GetBrandMarketPreferenceValue(brand, "Delay", null));
            Assert.Null(PreferenceReader.GetBrandMarketPreferenceValue(brand, "Unknown", null));
            Assert.Null(PreferenceReader.GetBrandMarketPreferenceValue(new Brand { BrandPath = Path.Combine(brandDir, "none", "x.exe") }, "Delay", null));
        }
    }
}
