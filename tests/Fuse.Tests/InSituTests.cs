using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.InSitu;
using Xunit;

namespace Fuse.Tests
{
    /// <summary>
    /// 234's guided threshold search (GuidedModeServer) on an audiometer client: octaves from 250 to
    /// 8000 Hz with their inter-octaves, levels 0 to 120 dB.
    /// </summary>
    public class InSituTests
    {
        private class Audiometer : IGuidedModeClient
        {
            private static readonly double[] Octaves = { 250, 500, 1000, 2000, 4000, 8000 };
            private static readonly double[] InterOctaves = { 750, 1500, 3000, 6000 };
            public double Frequency = 1000, Intensity = 40;
            public readonly Dictionary<double, double> Marked = new Dictionary<double, double>();

            public double GetCurrentIntensity() => Intensity;
            public double GetMaxIntensity() => 120;
            public double GetMinIntensity() => 0;
            public double GetCurrentFrequency() => Frequency;
            public double GetMaxFrequency() => Octaves.Last();
            public double GetMinFrequency() => Octaves.First();
            public void SetIntensity(double value) => Intensity = value;
            public void SetFrequency(double value) => Frequency = value;
            public void MarkResponse() => Marked[Frequency] = Intensity;
            public void MarkNoResponse() => Marked.Remove(Frequency);
            public double GetOctaveAbove(double reference) => Octaves.Where(f => f > reference).DefaultIfEmpty(double.NaN).First();
            public double GetOctaveBelow(double reference) => Octaves.Where(f => f < reference).DefaultIfEmpty(double.NaN).Last();
            public double GetInterOctaveAbove(double reference) => InterOctaves.Where(f => f > reference).DefaultIfEmpty(double.NaN).First();
            public double GetInterOctaveBelow(double reference) => InterOctaves.Where(f => f < reference).DefaultIfEmpty(double.NaN).Last();
            public bool IsInterOctave(double frequency) => InterOctaves.Contains(frequency);
            public double GetMarkedIntensity(double frequency) => Marked.TryGetValue(frequency, out var level) ? level : double.NaN;
        }

        [Fact]
        public void AThresholdIsMarkedOnceALevelIsHeardThreeTimesAndTheNextOctaveStartsTenAbove()
        {
            var audiometer = new Audiometer();
            var server = new GuidedModeServer(audiometer);
            // Heard goes 10 down, a miss after a hit 5 up: 40 heard, 30 missed, 35 heard, 25 and 30
            // missed, 35 heard, 25 and 30 missed, 35 heard a third time.
            var answers = new Action[] { server.Heard, server.Missed, server.Heard, server.Missed, server.Missed, server.Heard, server.Missed, server.Missed };
            var levels = new double[] { 30, 35, 25, 30, 35, 25, 30, 35 };
            for (var i = 0; i < answers.Length; i++)
            {
                answers[i]();
                Assert.Equal((1000d, levels[i]), (audiometer.Frequency, audiometer.Intensity));
                Assert.Empty(audiometer.Marked);
            }

            server.Heard();

            var marked = Assert.Single(audiometer.Marked);
            Assert.Equal((1000d, 35d), (marked.Key, marked.Value));
            Assert.Equal((2000d, 45d), (audiometer.Frequency, audiometer.Intensity));
        }
    }
}
