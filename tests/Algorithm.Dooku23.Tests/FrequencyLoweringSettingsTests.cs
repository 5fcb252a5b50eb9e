using System;
using CyveZo.Algorithm.Dooku2;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class FrequencyLoweringSettingsTests
    {
        [Fact]
        public void LevelSettingReadsKneepointAndRatioAndWritesThemBack()
        {
            var serializer = new FreqLowLevelSerializer();

            var level = (FreqLowLevel)serializer.Deserialize("3:2500;1.5");

            Assert.Equal(("3", "2500", "1.5"), (level.Level, level.Kneepoint, level.CompressionRatio));
            Assert.Equal("3:2500;1.5", serializer.Serialize(level));
        }

        [Theory]
        [InlineData("3")]
        [InlineData("3:2500:1.5")]
        [InlineData("3:2500")]
        public void MalformedLevelSettingIsRefused(string text)
        {
            Assert.Throws<FormatException>(() => new FreqLowLevelSerializer().Deserialize(text));
        }
    }
}
