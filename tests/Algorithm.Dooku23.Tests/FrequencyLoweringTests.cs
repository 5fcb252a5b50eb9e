using System.IO;
using CyveZo.Algorithm.Dooku2;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class FrequencyLoweringTests
    {
        [Fact]
        public void LevelAppliesOnlyInAnInitFreeInputModeAtTenKilohertz()
        {
            FrequencyLowering.TransformFrequencyLoweringModes("3", "Omni", 10000, out var level);
            Assert.Equal("3", level);
            FrequencyLowering.TransformFrequencyLoweringModes("3", "Omni", 8000, out level);
            Assert.Equal("Off", level);
            FrequencyLowering.TransformFrequencyLoweringModes("3", "Bass5MieFocus", 10000, out level);
            Assert.Equal("Off", level);
        }

        [Theory]
        [InlineData("Off")]
        [InlineData("3")]
        public void DesiredLevelIsPersisted(string level)
        {
            var stream = new MemoryStream();
            FrequencyLowering.DesiredFrequencyLoweringEncoder(level).Write(stream);
            stream.Position = 0;

            Assert.Equal(level, FrequencyLowering.DesiredFrequencyLoweringDecoder(stream));
        }
    }
}
