using System.Collections.Generic;
using System.Linq;

using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.Support
{
    /// <summary>
    /// Recommends a frequency-lowering level (the ID of a FreqLow.Level value) from the steepest
    /// octave slope of an air-conduction audiogram, "LevelOff" when none fits (used by
    /// 001's advanced-features page; follows 112's twin, over
    /// this part's curve and AudiogramSlopeCalculator).
    /// </summary>
    public class FrequencyLoweringLevelRecommender
    {
        const int MIN_MEASUR_COUNT = 3;
        const int SLOPE_INCREASE_THRESHOLD = 10;
        const int STRONG_FREQUENCY_THRESHOLD = 2000;
        const int MODERATE_FREQUENCY_THRESHOLD = 2000;
        const int MILD_FREQUENCY_THRESHOLD = 4000;
        const int Off_INTENCITY_THRESHOLD = 65;
        const int INVALID_FREQUENCY = -1;

        readonly AudiogramSlopeCalculator _AudiogramSlopeCalculator;
        readonly List<SysCurvePoint> _Points;

        public FrequencyLoweringLevelRecommender(SysCurve audiogramCurve)
        {
            _Points = audiogramCurve == null ? new List<SysCurvePoint>() : audiogramCurve.Pairs.Values.Where(p => p != null && !double.IsNaN(p.Intensity)).ToList();
            if (_Points.Count >= MIN_MEASUR_COUNT)
            {
                _AudiogramSlopeCalculator = new AudiogramSlopeCalculator(audiogramCurve);
            }
        }

        public string Recommend()
        {
            // Off when there are too few points for a slope, and for flat audiograms (none above 65 dB).
            if (_Points.Count >= MIN_MEASUR_COUNT && _Points.Any(x => x.Intensity > Off_INTENCITY_THRESHOLD))
            {
                double maxSlope = _AudiogramSlopeCalculator.GetMaxSlopeAtOrAboveFreq(0);
                int startFrequencyOfMaxSlope = _AudiogramSlopeCalculator.FindStartFrequencyOfMaximumSlopeAtOrAbove(0);

                if (maxSlope != double.MinValue && startFrequencyOfMaxSlope != INVALID_FREQUENCY && !IsNotchAudiogram(maxSlope, startFrequencyOfMaxSlope))
                {
                    return GetFrequencyLoweringValue(maxSlope, startFrequencyOfMaxSlope);
                }
            }
            return "LevelOff";
        }

        /// <summary>
        /// A point past the steepest section more than 10 dB below where that section ends.
        /// </summary>
        private bool IsNotchAudiogram(double maxSlope, int startFrequencyOfMaxSlope)
        {
            List<SysCurvePoint> fromMaxSlope = _Points.Where(x => x.Frequency >= startFrequencyOfMaxSlope).ToList();
            if (fromMaxSlope.Count > 1)
            {
                int endFrequencyOfMaxSlope = _AudiogramSlopeCalculator.FindEndFrequencyOfMaxSlope();
                double intensityOfWorstSlopeSectionEnd = fromMaxSlope.First().Intensity + maxSlope;
                return fromMaxSlope.Any(x => x.Frequency > endFrequencyOfMaxSlope && x.Intensity < intensityOfWorstSlopeSectionEnd - SLOPE_INCREASE_THRESHOLD);
            }
            return false;
        }

        private string GetFrequencyLoweringValue(double maxSlope, int startFrequencyOfMaxSlope)
        {
            // Only a maximum slope more than 10 above the average gives a level other than off.
            if (maxSlope > _AudiogramSlopeCalculator.GetAverageSlope() + SLOPE_INCREASE_THRESHOLD)
            {
                if (_AudiogramSlopeCalculator.FindEndFrequencyOfMaxSlope() == STRONG_FREQUENCY_THRESHOLD) return "Level6";
                if (startFrequencyOfMaxSlope == MODERATE_FREQUENCY_THRESHOLD) return "Level4";
                if (startFrequencyOfMaxSlope >= MILD_FREQUENCY_THRESHOLD) return "Level2";
            }
            return "LevelOff";
        }
    }
}
