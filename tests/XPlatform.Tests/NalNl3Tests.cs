using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.FittingRules.ThirdParty;
using Xunit;

namespace XPlatform.Tests
{
    public class NalNl3Tests
    {
        [Fact]
        public void NalNl3TargetsComeFromTheLibraryForTheAudiogram()
        {
            var rule = new NAL_NL3(FittingRuleTests.FlatLoss(60))
            {
                RECD = new RealEarMeasurementData(),
                REUG = new RealEarMeasurementData()
            };
            rule.REUG.Estimated = rule.GetEstimatedREUGMeasurementCurve();

            rule.Process();

            var targets = rule.GetTargets();
            var soft = targets.GetCurveByInputLevel(InputLevel.Soft);
            var loud = targets.GetCurveByInputLevel(InputLevel.Loud);
            Assert.True(soft[1000] > 0);
            Assert.True(soft[1000] > loud[1000]);
        }
    }
}
