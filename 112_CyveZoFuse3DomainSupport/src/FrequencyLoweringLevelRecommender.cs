/*
 * Picks a frequency-lowering level name from an audiogram's shape. Recommend leaves "LevelOff"
 * unless four things hold: the curve has at least three assigned frequencies, a point lies above
 * the intensity threshold, the AudiogramSlopeCalculator can locate a maximum slope, and no notch
 * follows that slope. GetFrequencyLoweringValue then maps a steep enough slope to "Level6",
 * "Level4" or "Level2". The calculator is built once from the constructor's curve, and every later
 * step queries it.
 */
using System.Linq;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse3.DomainSupport;

public class FrequencyLoweringLevelRecommender
{
    const int MIN_MEASUR_COUNT = 3;
    const int SLOPE_INCREASE_THRESHOLD = 10;

    /// <summary>
    /// Strong is tested against the end of the max slope and moderate against its start, both at
    /// 2000.
    /// </summary>
    const int STRONG_FREQUENCY_THRESHOLD = 2000;
    const int MODERATE_FREQUENCY_THRESHOLD = 2000;
    const int MILD_FREQUENCY_THRESHOLD = 4000;
    const int Off_INTENCITY_THRESHOLD = 65;
    const int INVALID_FREQUENCY = -1;

    readonly AudiogramSlopeCalculator _AudiogramSlopeCalculator;
    readonly IAudiogramCurve _AudiogramCurve;

    /// <summary>
    /// The slope calculator is made only for a curve with enough measurements; Recommend gives
    /// "LevelOff" for any other.
    /// </summary>
    public FrequencyLoweringLevelRecommender(IAudiogramCurve audiogramCurve)
    {
        _AudiogramCurve = audiogramCurve;
        // Recommend repeats this count test before touching the calculator.
        if ((audiogramCurve?.AssignedFrequencies.Count ?? 0) >= MIN_MEASUR_COUNT)
        {
            _AudiogramSlopeCalculator = new AudiogramSlopeCalculator(audiogramCurve, true);
        }
    }

    public string Recommend()
    {
        var frequencyLoweringLevel = "LevelOff"; //Default level

        //delivering FLL=off: a) when the audiogram does not have enough measurements to determine a slope and b) for on all "flat audiograms"

        if ((_AudiogramCurve?.AssignedFrequencies.Count ?? 0) >= MIN_MEASUR_COUNT)
        {
            if (_AudiogramCurve.CurvePoints.Any(x => x.Intensity > Off_INTENCITY_THRESHOLD))//Intensity should be higher than 65db fir FLL value to recommended
            {
                // Both searches start at frequency 0, covering the whole curve; double.MinValue
                // and -1 are the results checked before going on.
                var maxSlope = _AudiogramSlopeCalculator.GetMaxSlopeAtOrAboveFreq(0);
                var startFrequencyOfMaxSlope = _AudiogramSlopeCalculator.FindStartFrequencyOfMaximumSlopeAtOrAbove(0);

                if (maxSlope != double.MinValue && startFrequencyOfMaxSlope != INVALID_FREQUENCY && !IsNotchAudiogram(maxSlope, startFrequencyOfMaxSlope))
                {
                    frequencyLoweringLevel = GetFrequencyLoweringValue(maxSlope, startFrequencyOfMaxSlope);
                }
            }
        }

        return frequencyLoweringLevel;
    }

    private bool IsNotchAudiogram(double maxSlope, int startFrequencyOfMaxSlope)
    {
        //Get PTs from the start of the max. slope
        var pTsAfterMaxSlp = _AudiogramCurve.CurvePoints.Where(x => x.Frequency >= startFrequencyOfMaxSlope).ToList();

        if (pTsAfterMaxSlp.Count > 1)
        {
            var endFrequencyOfMaxSlope = _AudiogramSlopeCalculator.FindEndFrequencyOfMaxSlope();
            // Expected intensity at the slope's end is the intensity of the first point from the
            // slope start plus maxSlope. E.g. 40 plus 25 gives 65, so any point past the slope end
            // below 55 marks a notch.
            var intensityOfWorstSlopeSectionEnd = pTsAfterMaxSlp.First().Intensity + maxSlope;

            //Get PTs over the max. slope section
            var pTsAfterMaxSlopSectionSection = pTsAfterMaxSlp.Where(x => x.Frequency > endFrequencyOfMaxSlope).ToList();

            if (pTsAfterMaxSlopSectionSection != null && pTsAfterMaxSlopSectionSection.Count > 0)
            {
                var hasLowerSlopeOverMaxSlopeSection = pTsAfterMaxSlopSectionSection.Any(x => x.Intensity < intensityOfWorstSlopeSectionEnd - SLOPE_INCREASE_THRESHOLD);

                if (hasLowerSlopeOverMaxSlopeSection)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private string GetFrequencyLoweringValue(double maxSlope, int startFrequencyOfMaxSlope)
    {
        var averageSlope = _AudiogramSlopeCalculator.GetAverageSlope();
        // Strong means more than 10 above the average: with an average of 8, a max of 20 passes
        // and a max of 18 does not.
        var isStrongFrequencyLowering = maxSlope > averageSlope + SLOPE_INCREASE_THRESHOLD;

        if (isStrongFrequencyLowering)
        {
            var endFrequencyOfMaxSlope = _AudiogramSlopeCalculator.FindEndFrequencyOfMaxSlope();

            // First match wins: an end of exactly 2000 gives Level6, else a start of exactly 2000
            // gives Level4, else a start of 4000 or higher gives Level2. Other strong slopes fall
            // through to LevelOff.
            if (endFrequencyOfMaxSlope == STRONG_FREQUENCY_THRESHOLD)                              return "Level6";

            if (startFrequencyOfMaxSlope == MODERATE_FREQUENCY_THRESHOLD) return "Level4";

            if (startFrequencyOfMaxSlope >= MILD_FREQUENCY_THRESHOLD)                             return "Level2";
        }

        return "LevelOff";
    }
}
