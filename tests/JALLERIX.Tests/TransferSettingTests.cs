using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse3.Shared.Common;
using Xunit;

namespace JALLERIX.Tests
{
    public class TransferSettingTests
    {
        [Fact]
        public void TransferSettingComparesTheSourceWithTheTargetValue()
        {
            var strings = new StringServiceManager();

            Assert.Equal(TransferSettingStates.Match, new TransferSetting(strings, "Vent", "Open", "Open").State);
            Assert.Equal(TransferSettingStates.Mismatch, new TransferSetting(strings, "Vent", "Open", "Closed").State);
            // A side with no value reads as not supported: a missing target cannot take the setting.
            Assert.Equal(TransferSettingStates.UnSupported, new TransferSetting(strings, "TSG", SettingOrigin.Source, "On").State);
            Assert.Equal(TransferSettingStates.Mismatch, new TransferSetting(strings, "TSG", SettingOrigin.Target, "On").State);
        }

        [Fact]
        public void TransferSettingStateFollowsAChangedValue()
        {
            var setting = new TransferSetting(new StringServiceManager(), "Vent", "Open", "Open");
            Assert.Equal(TransferSettingStates.Match, setting.State);

            setting.TargetValue = "Closed";

            Assert.Equal(TransferSettingStates.Mismatch, setting.State);
        }
    }
}
