using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.ThirdParty;
using Xunit;

namespace XPlatform.Tests
{
    public class ThirdPartyFittingRuleTests
    {
        private static Audiogram FlatLoss(double thresholds)
        {
            var audiogram = new Audiogram(EarSide.Right, new short[] { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 });
            foreach (var point in audiogram.AirConduction.CurvePoints)
            {
                point.Intensity = thresholds;
            }

            return audiogram;
        }

        [Fact]
        public void NalNl2TargetsComeFromTheLibraryForTheAudiogram()
        {
            var rule = new NAL_NL2(FlatLoss(60));

            rule.Process();

            var targets = rule.GetTargets();
            var soft = targets.GetCurveByInputLevel(InputLevel.Soft);
            var loud = targets.GetCurveByInputLevel(InputLevel.Loud);
            Assert.False(double.IsNaN(soft[1000]));
            Assert.True(soft[1000] > loud[1000]);
        }
    }
}
