using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.Models;
using CyveZo.Fuse.Library.StringService;
using Xunit;

namespace Fuse.Devices.Tests
{
    /// <summary>
    /// 224's transfer screen: a program's row compares each setting of the source and the target
    /// instrument; a setting the target lacks reads as not supported, and the program is flagged
    /// once one of its settings differs.
    /// </summary>
    public class TransferSettingTests
    {
        [Fact]
        public void AProgramIsFlaggedOnceOneOfItsSettingsDiffers()
        {
            var strings = new StringServiceManager();
            var program = new TransferSettingProgram(strings, "P1", "Restaurant", "Restaurant");
            program.Features.Add(new TransferSetting(strings, "TSG", "On", "On"));
            program.Features.Add(new TransferSetting(strings, "DAI", SettingOrigin.Source, "On"));

            Assert.Equal(TransferSettingStates.Match, program.Features[0].State);
            Assert.Equal(TransferSettingStates.UnSupported, program.Features[1].State);
            Assert.False(program.HasMismatch);

            program.Features.Add(new TransferSetting(strings, "Gain handles", "12", "8"));

            Assert.True(program.HasMismatch);
        }
    }
}
