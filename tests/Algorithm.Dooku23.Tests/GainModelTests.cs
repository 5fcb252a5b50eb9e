using System.Linq;
using CyveZo.Algorithm.Dooku3;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class GainModelTests
    {
        [Fact]
        public void WarpedFilterFollowsTheGainRow()
        {
            // 31 taps take 17 gains; row 0 is flat at 10 dB, row 1 rises from 0 to 16 dB.
            var gains = new Matrix(2, 17);
            for (var i = 0; i < 17; i++)
            {
                gains[0, i] = 10;
                gains[1, i] = i;
            }
            GainModel.ComputeWindow(31, out var window);
            GainModel.SetupFrequencies(20833, 50, 50, 10417, out var frequencies);

            GainModel.CalculateInitialResponseCurves(2, 31, 20833, 0.6, window, gains, frequencies, out var curves);

            var flat = curves(0, null);
            Assert.Equal(50, flat.Length);
            Assert.All(flat, g => Assert.InRange(g, 9.5, 10.5));
            var rising = curves(1, new[] { 200, 8000 });
            Assert.True(rising[1] - rising[0] > 6);
            Assert.Throws<System.ArgumentOutOfRangeException>(() => curves(2, null));
        }

        [Fact]
        public void UnwarpedResponseMeetsTheGainsAtTheDesignFrequencies()
        {
            // 31 taps on a 20000 Hz rate place gain i at i * 625 Hz; -30 dB up to 4375 Hz, 0 dB above.
            var gains = new Matrix(1, 17);
            for (var i = 0; i < 8; i++)
            {
                gains[0, i] = -30;
            }
            GainModel.ComputeWindow(31, out var window);
            GainModel.SetupFrequencies(20000, 50, 50, 10000, out var frequencies);

            GainModel.CalculateInitialResponseCurves(1, 31, 20000, 0.0, window, gains, frequencies, out var curves);

            var response = curves(0, new[] { 2500, 3750, 7500, 8750 });
            Assert.Equal(-30, response[0], 3);
            Assert.Equal(-30, response[1], 3);
            Assert.Equal(0, response[2], 3);
            Assert.Equal(0, response[3], 3);
        }
    }
}
