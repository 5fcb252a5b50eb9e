// Stand-in for the NAL-NL3 .NET prescription library (namespace NALNL3), which no registry serves:
// the target calls and result classes that 376_CyveZoXPlatformFittingRulesThird uses. Targets are
// plain level-dependent gains from the air-conduction thresholds, not the NAL-NL3 formula.
using System;
using System.Linq;

namespace NALNL3
{
    public class RealEarTargets
    {
        public double[] Levels { get; set; }
        public double[] Frequencies { get; set; }
        public double[,] REIGValues { get; set; }
        public double[,] REAGValues { get; set; }
        public double[] RESRValues { get; set; }
    }

    public class CouplerTargets
    {
        public double[] Levels { get; set; }
        public double[] Frequencies { get; set; }
        public double[,] TwoCCValues { get; set; }
        public double[] SSPLValues { get; set; }
    }

    public class RealEarResults
    {
        public RealEarTargets RealEarTargetsLeft { get; set; }
        public RealEarTargets RealEarTargetsRight { get; set; }
    }

    public class CouplerResults
    {
        public CouplerTargets CouplerTargetsLeft { get; set; }
        public CouplerTargets CouplerTargetsRight { get; set; }
    }

    public static class NL3
    {
        /// <summary>Frequencies of every result and transform, in ascending order.</summary>
        internal static readonly double[] Frequencies = { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 };

        public static RealEarResults GenerateRealEarTargets(User user, TargetParameters targetParameters, AudiometricMeasures measures,
            Devices devices, RealEarAcoustics realEarAcoustics)
        {
            return new RealEarResults
            {
                RealEarTargetsLeft = RealEar(targetParameters, measures.Left, devices.Left, realEarAcoustics.Left),
                RealEarTargetsRight = RealEar(targetParameters, measures.Right, devices.Right, realEarAcoustics.Right)
            };
        }

        public static CouplerResults GenerateCouplerTargets(User user, TargetParameters targetParameters, AudiometricMeasures measures,
            Devices devices, CouplerAcoustics couplerAcoustics, RealEarAcoustics realEarAcoustics)
        {
            return new CouplerResults
            {
                CouplerTargetsLeft = Coupler(RealEar(targetParameters, measures.Left, devices.Left, realEarAcoustics.Left), couplerAcoustics.Left),
                CouplerTargetsRight = Coupler(RealEar(targetParameters, measures.Right, devices.Right, realEarAcoustics.Right), couplerAcoustics.Right)
            };
        }

        /// <summary>Pads or cuts measured values to one per frequency.</summary>
        internal static double[] Fit(double[] values)
        {
            return Frequencies.Select((_, i) => values != null && i < values.Length ? values[i] : 0).ToArray();
        }

        private static RealEarTargets RealEar(TargetParameters parameters, AudiometricThresholds thresholds, Device device, REUR reur)
        {
            var levels = parameters.Levels;
            var reurValues = reur?.REURValues ?? new double[Frequencies.Length];
            var targets = new RealEarTargets
            {
                Levels = levels,
                Frequencies = Frequencies,
                REIGValues = new double[levels.Length, Frequencies.Length],
                REAGValues = new double[levels.Length, Frequencies.Length],
                RESRValues = new double[Frequencies.Length]
            };
            var aided = device is HearingAid;
            for (var f = 0; f < Frequencies.Length; f++)
            {
                var htl = Threshold(thresholds, Frequencies[f]);
                for (var l = 0; l < levels.Length; l++)
                {
                    // Half the loss, less gain for louder input (compression above 65 dB).
                    var gain = aided ? Math.Round(Math.Max(0, 0.5 * htl - 0.3 * (levels[l] - 65)), 1) : 0;
                    targets.REIGValues[l, f] = gain;
                    targets.REAGValues[l, f] = gain + reurValues[f];
                }
                targets.RESRValues[f] = aided ? Math.Round(Math.Min(130, 95 + 0.25 * htl), 1) : 0;
            }
            return targets;
        }

        private static CouplerTargets Coupler(RealEarTargets realEar, RECD recd)
        {
            var recdValues = recd?.RECDValues ?? new double[Frequencies.Length];
            var targets = new CouplerTargets
            {
                Levels = realEar.Levels,
                Frequencies = Frequencies,
                TwoCCValues = new double[realEar.Levels.Length, Frequencies.Length],
                SSPLValues = new double[Frequencies.Length]
            };
            for (var f = 0; f < Frequencies.Length; f++)
            {
                for (var l = 0; l < realEar.Levels.Length; l++)
                {
                    targets.TwoCCValues[l, f] = realEar.REAGValues[l, f] - recdValues[f];
                }
                targets.SSPLValues[f] = realEar.RESRValues[f] - recdValues[f];
            }
            return targets;
        }

        /// <summary>
        /// Threshold at a frequency, interpolated on a log-frequency scale from the air-conduction
        /// values; values of 999 or more mark a frequency that was not measured.
        /// </summary>
        private static double Threshold(AudiometricThresholds thresholds, double frequency)
        {
            var points = thresholds == null ? Array.Empty<(double F, double Db)>() :
                thresholds.AirConductionFrequencies.Zip(thresholds.AirConductionIntensities, (f, db) => (F: f, Db: db))
                    .Where(p => p.Db < 999).OrderBy(p => p.F).ToArray();
            if (points.Length == 0)
            {
                return 0;
            }
            if (frequency <= points[0].F)
            {
                return points[0].Db;
            }
            if (frequency >= points[^1].F)
            {
                return points[^1].Db;
            }
            var upper = Array.FindIndex(points, p => p.F >= frequency);
            var (lo, hi) = (points[upper - 1], points[upper]);
            var t = Math.Log(frequency / lo.F) / Math.Log(hi.F / lo.F);
            return lo.Db + t * (hi.Db - lo.Db);
        }
    }
}
