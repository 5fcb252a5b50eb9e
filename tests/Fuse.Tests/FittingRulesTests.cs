using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingRules;
using Xunit;

namespace Fuse.Tests
{
    public class FittingRulesTests
    {
        private static Audiogram Audiogram(double loss)
        {
            var audiogram = new Audiogram(EarSide.RIGHT_EAR);
            foreach (double frequency in audiogram.AirConduction.Pairs.Keys.ToList())
            {
                audiogram.AirConduction.Pairs[frequency] = new SysCurvePoint(frequency, loss + frequency / 500);
            }

            return audiogram;
        }

        private static CurveCollection Targets(System.Func<Audiogram, IFittingRule> create, double loss)
        {
            IFittingRule rule = create(Audiogram(loss));
            rule.SetInputLevels(new List<InputLevels> { InputLevels.DB50, InputLevels.DB65, InputLevels.DB80 });
            rule.Process();
            return rule.Targets;
        }

        public static IEnumerable<object[]> Rules()
        {
            yield return new object[] { "NAL-RP", (System.Func<Audiogram, IFittingRule>)(a => new NAL_RP(a)) };
            yield return new object[] { "NAL", (System.Func<Audiogram, IFittingRule>)(a => new NAL(a)) };
            yield return new object[] { "NAL-NL2", (System.Func<Audiogram, IFittingRule>)(a => new NAL_NL2(a, a)) };
            yield return new object[] { "DSL", (System.Func<Audiogram, IFittingRule>)(a => new DSL(a)) };
            yield return new object[] { "DSL v5", (System.Func<Audiogram, IFittingRule>)(a => new DSLv5(a, AdultChild.Adult)) };
        }

        [Theory]
        [MemberData(nameof(Rules))]
        public void EachRuleGivesMoreGainForMoreLoss(string rule, System.Func<Audiogram, IFittingRule> create)
        {
            CurveCollection mild = Targets(create, 30);
            CurveCollection severe = Targets(create, 60);
            // A collection walks the heap, so a library call that wrote past a wrapper's buffer crashes here.
            System.GC.Collect();

            Assert.True(mild.Count > 0, rule);
            SysCurve mildCurve = mild.First(c => c.AssignedFrequencies.Contains(2000));
            SysCurve severeCurve = severe.GetCurveByInputLevel(mildCurve.SoundInputLevel);
            Assert.True(severeCurve[2000] > mildCurve[2000], rule + ": " + mildCurve[2000] + " / " + severeCurve[2000]);
        }

        private static SysCurve SafeMpo(double loss)
        {
            // NAL-RP prescribes its MPO from 229's safe-MPO table after the targets, as its Process runs.
            var audiogram = new Audiogram(EarSide.RIGHT_EAR);
            foreach (double frequency in audiogram.AirConduction.Pairs.Keys.ToList())
            {
                audiogram.AirConduction.Pairs[frequency] = new SysCurvePoint(frequency, loss);
            }

            IFittingRule rule = new NAL_RP(audiogram);
            rule.SetInputLevels(new List<InputLevels> { InputLevels.DB50, InputLevels.DB65, InputLevels.DB80 });
            rule.Process();
            return rule.MPO;
        }

        [Fact]
        public void TheSafeMpoFollowsTheThresholdRowInFiveDecibelSteps()
        {
            // The row of 229's safe-MPO table is the threshold truncated to a multiple of 5: 62 dB takes the 60 dB
            // row, and a louder row prescribes a higher MPO.
            SysCurve sixty = SafeMpo(60);
            SysCurve sixtyTwo = SafeMpo(62);
            SysCurve thirty = SafeMpo(30);

            Assert.Equal(sixty[1000], sixtyTwo[1000]);
            Assert.Equal(sixty[2000], sixtyTwo[2000]);
            Assert.True(sixty[1000] > thirty[1000], thirty[1000] + " / " + sixty[1000]);
            Assert.True(sixty[2000] > thirty[2000], thirty[2000] + " / " + sixty[2000]);
        }

        [Theory]
        [InlineData(Acoustic_Transform_Procedures.HA1_TIP, 0, EarPiece.FoamTip)]
        [InlineData(Acoustic_Transform_Procedures.HA2_TIP, 1, EarPiece.FoamTip)]
        [InlineData(Acoustic_Transform_Procedures.HA1_MOLD, 0, EarPiece.OwnMold)]
        [InlineData(Acoustic_Transform_Procedures.HA2_MOLD, 1, EarPiece.OwnMold)]
        public void NalNl2GivesTheLibraryTheRecdCouplerFromHa1OrHa2AndTheEarpieceFromTipOrMold(Acoustic_Transform_Procedures transducer, int coupler, EarPiece earPiece)
        {
            // The NAL-NL2 library takes the RECD's coupler as 0 for HA1 and 1 for HA2, and its earpiece as foam tip or own mold.
            var rule = new NAL_NL2(Audiogram(40), Audiogram(40)) { RECD = new RealEarMeasurementData(EarSide.RIGHT_EAR) { Transducer = transducer } };
            rule.SetInputLevels(new List<InputLevels> { InputLevels.DB50, InputLevels.DB65, InputLevels.DB80 });
            rule.Process();

            object wrapper = typeof(NAL_NL2).GetField("_NL2wrapper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(rule);
            Assert.Equal(coupler, (int)wrapper.GetType().GetField("RefCoupler").GetValue(wrapper));
            Assert.Equal((int)earPiece, (int)wrapper.GetType().GetField("EarPiece").GetValue(wrapper));
        }
    }
}
