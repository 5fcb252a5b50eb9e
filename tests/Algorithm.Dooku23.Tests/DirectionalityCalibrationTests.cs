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
    }
}
