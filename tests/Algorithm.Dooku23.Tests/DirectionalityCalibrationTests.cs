using System;
using System.Linq;
using CyveZo.Algorithm.Dooku2;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class DirectionalityCalibrationTests
    {
        [Fact]
        public void DelayOfTheCrossSpectrumIsFoundInMicroseconds()
        {
            // f(w)r(w)* of a 2-sample lag is e^{-2jw}: at 20 kHz that is -100 µs.
            var w = Enumerable.Range(0, 64).Select(i => i * Math.PI / 64).ToArray();
            var re = new Vector(w.Select(x => Math.Cos(-2 * x)).ToArray());
            var im = new Vector(w.Select(x => Math.Sin(-2 * x)).ToArray());

            var delay = DirectionalityCalibrationFilterDesign.PerformDelayCalculation(20000, 128, Vector.Ones(64), re, im);

            Assert.Equal(-100, delay, 6);
        }
    

        [Fact]
        public void FilterDesignFitsTheFrontToRearResponse()
        {
            // Both microphones at about 20 dB SPL; the front is the rear through 0.5 + 0.3 z^-1.
            var w = Enumerable.Range(0, 64).Select(i => i * Math.PI / 64).ToArray();
            var power = Vector.Ones(64) * 1.2e-5;
            var re = new Vector(w.Select(x => 1.2e-5 * (0.5 + 0.3 * Math.Cos(x))).ToArray());
            var im = new Vector(w.Select(x => -1.2e-5 * 0.3 * Math.Sin(x)).ToArray());

            var filter = new DirectionalityCalibrationFilterDesign(false)
                .PerformFilterDesign(power, power.Clone(), re, im, Vector.Ones(64), 0, Vector.Ones(64), Vector.Ones(64));

            // Any stable pole a fits: B(z)/(1 + a z^-1) is the target when B = (0.5 + 0.3 z^-1)(1 + a z^-1).
            var a = filter.A[0];
            Assert.InRange(Math.Abs(a), 0, 0.97);
            Assert.Equal(0.5, filter.B[0], 3);
            Assert.Equal(0.3 + 0.5 * a, filter.B[1], 3);
            Assert.Equal(0.3 * a, filter.B[2], 3);
            Assert.Throws<CyveZo.Algorithm.Core.AlgorithmException>(() => new DirectionalityCalibrationFilterDesign(false)
                .PerformFilterDesign(power * 1e-4, power, re, im, Vector.Ones(64), 0, Vector.Ones(64), Vector.Ones(64)));
        }
    }
}
