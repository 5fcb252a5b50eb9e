using System.Linq;
using CyveZo.Algorithm.Palpatine6;
using CyveZo.Ratatosk;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class Palpatine6FreqlowTests
    {
        [Fact]
        public void FrequencyLoweringLevelSetsKneepointCompressionAndPhaseRotation()
        {
            var defaults = new Freqlow().GetProperties().ToDictionary(p => p.Name, p => p.Value);
            var levels = (FreqlowLevel[])defaults["FreqLow.Levels"];
            var up = (Pair<string, short>[])defaults["FreqLow.CompressionUpSampleTable"];
            var dn = (Pair<string, short>[])defaults["FreqLow.CompressionDnSampleTable"];

            Freqlow.SetFreqLowModeTransformation("4", out var mode);
            Freqlow.SetFreqLowKneepointTransformation("4", levels, out var kneepoint);
            Freqlow.SetFreqLowCompressionRatioTransformation("4", levels, out var ratio);
            Freqlow.SetDesiredFreqLowCompressionModeTransformation(ratio, out var desired);
            Freqlow.SetActualFreqLowCompressionModeTransformation(desired, kneepoint, (short)defaults["FreqLowHilbertTransformMinFreq"], up, out var compression);
            Freqlow.CalculateFreqLowPhsrotTargetFreqShiftTransformation(kneepoint, compression, (Pair<string, short>[])defaults["FreqLow.ActualBandsplitTable"], up, dn, out var target);
            Freqlow.CalculateFreqLowPhsrotActualFreqShiftTransformation(15625, 32, target, out var actual);

            Assert.Equal(("On", "3500", "0.5000", "1733"), (mode, kneepoint, compression, target));
            Assert.Equal(1709, actual);
        }
    }
}
