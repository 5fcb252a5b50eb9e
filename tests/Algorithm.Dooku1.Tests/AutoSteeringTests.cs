using CyveZo.Algorithm.Dooku1;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class AutoSteeringTests
    {
        [Theory]
        [InlineData("Bass45Focus", "BASS45Focus", true)]
        [InlineData("AdaptiveDirectionalitySoftSwitching", "SoftSwitching", false)]
        [InlineData("SpatialHearingLiteFocus", "SpatialHearingLite", false)]
        [InlineData("Omni", "Off", false)]
        public void InputModeSetsSteeringAndBilateralCompression(string inputMode, string steering, bool bilateral)
        {
            AutoSteering.ChangeAutoSteeringMode(inputMode, out var autoSteeringMode);
            AutoSteering.ChangeBilateralCompressionMode(inputMode, out var bilcompEnable);

            Assert.Equal(steering, autoSteeringMode);
            Assert.Equal(bilateral, bilcompEnable);
        }
    }
}
