using CyveZo.XPlatform.Curves;

namespace DRANOZA.Fitting.Computations;
/// <summary>
/// Computes slopes in dB per octave between the points of an audiogram that sit on the full octave
/// frequencies, keyed by the start frequency of each slope.
/// </summary>
public class AudiogramSlopeCalculator
{
    private const int MIN_SLOPE_COUNT = 2;
    private const int INVALID_FREQUENCY = -1;
    private const double EPSILON = 0.01;
    private readonly IAudiogramCurve _AudiogramCurve;
    /// <summary>
    /// Each key is the start frequency of one slope; the last kept frequency maps to
    /// double.MinValue as an end marker, so every query must allow for that sentinel.
    /// </summary>
    private readonly Dictionary<int, double> _SlopeList = [];

    /// <summary>
    /// Holds a collection of points, typically from an audiogram, representing slopes 
    /// between the points on the audiogram
    /// </summary>
    /// <param name="audiogramCurve">The audiogram to analyze for getting a slopes</param>
    /// <param name="useInterpolation">
    /// Should interpolated intermediate points be created if non-existent in the curve ? 
    /// </param>
    public AudiogramSlopeCalculator(IAudiogramCurve audiogramCurve, bool useInterpolation = true)
    {
        if (audiogramCurve?.AssignedFrequencies is null)
            throw new ArgumentNullException(nameof(audiogramCurve), "No AudiogramCurve to calculate slope");

        // Counts assigned frequencies, not curve points, so a curve can pass here and still give
        // no slopes once off-octave or zero-intensity points are dropped.
        if (audiogramCurve.AssignedFrequencies.Count < MIN_SLOPE_COUNT)
            throw new ArgumentException("Specified Curve must contain at least 2 points to calculate a slope",
                nameof(audiogramCurve));

        _AudiogramCurve = audiogramCurve;
        GenerateSlopeList(useInterpolation);
    }

    private void GenerateSlopeList(bool useInterpolation)
    {
        // Only points above 0 dB on a full octave frequency are used; all others are skipped, not
        // interpolated.
        _SlopeList.Clear();
        
        var orderedList = new List<DomainPoint>();
        foreach (var point in _AudiogramCurve.CurvePoints
                     .Where(x => x.Intensity > 0 && _FullOctavePoints.Any(y => x.Frequency == y)))
        {
            var src = (AudiogramPoint) point;
            orderedList.Add(new DomainPoint(src.Frequency, src.Intensity));
        }

        // The slope loops walk points upward in frequency, so this sort must keep points ordered
        // by frequency.
        orderedList.Sort();

        // With fewer than two usable points no slope exists and the list stays empty, so every
        // query returns its invalid value.
        if (orderedList.Count < 2)
            return;

        if (useInterpolation)
            GenerateSlopeWithInterpolation(orderedList);
        else
            GenerateSlopeNoInterpolation(orderedList);

        // Adds the end marker only when at least one slope exists; FindEndFrequencyOfMaxSlope
        // relies on it to find the upper end of the last slope.
        if (_SlopeList.Count > 0)
            _SlopeList.Add((int) orderedList.Last().Frequency, double.MinValue);
    }

    private void GenerateSlopeNoInterpolation(List<DomainPoint> points)
    {
        var currentFrequency = points[0].Frequency;
        var currentOctaveStep = GetOctaveStep(currentFrequency);
        var currentIntensity = points[0].Intensity;
        for (var i = 1; i < points.Count; i++)
        {
            var frequencyToFind = points[i].Frequency;
            var octaveStepToFind = GetOctaveStep(frequencyToFind);
            var intensityOfFrequencyToFind = points[i].Intensity;

            // A point whose octave step equals the current one is skipped and the current point is
            // kept, which also avoids dividing by zero.
            if (octaveStepToFind != INVALID_FREQUENCY && currentOctaveStep != INVALID_FREQUENCY &&
                octaveStepToFind != currentOctaveStep && !double.IsNaN(intensityOfFrequencyToFind))
            {
                // Signed slope per octave step, e.g. 20 dB at 1000 Hz to 50 dB at 4000 Hz spans
                // two steps, giving 15.
                var slope = (intensityOfFrequencyToFind - currentIntensity) / (octaveStepToFind - currentOctaveStep);

                _SlopeList.Add(currentFrequency, slope);

                currentFrequency = frequencyToFind;
                currentOctaveStep = octaveStepToFind;
                currentIntensity = intensityOfFrequencyToFind;
            }
        }
    }

    private void GenerateSlopeWithInterpolation(List<DomainPoint> points)
    {
        int currentFrequency = points[0].Frequency;
        var currentOctaveStep = GetOctaveStep(currentFrequency);
        var currentIntensity = points[0].Intensity;
        var p = 0;
        // Walks every octave frequency above the lowest point, inserting interpolated points into
        // the list for gaps, so points grows during the loop and p indexes the next point above
        // the current one.
        foreach (var frequency in _FullOctavePoints)
        {
            if (frequency > points[0].Frequency)
            {
                p++;

                var frequencyToFind = frequency;
                var octaveStepToFind = GetOctaveStep(frequencyToFind);

                var currentPoint = _AudiogramCurve.CurvePoints
                    .FirstOrDefault(x => x.Frequency == frequency);

                // A frequency absent from the curve gets -1 here; that value is replaced by
                // interpolation below.
                var intensityOfFrequencyToFind = currentPoint?.Intensity ?? INVALID_FREQUENCY;

                if (octaveStepToFind != INVALID_FREQUENCY && currentOctaveStep != INVALID_FREQUENCY &&
                    octaveStepToFind != currentOctaveStep && !double.IsNaN(intensityOfFrequencyToFind) && p < points.Count)
                {
                    var slope = 0.0d;

                    // Use existing point
                    if (points.Any(x => x.Frequency == frequency))
                    {
                        // Unlike the non-interpolating path, slopes here are absolute values, so
                        // falling curves count as positive.
                        slope = Math.Abs((intensityOfFrequencyToFind - currentIntensity) / (octaveStepToFind - currentOctaveStep));
                    }
                    // Create new point by interpolation
                    else
                    {
                        intensityOfFrequencyToFind = LinearInterpolationByOctave(frequency, currentFrequency,
                            points[p].Frequency, currentIntensity, points[p].Intensity);

                        // Inserting at p keeps the list sorted and makes the interpolated point
                        // the lower bound for the next gap.
                        points.Insert(p, new DomainPoint((short)frequencyToFind, intensityOfFrequencyToFind));
                        slope = Math.Abs((intensityOfFrequencyToFind - currentIntensity) / (octaveStepToFind - currentOctaveStep));
                    }

                    _SlopeList.Add(currentFrequency, slope);

                    currentFrequency = frequencyToFind;
                    currentOctaveStep = octaveStepToFind;
                    currentIntensity = intensityOfFrequencyToFind;
                }
            }
        }
    }

    private int GetOctaveStep(int frequencyToFind)
    {
        // Index in the octave table, one per octave, or -1 when the frequency is not on the table.
        return _FullOctavePoints.FindIndex(n => n == frequencyToFind);
    }

    private double LinearInterpolationByOctave(int targetFrequency, int frequencyBelow, int frequencyAbove,
        double intensityBelow,
        double intensityAbove)
    {
        var octaveStepBelow = GetOctaveStep(frequencyBelow);
        var octaveStepTarget = GetOctaveStep(targetFrequency);
        var octaveStepAbove = GetOctaveStep(frequencyAbove);
        var targetIntensity = intensityBelow; // default to current intensity in case of an issue

        var octaveDelta = octaveStepAbove - octaveStepBelow;
        if (octaveStepBelow >= 0 && octaveStepTarget >= 0 && octaveStepAbove >= 0 && octaveDelta != 0)
        {
            // use difference in octave steps to get the difference in dB between
            // what we have below and what we need at target frequency
            double diff = (octaveStepTarget - octaveStepBelow) / (double) octaveDelta;
            // E.g. 40 dB at 1000 Hz and 70 dB at 4000 Hz give 55 dB at 2000 Hz, half way in octave
            // steps.
            targetIntensity = intensityBelow + diff * (intensityAbove - intensityBelow);
        }

        return targetIntensity;
    }

    /// <summary>
    /// This method will return the end frequency of the largest slope
    /// </summary>
    /// <returns>
    /// 1. The upper frequency of the largest slope.
    /// 2. -1 if the list of slopes is empty
    /// </returns>
    public int FindEndFrequencyOfMaxSlope()
    {
        if (_SlopeList is null || !_SlopeList.Any())
            return INVALID_FREQUENCY;

        var endFrequency = INVALID_FREQUENCY;

        // Searches from 0 Hz, so the whole list is considered.
        var startFrequencyOfMaxSlope = FindStartFrequencyOfMaximumSlopeAtOrAbove(0.0d);

        var s = _SlopeList.Where(x => x.Key > startFrequencyOfMaxSlope);

        if (s.Any())
            endFrequency = s.Min(x => x.Key);

        return endFrequency;
    }

    /// <summary>
    /// This method will return the average of all slopes
    /// </summary>
    /// <returns>The average slope. Returns a double value MinValue if no slopes where able to be made</returns>
    public double GetAverageSlope()
    {
        if (_SlopeList is null || !_SlopeList.Any())
            return double.MinValue;

        // Leaves out the end marker so it does not drag the average down.
        var s = _SlopeList.Where(x => x.Value != double.MinValue);

        return s.DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, double.MinValue))
            .Average(x => x.Value);
    }

    /// <summary>
    /// This method will return the average of all slopes between the set range
    /// </summary>
    /// <param name="startFrequency">
    /// The inclusive starting frequency to get the slopes
    /// E.g. to get the average of all the slopes after and including 1000Hz
    /// the starting frequency would be passed as 1000
    /// </param>
    /// <param name="endFrequency">
    /// The inclusive ending frequency to get the slopes
    /// E.g. to get the average of all the slopes before and including 2000Hz
    /// the ending frequency would be passed as 2000
    /// </param>
    /// <returns>The average slope. Returns a double value MinValue if no slopes where able to be made</returns>
    public double GetAverageSlope(int startFrequency, int endFrequency)
    {
        if (_SlopeList is null || !_SlopeList.Any())
            return double.MinValue;

        var s = _SlopeList.Where(x => x.Value != double.MinValue && x.Key >= startFrequency &&
                                      x.Key <= endFrequency);

        return s.DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, double.MinValue))
            .Average(x => x.Value);
    }

    /// <summary>
    /// This method will return the maximum calculated slope starting at the specified frequency and above
    /// </summary>
    public double GetMaxSlopeAtOrAboveFreq(int startFrequency)
    {
        if (_SlopeList is null || !_SlopeList.Any())
            return double.MinValue;

        var s = _SlopeList.Where(x => x.Key >= startFrequency);

        // Unlike the averages, the end marker is included, but as double.MinValue it never wins
        // unless nothing else is in range.
        return s.DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, double.MinValue))
            .Max(x => x.Value);
    }

    /// <summary>
    /// This method gets all slopes between the specified range
    /// </summary>
    /// <param name="startFrequency">
    /// The starting frequency to search from
    /// E.g. to get all the slopes after (including) 1000Hz
    /// the starting frequency would be passed as 1000
    /// </param>
    /// <param name="endFrequency">
    /// The ending frequency to search until
    /// This is inclusive
    /// E.g. to get all the slopes within (including) 2000Hz
    /// the ending frequency would be passed as 2000
    /// </param>
    /// <returns>The largest value within a given frequency range. Returns MinValue if can't find a valid value</returns>
    public double GetMaxSlopeInFrequencyRange(int startFrequency, int endFrequency)
    {
        if (_SlopeList is null || !_SlopeList.Any())
            return double.MinValue;

        var s = _SlopeList.Where(x => x.Key >= startFrequency && x.Key <= endFrequency);

        return s.DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, double.MinValue))
            .Max(x => x.Value);
    }

    /// <summary>
    /// This method will return the starting frequency of the encountered first largest slope
    /// </summary>
    /// <returns>The starting frequency of the first, and if multiple, largest slope
    /// Returns INVALID_FREQUENCY if not able to get a value</returns>
    public int FindStartFrequencyOfMaximumSlopeAtOrAbove(double startFrequency)
    {
        if (_SlopeList is null || !_SlopeList.Any())
            return INVALID_FREQUENCY;

        var s = _SlopeList.Where(x => x.Key >= startFrequency)
            .DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, double.MinValue))
            .ToList();

        var localMax = s.Max(x => x.Value);
        // Returns the lowest frequency whose slope is within 0.01 of the maximum; dictionary order
        // is insertion order here, which is ascending frequency.
        return s.First(x => Math.Abs(x.Value - localMax) < EPSILON).Key;
    }

    /// <summary>
    /// Slopes are measured per step of this table, so each step is one octave.
    /// </summary>
    private static readonly List<int> _FullOctavePoints = [125, 250, 500, 1000, 2000, 4000, 8000];
}
