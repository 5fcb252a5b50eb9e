using System;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Converts between a linear DSP level and dB SPL through one calibration point: a factor of
    /// ten in linear level is 20 dB.
    /// </summary>
    public class LevelConverter
    {
        private readonly double a, b;

        public LevelConverter(double dBSPL, double linear)
        {
            b = 20.0 / Math.Log(10);
            a = dBSPL - b * Math.Log(linear);
        }

        public double todBSPL(double linear) { return a + b * Math.Log(linear); }

        public double toLinear(double dBSPL) { return Math.Exp((dBSPL - a) / b); }
    }
}
