using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.ThirdParty;
using Xunit;

namespace XPlatform.Tests
{
    public class DslTests
    {
        [Fact]
        public void DslTargetsComeFromTheLibraryForTheAudiogram()
        {
            var audiogram = new Audiogram(EarSide.Right, new short[] { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 })
            {
                MeasuredPhoneType = AudiometerPhoneType.InsertEarPhone
            };
            foreach (var point in audiogram.AirConduction.CurvePoints)
            {
                point.Intensity = 60;
            }
            var rule = new DSL(audiogram);

            rule.Process();

            var targets = rule.GetTargets();
            var soft = targets.GetCurveByInputLevel(InputLevel.Soft);
            var loud = targets.GetCurveByInputLevel(InputLevel.Loud);
            Assert.False(double.IsNaN(soft[1000]));
            Assert.True(soft[1000] > loud[1000]);
        }
    }
}
