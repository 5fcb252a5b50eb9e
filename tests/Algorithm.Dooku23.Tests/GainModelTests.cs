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
    }
}
