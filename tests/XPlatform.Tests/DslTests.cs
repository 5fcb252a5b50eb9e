using System;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.ThirdParty;
using Xunit;

namespace XPlatform.Tests
{
    public class DslTests
    {
        /// <summary>
        /// The 1 kHz target stubs/Dsl gives for 60 dB HL on insert phones at an input level (tenths of
        /// a dB): threshold 600 (the insert correction added, the supra-aural one taken off) plus its
        /// 10 dB HL-to-SPL step, an upper limit of 100 dB plus a quarter of that, the input range
        /// 20-100 dB mapped onto threshold to limit; DSL takes output minus input, less its 2.6 dB
        /// sound-field-to-ear-canal step at 1 kHz, adds its offset for the level and keeps whole dB.
        /// </summary>
        private static double TargetAt1k(int input, double offset)
        {
            int threshold = 600 + 100;
            int limit = 1000 + threshold / 4;
            int output = threshold + (input - 200) * (limit - threshold) / 800;
            var target = Math.Round((output - input) / 10.0, MidpointRounding.AwayFromZero) - 2.6 + offset;
            return Math.Round(target, MidpointRounding.AwayFromZero);
        }

        [Fact]
        public void DslTargetsComeFromTheLibraryAtSoftMediumAndLoudInput()
        {
            var audiogram = FittingRuleTests.FlatLoss(60);
            audiogram.MeasuredPhoneType = AudiometerPhoneType.InsertEarPhone;
            var rule = new DSL(audiogram);

            rule.Process();

            // Soft, medium and loud input are 50, 70 and 90 dB; DSL's soft offset at 1 kHz is -3 dB.
            var targets = rule.GetTargets();
            Assert.Equal(TargetAt1k(500, -3), targets.GetCurveByInputLevel(InputLevel.Soft)[1000]);
            Assert.Equal(TargetAt1k(700, 0), targets.GetCurveByInputLevel(InputLevel.Medium)[1000]);
            Assert.Equal(TargetAt1k(900, 0), targets.GetCurveByInputLevel(InputLevel.Loud)[1000]);
        }

        [Fact]
        public void DslMpoFollowsComfortLevelsMeasuredAtAllButFourKilohertz()
        {
            DomainCurve MpoWithComfortLevelsAt(params short[] frequencies)
            {
                var audiogram = FittingRuleTests.FlatLoss(60);
                audiogram.MeasuredPhoneType = AudiometerPhoneType.InsertEarPhone;
                foreach (var frequency in frequencies)
                {
                    audiogram.UnComfortableLevel[frequency] = 100;
                }

                var rule = new DSL(audiogram);
                rule.Process();
                return rule.MPO;
            }

            // Without 4 kHz, DSL takes the 2 kHz level there, so the MPO is the one for all four measured.
            var reduced = MpoWithComfortLevelsAt(500, 1000, 2000);
            var measured = MpoWithComfortLevelsAt(500, 1000, 2000, 4000);
            Assert.Equal(measured[1000], reduced[1000]);
            Assert.Equal(measured[4000], reduced[4000]);
        }
    }
}
