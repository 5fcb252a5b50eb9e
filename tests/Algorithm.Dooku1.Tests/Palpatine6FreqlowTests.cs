using CyveZo.Algorithm.Palpatine6;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    // The frequency-lowering settings and block size that the configuration declares.
    [Property("FreqLow.Level", typeof(string), DefaultValue = "Off")]
    [Property("FreqLow.Mode", typeof(string))]
    [Property("FreqLow.Kneepoint", typeof(string))]
    [Property("FreqLow.Compression", typeof(string))]
    [Property("FreqLow.PhsrotTargetFreqShift", typeof(string))]
    [Property("BlockSize", typeof(short), DefaultValue = (short)32)]
    public class FreqlowSettingsComponent : BlackboardComponent
    {
    }

    public class Palpatine6FreqlowTests
    {
        [Fact]
        public void FrequencyLoweringLevelSetsKneepointCompressionAndPhaseRotation()
        {
            var blackboard = new Blackboard();
            blackboard.Add(new FreqlowSettingsComponent());
            blackboard.Add(new PlatformSettings());
            blackboard.Add(new Freqlow());
            blackboard.Initialize();

            blackboard.Properties["FreqLow.Level"].Value = "4";

            Assert.Equal("On", blackboard.Properties["FreqLow.Mode"].Value);
            Assert.Equal("3500", blackboard.Properties["FreqLow.Kneepoint"].Value);
            Assert.Equal("0.5000", blackboard.Properties["FreqLow.Compression"].Value);
            Assert.Equal("1733", blackboard.Properties["FreqLow.PhsrotTargetFreqShift"].Value);
            Assert.Equal((short)1709, blackboard.Properties["FreqLowPhsrotActualFreqShift"].Value);
        }
    }
}
