using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using Xunit;

namespace JALLERIX.Tests
{
    public class AudiogramHelpersTests
    {
        private static Audiogram WithAirConduction(bool inSitu)
        {
            var airConduction = new AudiogramCurve(AudiogramCurveType.AirConduction);
            airConduction.CurvePoints.Add(new AudiogramPoint(500) { Intensity = 40 });
            airConduction.CurvePoints.Add(new AudiogramPoint(1000));
            return new Audiogram(EarSide.Left) { UsingInSituCurves = inSitu, AirConduction = airConduction };
        }

        [Fact]
        public void AnAudiogramCountsForFittingOnlyThroughItsAirConduction()
        {
            Assert.True(AudiogramHelpers.HasAudiogram(WithAirConduction(false), true));
            Assert.True(AudiogramHelpers.HasAudiogram(WithAirConduction(true), true));
            Assert.False(AudiogramHelpers.HasAudiogram(new Audiogram(EarSide.Left, new short[] { 500 }), true));
            Assert.True(AudiogramHelpers.HasMinimumPoints(WithAirConduction(false), 1));
            Assert.False(AudiogramHelpers.HasMinimumPoints(WithAirConduction(false), 2));
        }

        [Fact]
        public void AudiogramsWithTheSamePointsCompareEqualUntilAPointDiffers()
        {
            var audiogram = WithAirConduction(false);
            var other = WithAirConduction(false);
            Assert.True(audiogram.HasSameCurvesAs(other));

            other.AirConduction.CurvePoints[1].Intensity = 50;
            Assert.False(audiogram.HasSameCurvesAs(other));
        }
    }
}
