using System;
using System.Linq;
using CyveZo.Algorithm.Palpatine6;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class DfsModellerTests
    {
        [Fact]
        public void FastFitModelsMeasuredFeedbackPath()
        {
            // A measured path: 3 samples of bulk delay, then a decaying resonance of third order.
            var path = Matlab.filter(new Vector(new[] { 0, 0, 0, 0.2, 0.5, -0.3, 0.1, 0.05 }), new Vector(new[] { 1, -1.2, 0.6, -0.1 }), new Vector(64) { [0] = 1 });
            var modeller = new DfsModeller2();

            modeller.FastFit(path, new[] { 6, 2 }, null, null, 2.0, out var b, out var a, out var bulkDelay);

            Assert.InRange(bulkDelay, 1, 4);
            Assert.True(Matlab.max(Matlab.abs(Matlab.roots(a))) < modeller.MaxAbsPole);
            var f = Matlab.linspace(0, modeller.Nbins - 1, modeller.Nbins) * (Math.PI / modeller.Nbins);
            // The modeller fits the response within its band window.
            var measured = Matlab.freqz(path, 1, f) * modeller.GetCosineTaperedWindow(f);
            var error = DfsModeller2.EvaluateCoefficients(b, a, bulkDelay, measured, new Vector(f.Length, 1.0), f, DfsModeller2.Opticrit.output_error);
            // A reduced-order model: the output error stays 10 dB under the path's power.
            Assert.True(error < 0.1 * Matlab.sum(Matlab.pow(Matlab.abs(measured), 2)) / f.Length);
        }

        [Fact]
        public void FitFindsMorePolesThanZeroPositions()
        {
            // One zero after one sample of delay, four poles: the denominator reaches past the numerator's powers.
            var f = Matlab.linspace(0, 63, 64) * (Math.PI / 64);
            var g = Matlab.freqz(new Vector(new[] { 0, 0.5 }), new Vector(new[] { 1, -0.5, 0.2, -0.1, 0.05 }), f);
            var fit = new invfreqz();

            fit.my_invfreqz(g, f, 0, 4, 1, new Vector(f.Length, 1.0), FreqStyle.LSQP);

            Assert.Equal(new[] { 1, -0.5, 0.2, -0.1, 0.05 }, fit.aCoeff.ToArray(), (x, y) => Math.Abs(x - y) < 1e-6);
        }
    }
}
