using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.InSitu;
using CyveZo.Fuse.Support;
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

            // A skip leaves the frequency unmarked and goes on to the next octave.
            server.Skip();
            Assert.Single(audiometer.Marked);
            Assert.Equal((4000d, 45d), (audiometer.Frequency, audiometer.Intensity));
        }
    }

    /// <summary>
    /// 234's tone levels for a threshold (InSituController over InSituMeasurement, as the in-situ dialog's view model
    /// builds them on the framework controller's in-situ program) on an instrument that plays 3 to 112 dB, 102 dB at 250 Hz.
    /// </summary>
    [Collection("Logger")]
    public class InSituControllerTests
    {
        private static IFrameWorkController Instrument()
        {
            string frequency = "1000";
            IRatatoskProperty Property(string id) => TalrelioTests.FakeSession.With<IRatatoskProperty>(new()
            {
                ["Set"] = a =>
                {
                    if (id == "InSitu.ToneFrequency")
                        frequency = (string)a[0];
                    return false;
                },
                ["Get"] = _ => id == "InSitu.ToneFrequency" ? frequency : id == "InSitu.MaximumAmplitude" ? (frequency == "250" ? 102 : 112) : 3,
            });
            var program = TalrelioTests.FakeSession.With<IRatatoskProgram>(new()
            {
                ["DoesPropertyExistOnProgram"] = a => new[] { "InSitu.ToneFrequency", "InSitu.MaximumAmplitude", "InSitu.MinimumAmplitude" }.Contains(a[0]),
                ["GetPropertyObject"] = a => Property((string)a[0]),
            });
            return TalrelioTests.FakeSession.With<IFrameWorkController>(new() { ["CreateInsituProgram"] = _ => program });
        }

        [Fact]
        public void LevelsStepOnTheFiveDecibelGridWithinTheInstrumentAndStopAt95UntilTheExtendedRangeIsAcknowledged()
        {
            Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = AppContext.BaseDirectory;
            InSituManager.Reset();
            var session = TalrelioTests.FakeSession.With(new() { ["get_Preferences"] = _ => new Preferences() });
            var right = new InSituController(new InSituMeasurement(Instrument(), EarSide.RIGHT_EAR), session, EarSide.RIGHT_EAR, ConfigMan.Instance.StrServiceManager);
            var levels = new List<double>();
            right.IntensityChanged += (s, e) => levels.Add(e.NewValue);

            // The instrument's nine frequencies, the lowest first; its 3..102 dB at 250 Hz taken inward to the grid.
            Assert.Equal(new double[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 }, right.Frequencies.Select(f => f.Value));
            Assert.Equal((250d, 5d, 100d), (right.SelectedFrequency.Value, right.SelectedIntensity.Value, right.Intensities.Last().Value));

            // A level off the grid is not taken; stepping past 95 dB falls back until the warning is acknowledged.
            right.SetPoint(1000, 92);
            Assert.Equal((1000d, 5d), (right.SelectedFrequency.Value, right.SelectedIntensity.Value));
            right.SetPoint(1000, 90);
            right.IncrementIntensity();
            right.IncrementIntensity();
            Assert.Equal(95d, right.SelectedIntensity.Value);
            InSituManager.HasAcknowledgedExtRangeWarning = true;
            right.IncrementIntensity();
            right.IncrementIntensity();
            right.IncrementIntensity();
            Assert.False(right.CanIncrementIntensity());
            // (The first, 5 dB, is the level kept when 1000 Hz's levels replaced 250 Hz's.)
            Assert.Equal(new double[] { 5, 90, 95, 100, 95, 100, 105, 110 }, levels);

            // Back at 250 Hz the level drops to the most the instrument plays there.
            right.SetPoint(250, 110);
            Assert.Equal((250d, 100d), (right.SelectedFrequency.Value, right.SelectedIntensity.Value));
            InSituManager.Reset();
        }

        [Fact]
        public void MaskingIsAskedForWhenTheEarsDifferByFiftyDecibelsAtAFrequencyOfEither()
        {
            Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = AppContext.BaseDirectory;
            SysCurve Curve(params (double Frequency, double Level)[] points)
            {
                var curve = new SysCurve();
                foreach (var p in points)
                    curve.Pairs.Add(p.Frequency, new SysCurvePoint(p.Frequency, p.Level));
                return curve;
            }
            var right = Curve((500, 20), (1000, 30), (2000, 40));

            Assert.False(InSituManager.IsMaskingNeeded(right, Curve((500, 60), (1000, 75), (2000, 89))));
            // 1500 Hz is the left ear's alone: the right ear is read there between its own points (about 35 dB).
            Assert.True(InSituManager.IsMaskingNeeded(right, Curve((500, 60), (1500, 90), (2000, 80))));
            Assert.False(InSituManager.IsMaskingNeeded(right, null));
        }
    }
}
