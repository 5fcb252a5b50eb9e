using System.Collections.Generic;
using System.Linq;
using CyveZo.Algorithm.Core.DspConverters;
using CyveZo.Algorithm.Dooku1;
using CyveZo.Ratatosk.Numeric;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class FeedbackGainTests
    {
        private static Curve Flat(double gain) => new Curve(new SortedList<double, double> { { 0, gain }, { 10000, gain } });

        [Fact]
        public void AfgcInitFreeLoopGainIsTheBulkFilterRaisedByTheFrontScale()
        {
            var flat = new Filter { FixedPointCoefficients = new[] { 1 << 23 } };
            var shaping = new[] { new ShapingCoefficients { Bandwidth = "8000Hz", B = flat, A = flat } };

            var variable = AfgcFixedFeedbackGainRecipe.AfgcFixedDfsInitfreeParamEncoder("8000Hz", shaping, 16000, new Vector(new double[] { 2000, 4000 }), 1);

            // The bulk filter gives |sin(w/2)|: -8.3 dB at an eighth of the sample rate, -3 dB at a quarter.
            var gains = ((int[])variable.Value).FromDSPdB24();
            Assert.Equal("afgc_fixed_loop_gain_dfs_initfree", variable.Name);
            Assert.InRange(gains[0], -5.8, -4.8);
            Assert.InRange(gains[1], -0.4, 0.4);
        }

        [Theory]
        [InlineData("Omni", DfsInitProp.DfsType.TypeOmni, 20.0)]
        [InlineData("AdaptiveDirectionality", DfsInitProp.DfsType.TypeOmniAndDual, 30.0)]
        [InlineData("AdaptiveDirectionality", DfsInitProp.DfsType.TypeOmni, null)]
        [InlineData("Telecoil", DfsInitProp.DfsType.TypeOmniAndDual, null)]
        public void MaximumStableGainIsTheCurveMeasuredForTheInputMode(string inputMode, DfsInitProp.DfsType mode, double? gain)
        {
            var calibration = new DfsCalibration { Mode = mode, Bandwidth = 8000, MaximumStableGainOmni = Flat(20), MaximumStableGainDual = Flat(30) };

            AfxdfsMaximumStableGain.SetupMaximumStableGainAfxMeasured(inputMode, calibration, 8000, out var measured);

            if (gain == null)
                Assert.Null(measured);
            else
                Assert.InRange(measured.Decibels.First(), gain.Value - 1, gain.Value + 1);
        }

        [Fact]
        public void MaximumStableGainIsTheLowerOfTheAfxAndTelecoilCurves()
        {
            var telecoil = new Curve(new SortedList<double, double> { { 0, 10 }, { 10000, 30 } });

            AfxdfsMaximumStableGain.SetupMaximumStableGainMeasured(false, Flat(20), telecoil, out var measured);

            Assert.Equal(new double[] { 10, 20 }, measured.Decibels.ToArray());
        }
    }
}
