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
            var audiogram = new Audiogram(EarSide.Right, new short[] { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 });
            foreach (var point in audiogram.AirConduction.CurvePoints)
            {
                point.Intensity = 60;
            }
            var rule = new NAL_NL3(audiogram)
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
