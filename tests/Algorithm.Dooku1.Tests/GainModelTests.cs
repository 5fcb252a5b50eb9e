using System;
using CyveZo.Algorithm.Dooku1;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class GainModelTests
    {
        [Fact]
        public void ResponseCurveOfFlatGainsIsFlatAtThatGain()
        {
            var gains = new double[2, 17];
            for (var band = 0; band < 17; band++)
            {
                gains[1, band] = 10;
            }

            GainModel.ComputeWindow(31, out var window);
            GainModel.SetupFrequencies(20833, 50, 50, 10417, out var frequencies);
            GainModel.CalculateTargetResponseCurves(2, 31, 20833, 0.0, window, Matrix.Create(gains), frequencies, out var curves);

            Assert.All(curves(0, new[] { 250, 1000, 4000 }), dB => Assert.InRange(dB, -0.1, 0.1));
            Assert.All(curves(1, null), dB => Assert.InRange(dB, 9.9, 10.1));
            Assert.Throws<ArgumentOutOfRangeException>(() => curves(2, null));
        }

        [Fact]
        public void UnwarpedResponseMeetsTheGainsAtTheDesignFrequencies()
        {
            // 31 taps on a 20000 Hz rate place gain i at i * 625 Hz; -30 dB up to 4375 Hz, 0 dB above.
            var gains = new double[1, 17];
            for (var band = 0; band < 8; band++)
            {
                gains[0, band] = -30;
            }

            GainModel.ComputeWindow(31, out var window);
            GainModel.SetupFrequencies(20000, 50, 50, 10000, out var frequencies);
            GainModel.CalculateTargetResponseCurves(1, 31, 20000, 0.0, window, Matrix.Create(gains), frequencies, out var curves);

            var response = curves(0, new[] { 2500, 3750, 7500, 8750 });
            Assert.Equal(-30, response[0], 3);
            Assert.Equal(-30, response[1], 3);
            Assert.Equal(0, response[2], 3);
            Assert.Equal(0, response[3], 3);
        }
    }
}
