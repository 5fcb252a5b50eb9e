using System;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DataAccessLayer;
using CyveZo.Fuse.Support;
using Xunit;

namespace Fuse.Tests
{
    [Collection("Logger")]
    public class ConfigManTests
    {
        [Fact]
        public void TheStartLoadsTheDataLoaderFromItsBinPathWithTheShippedSettings()
        {
            // As the program starts: its logger named, the data folder relative to its folder; ConfigMan's start loads
            // 221's DataLoader from BinPath by reflection and hands it the data path.
            Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = AppContext.BaseDirectory;
            ConfigMan configMan = ConfigMan.Instance;

            // The loader ConfigMan took from BinPath is 221's singleton, given the settings that ship and resolving
            // further paths through ConfigMan. The session it loads preferences into needs WPF (its design-mode check).
            DataLoader loader = DataLoader.DataLoaderInstance;
            Assert.Equal("CyveZo.Talrelio", loader.BrandName);
            Assert.Equal("Data", loader.MarketFilesPath);
            Assert.Equal("en-US", loader.GetPath("DefaultLanguage"));
            Assert.Equal("en-US", configMan.StrServiceManager.Language);
        }
    }
}
