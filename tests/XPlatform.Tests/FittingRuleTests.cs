using System;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.FittingRules.Proprietary;
using CyveZo.XPlatform.FittingRules.ThirdParty;
using Xunit;

namespace XPlatform.Tests
{
    public class FittingRuleTests
    {
        internal static Audiogram FlatLoss(double thresholds)
        {
            var audiogram = new Audiogram(EarSide.Right, new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 });
            foreach (var point in audiogram.AirConduction.CurvePoints)
            {
                point.Intensity = thresholds;
            }

            return audiogram;
        }

        private static void AssertMoreGainForSoftThanLoudInput(IFittingRule rule)
        {
            rule.Process();
            // A collection walks the heap, so a library call that wrote past the wrapper's buffers crashes here.
            GC.Collect();

            var targets = rule.GetTargets();
            var soft = targets.GetCurveByInputLevel(InputLevel.Soft);
            var loud = targets.GetCurveByInputLevel(InputLevel.Loud);
            Assert.False(double.IsNaN(soft[1000]));
            Assert.True(soft[1000] > loud[1000]);
        }

        [Fact]
        public void AudiogramPlusPrescribesMoreGainForSoftThanLoudInput()
        {
            AssertMoreGainForSoftThanLoudInput(new AudiogramPlus(FlatLoss(50)));
        }

        [Fact]
        public void OneCcRearTargetOffsetsKeepTheNaturalEarOffsetsAfterProcess()
        {
            foreach (var rule in new FittingRule[] { new AudiogramPlus(FlatLoss(50)), new BAFA(FlatLoss(50)) })
            {
                rule.SetCouplerType(CouplerTypes._1CC);
                rule.Process();

                // The 1cc rear offset is the input level plus the natural-ear offset at 2 kHz.
                var soft = rule.RearTargetsOffsets.GetCurveByInputLevel(InputLevel.Soft);
                Assert.Equal(50 + rule.NaturalEarOffsets[2000], soft[2000]);
                Assert.NotEqual(0, rule.NaturalEarOffsets[2000]);
            }
        }

        [Fact]
        public void NalNl1TargetsComeFromTheLibraryForTheAudiogram()
        {
            AssertMoreGainForSoftThanLoudInput(new NAL(FlatLoss(60)));
        }

        [Fact]
        public void NalNl2TargetsComeFromTheLibraryForTheAudiogram()
        {
            AssertMoreGainForSoftThanLoudInput(new NAL_NL2(FlatLoss(60)));
        }

        [Fact]
        public void NalRpGivesTheSameGainAtEveryLevelFromThePtaFormula()
        {
            var rule = new NAL_RP(FlatLoss(70));

            rule.Process();

            // 0.15 x PTA 70 + 0.2 x (70 - 60) + 0.31 x 70 + the 1 kHz offset of 1 dB = 35.2, in whole dB
            var targets = rule.GetTargets();
            Assert.Equal(35, targets.GetCurveByInputLevel(InputLevel.Soft)[1000]);
            Assert.Equal(35, targets.GetCurveByInputLevel(InputLevel.Loud)[1000]);
        }

        [Fact]
        public void NalRpAddsNoProfoundLossCorrectionAtFrequenciesOutsideItsTable()
        {
            var rule = new NAL_RP(FlatLoss(100));

            rule.Process();

            // 0.15 x PTA 100 + 0.2 x (100 - 60) + 0.31 x 100 = 54; 750 Hz has neither an offset nor a
            // correction for the 100 dB HL range at 2 kHz.
            Assert.Equal(54, rule.GetTargets().GetCurveByInputLevel(InputLevel.Soft)[750]);
        }

        [Fact]
        public void SpeechWeightedOffsetsOnConversationalCurvesAreScaledOverTheTwentyDbLevelGap()
        {
            var frequencies = new short[] { 1000 };
            CurveCollection Curves(double soft, double medium, double loud) => new CurveCollection
            {
                new DomainCurve(CurveType.HL, frequencies, InputLevel.Soft, soft),
                new DomainCurve(CurveType.HL, frequencies, InputLevel.Medium, medium),
                new DomainCurve(CurveType.HL, frequencies, InputLevel.Loud, loud)
            };
            var rule = new NAL_RP(FlatLoss(70)) { CanGenerateSpeechTargets = false, CurveConfig = PowerBands.ThreePowerBands_507090, SpeechWeightedOffsets = Curves(2, 2, 2) };
            var targets = Curves(30, 20, 14);

            rule.ApplySpeechWeightedNoiseOffsets(ref targets);

            // 30 - (30 - 20) x 2 / 20 at 50/70/90 dB input
            Assert.Equal(29, targets.GetCurveByInputLevel(InputLevel.Soft)[1000], 6);
        }
    }
}
