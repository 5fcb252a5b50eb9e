using System.Linq;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.Exceptions;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using Xunit;

namespace JALLERIX.Tests
{
    public class RemCurveHandlerTests
    {
        private static CurveCollection Curves(int count)
        {
            var curves = new CurveCollection();
            for (int i = 0; i < count; i++)
                curves.Add(new DomainCurve(CurveType.Gain, InputLevel.Unknown));
            return curves;
        }

        [Theory]
        [InlineData(PowerBands.ThreePowerBands_506580)]
        [InlineData(PowerBands.ThreePowerBands_507090)]
        public void ThreePowerBandsGiveTheQuietSpeechAndLoudLevels(PowerBands bands)
        {
            var curves = RemCurveHandler.ApplyPowerBands(Curves(3), bands);

            Assert.Equal(new[] { InputLevel.Quiet, InputLevel.Medium, InputLevel.Loud }, curves.Select(c => c.SoundInputLevel));
        }

        [Fact]
        public void CurvesThatDoNotMatchTheBandsAreRefused()
        {
            Assert.Throws<DFuseException>(() => RemCurveHandler.ApplyPowerBands(Curves(4), PowerBands.ThreePowerBands_506580));
            Assert.Throws<DFuseException>(() => RemCurveHandler.ApplyPowerBands(Curves(2), PowerBands.Unknown));
        }

        [Fact]
        public void AQuietGainTooFarAboveTheSpeechGainRaisesTheSpeechGain()
        {
            var curves = RemCurveHandler.ApplyPowerBands(Curves(3), PowerBands.ThreePowerBands_506580);
            foreach (DomainCurve curve in curves)
                curve.CurvePoints.Add(new DomainPoint(1000, curve.SoundInputLevel == InputLevel.Quiet ? 40 : 20));

            RemCurveHandler.MakeGainsWithinCR(ref curves, PowerBands.ThreePowerBands_506580);

            Assert.Equal(new double[] { 40, 30, 20 }, curves.Cast<DomainCurve>().Select(c => c[1000]));
        }
    }
}
