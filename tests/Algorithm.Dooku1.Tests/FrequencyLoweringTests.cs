using System;
using CyveZo.Algorithm.Dooku1;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class FrequencyLoweringTests
    {
        [Fact]
        public void FrequencyLoweringLevelSettingRoundTrip()
        {
            var serializer = new FreqLowLevelSerializer();
            var level = (FreqLowLevel)serializer.Deserialize("2:1500;3");
            Assert.Equal(("2", "1500", "3"), (level.Level, level.Kneepoint, level.CompressionRatio));
            Assert.Equal("2:1500;3", serializer.Serialize(level));
            Assert.Throws<FormatException>(() => serializer.Deserialize("2:1500:3"));
            Assert.Throws<FormatException>(() => serializer.Deserialize("2:1500"));
        }
    }
}
