using System;
using CyveZo.Algorithm.Dooku3;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class DfsModellerTests
    {
        [Fact]
        public void FeedbackPathModellerFitsMeasuredPath()
        {
            // A measured path: 3 samples of bulk delay, then a decaying resonance of third order.
            var path = Matlab.filter(new Vector(new[] { 0, 0, 0, 0.2, 0.5, -0.3, 0.1, 0.05 }), new Vector(new[] { 1, -1.2, 0.6, -0.1 }), new Vector(64) { [0] = 1 });
            var modeller = new DfsModeller2();

            modeller.FastFit(path, new[] { 6, 2 }, null, null, 2.0, out var b, out var a, out var bulkDelay);

            Assert.True(Matlab.max(Matlab.abs(Matlab.roots(a))) < modeller.MaxAbsPole);
            var f = Matlab.linspace(0, 127, 128) * (Math.PI / 128);
            var model = new Vector(bulkDelay + b.Length);
            model[slice.init(bulkDelay, b.Length, 1)] = b;
            var error = Matlab.abs(Matlab.freqz(path, 1, f) - Matlab.freqz(model, a, f));
            // Inside the band the modeller keeps (0.7-9.3 kHz at 20.8 kHz) the fit stays 10 dB under the path.
            var band = Matlab.find((f > 0.2) & (f < 2.8));
            Assert.True(Matlab.sum(Matlab.pow(error[band], 2)) < 0.1 * Matlab.sum(Matlab.pow(Matlab.abs(Matlab.freqz(path, 1, f))[band], 2)));
        }

        [Fact]
        public void GaussNewtonFitWithoutAStartVectorRecoversTheFilter()
        {
            // b = z^-1 (0.5 + 0.3 z^-1), a = 1 - 0.5 z^-1; with no start vector the IGN fit starts from a least-squares fit.
            var w = Matlab.linspace(0, 127, 128) * (Math.PI / 128);
            var g = Matlab.freqz(new Vector(new[] { 0, 0.5, 0.3 }), new Vector(new[] { 1, -0.5 }), w);
            var invFreqz = new Invfreqz();

            invFreqz.my_invfreqz(g, w, 1, 1, 1, Vector.Ones(128), FreqStyle.IGN);

            Assert.Equal(-0.5, invFreqz.aCoeff[1], 3);
            Assert.Equal(0.5, invFreqz.bCoeff[1], 3);
            Assert.Equal(0.3, invFreqz.bCoeff[2], 3);
        }

        [Fact]
        public void PathWithAPeakInItsTailIsRefusedAsNoisy()
        {
            // The tail (from 80 % of the path on) holds the path's largest peak: not 20 dB below it.
            var path = new Vector(64) { [3] = 0.1, [60] = 0.5 };

            var ex = Assert.Throws<DfsModellerException>(() => new DfsModeller2().FastFit(path, new[] { 6, 2 }, null, null, 2.0, out _, out _, out _));

            Assert.Equal(DfsInitErrorCode.DFSInitNoisyF, ex.Data["StatusCode"]);
            Assert.False(string.IsNullOrEmpty(ex.Message));
        }
    }
}
