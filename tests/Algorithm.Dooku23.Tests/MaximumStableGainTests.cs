using System.Collections.Generic;
using System.Linq;
using CyveZo.Algorithm.Dooku3;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    [Property("InputMode", typeof(string), DefaultValue = "Omni")]
    [Property("Bandwidth", typeof(int), DefaultValue = 8000)]
    [Property("MieInputProductionOffset", typeof(double), DefaultValue = 0.0)]
    [Property("MaximumStableGainMieBlended", typeof(Curve))]
    [Property("DirectionalityBmnsMicrophoneNoiseLevelBoostEnable", typeof(bool), DefaultValue = false)]
    [Property("FixedDirectionalityBmnsMicrophoneNoiseLevelBoostEnable", typeof(bool), DefaultValue = false)]
    [Property("FixedDirectionalityBmnsPinnaRestorationMicrophoneNoiseLevelBoostEnable", typeof(bool), DefaultValue = false)]
    public class MeasuredMaximumStableGainInputs : BlackboardComponent
    {
    }

    public class MaximumStableGainTests
    {
        private static Curve Flat(double gain) => new Curve(new SortedList<double, double> { { 0, gain }, { 10000, gain } });

        [Fact]
        public void MeasuredMaximumStableGainFollowsTheInputModesCurve()
        {
            var blackboard = new Blackboard();
            blackboard.Add(new MeasuredMaximumStableGainInputs());
            blackboard.Add(new AfxdfsMaximumStableGain());
            new BlackboardsController().AddBlackboard(blackboard);
            var properties = blackboard.Properties;

            properties["DfsInitData"].Value = new DfsCalibration { Mode = DfsType.TypeOmniAndDual, Bandwidth = 8000, MaximumStableGainOmni = Flat(20), MaximumStableGainDual = Flat(30) };
            Assert.Equal(new double[] { 20, 20 }, ((Curve)properties["MaximumStableGainMeasured"].Value).Decibels.ToArray());

            // Adaptive directionality with the noise-level boost on is also limited by the omni path.
            properties["InputMode"].Value = "AdaptiveDirectionality";
            Assert.Equal(new double[] { 30, 30 }, ((Curve)properties["MaximumStableGainMeasured"].Value).Decibels.ToArray());
            properties["DirectionalityBmnsMicrophoneNoiseLevelBoostEnable"].Value = true;
            Assert.Equal(new double[] { 30, 20 }, ((Curve)properties["MaximumStableGainMeasured"].Value).Decibels.ToArray());

            // Without an omni curve the boosted dual input keeps the dual curve.
            properties["DfsInitData"].Value = new DfsCalibration { Mode = DfsType.TypeOmniAndDual, Bandwidth = 8000, MaximumStableGainDual = Flat(30) };
            Assert.Equal(new double[] { 30, 30 }, ((Curve)properties["MaximumStableGainMeasured"].Value).Decibels.ToArray());

            properties["Bandwidth"].Value = 10000;
            Assert.Null(properties["MaximumStableGainMeasured"].Value);
        }

        [Fact]
        public void MieBlendingIsAppliedWhenOnlyTheLastBandNeedsIt()
        {
            MieBlending.SyncMieBlending(new Vector(new[] { 1.0, 1.0, 1.0, 0.5 }), null, out var factor);

            // 0.5 is -6.02 dB, limited to -7 dB; the band before it is set too.
            Assert.Equal(new[] { 1.0, 1.0, 0.4467, 0.4467 }, factor.Select(d => System.Math.Round(d, 4)).ToArray());
        }

        [Fact]
        public void MieBlendedCurveRunsFromTheDualToTheMieCurveWithTheFactor()
        {
            var calibration = new DfsCalibration { MaximumStableGainDual = Flat(20), MaximumStableGainMie = Flat(40) };

            MieBlending.CalculateResultingMieBlendingMaximumStableGain(new Vector(new[] { 0.0, 1.0 }), calibration, new[] { 5000 }, -2, out var blended);

            Assert.Equal(new[] { 20.0, 38.0 }, blended.Decibels.Select(d => System.Math.Round(d, 6)).ToArray());
        }
    }
}
