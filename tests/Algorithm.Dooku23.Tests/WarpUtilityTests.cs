using System.Linq;
using CyveZo.Algorithm.Dooku3;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class WarpUtilityTests
    {
        [Fact]
        public void FullOnGainGuardFollowsTheSoftToLoudSlope()
        {
            // 30 dB soft and 20 dB loud gain over the 50..80 dB span: a slope of -1/3 per dB, in Q15.
            var handles = new[] { 500, 1000, 4000 };
            var bands = new[] { 250, 750, 2000, 6000 };
            var soft = new[] { 30.0, 30.0, 30.0 };
            var loud = new[] { 20.0, 20.0, 20.0 };

            var guard = WarpUtility.CalculateFullOnGainGuardCompression(GainCurveConfigurationType.TwoPowerBands_50_80, handles, bands, soft, loud);

            Assert.Equal(4, guard.Item1.Length);
            Assert.All(guard.Item2, s => Assert.Equal(-10922, s));
            var onePowerBand = WarpUtility.CalculateFullOnGainGuardCompression(GainCurveConfigurationType.OnePowerBand, handles, bands, soft, loud);
            Assert.All(onePowerBand.Item2, s => Assert.Equal(0, s));
            Assert.Null(WarpUtility.CalculateFullOnGainGuardCompression(GainCurveConfigurationType.OnePowerBand, handles, bands, soft.Take(2).ToArray(), loud));
        }
    }
}
