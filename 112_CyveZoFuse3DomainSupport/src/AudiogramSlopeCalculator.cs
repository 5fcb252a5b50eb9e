/*
 * Derives per-octave slopes from an audiogram curve and answers queries about them. The
 * constructor filters the curve to positive intensities at full-octave frequencies, sorts them,
 * and fills a dictionary that maps each segment's start frequency to its slope in dB per octave
 * step. A final entry at the last measured frequency holds double.MinValue as a "no slope" marker.
 * Every query reads only that dictionary. Queries return double.MinValue or -1 when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse3.DomainSupport
{
    public class AudiogramSlopeCalculator
    {
        private const int MIN_SLOPE_COUNT = 2;
        private const int INVALID_FREQUENCY = -1;
        private const double EPSILON = 0.01;
        /// <summary>
        /// Positions in this list are octave steps, 125 Hz being step 0 and 8000 Hz step 6.
        /// </summary>
        private static readonly List<int> _FullOctavePoints = new List<int> { 125, 250, 500, 1000, 2000, 4000, 8000 };

        private readonly IAudiogramCurve _AudiogramCurve;
        private readonly Dictionary<int, double> _SlopeList = new Dictionary<int, double>();

        public AudiogramSlopeCalculator(IAudiogramCurve audiogramCurve, bool useInterpolation)
        {
            // A missing curve or frequency list, or fewer than two assigned frequencies, fails
            // here. The slope list itself can still end up empty if fewer than two points pass the
            // filter.
            if (audiogramCurve?.AssignedFrequencies == null)
            {
                throw new ArgumentNullException(nameof(audiogramCurve), "No AudiogramCurve to calculate slope");
            }

            if (audiogramCurve.AssignedFrequencies.Count < MIN_SLOPE_COUNT)
            {
                throw new ArgumentException(
                    $"Specified Curve must contain at least {MIN_SLOPE_COUNT} points to calculate a slope",
                    nameof(audiogramCurve));
            }

            _AudiogramCurve = audiogramCurve;
            this.GenerateSlopeList(useInterpolation);
        }

        private void GenerateSlopeList(bool useInterpolation)
        {
            this._SlopeList.Clear();

            var points = new List<DomainPoint>();
            foreach (var point in _AudiogramCurve.CurvePoints.Where(x => x.Intensity > 0 
                                                                         && _FullOctavePoints.Any(y => x.Frequency == y)))
            {
                // Each surviving curve point must be an AudiogramPoint, or the cast throws.
                var audiogramPoint = (AudiogramPoint)point;
                points.Add(new DomainPoint(audiogramPoint.Frequency, audiogramPoint.Intensity));
            }
            // Sorting uses DomainPoint's own comparison. Both slope passes treat the result as
            // ascending by frequency.
            points.Sort();
            if (points.Count < MIN_SLOPE_COUNT)
            {
                return;
            }

            if (useInterpolation)
            {
                this.GenerateSlopeWithInterpolation(points);
            }
            else
            {
                this.GenerateSlopeNoInterpolation(points);
            }

            // The marker entry is added only when at least one slope was computed, so an empty
            // list stays empty.
            if (this._SlopeList.Count > 0)
            {
                // Add last item with N/A data
                this._SlopeList.Add(points.Last().Frequency, double.MinValue);
            }
        }

        /// <summary>
        /// Produces signed slopes between consecutive points. For example, 500 Hz at 30 dB and 2000
        /// Hz at 60 dB are two steps apart, giving 15 under key 500. A skipped pair does not
        /// advance the previous point, so the next slope spans the gap.
        /// </summary>
        private void GenerateSlopeNoInterpolation(List<DomainPoint> points)
        {
            var frequencyPrev = points[0].Frequency;
            var indexPrev = this.GetOctaveStep(frequencyPrev);
            var intensityPrev = points[0].Intensity;
            for (var i = 1; i < points.Count; ++i)
            {
                var frequencyNext = points[i].Frequency;
                var indexNext = this.GetOctaveStep(frequencyNext);
                var intensityNext = points[i].Intensity;

                if (indexNext == INVALID_FREQUENCY
                    || indexPrev == INVALID_FREQUENCY
                    || indexNext == indexPrev
                    || double.IsNaN(intensityNext))
                {
                    continue;
                }

                var slope = (intensityNext - intensityPrev) / (indexNext - indexPrev);
                this._SlopeList.Add(frequencyPrev, slope);

                frequencyPrev = frequencyNext;
                indexPrev = indexNext;
                intensityPrev = intensityNext;
            }
        }

        /// <summary>
        /// Walks every octave frequency above the first point and produces absolute slopes one
        /// octave apart. A missing octave gets an interpolated intensity, which is inserted into
        /// points so that points[countOfFrequencies] stays the next measured point. For example,
        /// 500 Hz at 20 dB and 2000 Hz at 60 dB insert 1000 Hz at 40 dB, producing slope 20 under
        /// keys 500 and 1000. At 4000 Hz the count reaches the list size and the walk stops adding
        /// slopes.
        /// </summary>
        private void GenerateSlopeWithInterpolation(List<DomainPoint> points)
        {
            var frequencyPrev = points[0].Frequency;
            var indexPrev = this.GetOctaveStep(frequencyPrev);
            var intensityPrev = points[0].Intensity;
            var countOfFrequencies = 0;

            foreach (var frequency in _FullOctavePoints)
            {
                if (frequency <= points[0].Frequency)
                {
                    continue;
                }

                countOfFrequencies += 1;

                var frequencyNext = frequency;
                var indexNext = this.GetOctaveStep(frequencyNext);

                // A frequency absent from the curve yields -1 here. That value is replaced below
                // when the frequency is not among the points.
                var intensityNext = _AudiogramCurve.CurvePoints.FirstOrDefault(x => x.Frequency == frequency)?.Intensity ?? INVALID_FREQUENCY;
                if (indexNext == INVALID_FREQUENCY
                    || indexPrev == INVALID_FREQUENCY
                    || indexNext == indexPrev
                    || double.IsNaN(intensityNext)
                    || countOfFrequencies >= points.Count)
                {
                    continue;
                }

                double slope;
                if (points.Any(x => x.Frequency == frequency))
                {
                    slope = Math.Abs((intensityNext - intensityPrev) / (indexNext - indexPrev));
                }
                else
                {
                    intensityNext = this.LinearInterpolationByOctave(frequency, frequencyPrev, points[countOfFrequencies].Frequency, intensityPrev, points[countOfFrequencies].Intensity);
                    points.Insert(countOfFrequencies, new DomainPoint((short)frequencyNext, intensityNext));

                    slope = Math.Abs((intensityNext - intensityPrev) / (indexNext - indexPrev));
                }

                this._SlopeList.Add(frequencyPrev, slope);

                frequencyPrev = (short)frequencyNext;
                indexPrev = indexNext;
                intensityPrev = intensityNext;
            }
        }

        private int GetOctaveStep(int frequencyToFind)
        {
            // Returns -1 for any frequency that is not a full octave.
            return _FullOctavePoints.FindIndex(n => n == frequencyToFind);
        }

        private double LinearInterpolationByOctave(int targetFrequency, int frequencyBelow, int frequencyAbove, double intensityBelow, double intensityAbove)
        {
            var octaveBelow = GetOctaveStep(frequencyBelow);
            var octaveAbove = GetOctaveStep(frequencyAbove);
            var octaveTarget = GetOctaveStep(targetFrequency);

            var diff = octaveAbove - octaveBelow;
            // Interpolates by octave step rather than by Hz. Coinciding steps return the lower
            // intensity to avoid dividing by zero.
            return diff == 0 ? intensityBelow : intensityBelow + ((octaveTarget - octaveBelow) / (double)diff * (intensityAbove - intensityBelow));
        }

        /// <summary>
        /// Returns the key that follows the start of the steepest segment, which is that segment's
        /// end frequency. In the interpolation example this gives 1000.
        /// </summary>
        public int FindEndFrequencyOfMaxSlope()
        {
            if (_SlopeList == null || !_SlopeList.Any())
            {
                return INVALID_FREQUENCY;
            }

            var frequency = INVALID_FREQUENCY;
            var startFrequencyOfMaxSlope = this.FindStartFrequencyOfMaximumSlopeAtOrAbove(0);
            var frequencies = _SlopeList.Where(x => x.Key > startFrequencyOfMaxSlope);
            if (frequencies.Any())
            {
                frequency = frequencies.Min(x => x.Key);
            }

            return frequency;
        }

        public double GetAverageSlope()
        {
            if (_SlopeList == null || !_SlopeList.Any())
            {
                return double.MinValue;
            }

            var result = _SlopeList.Where(x => x.Value != double.MinValue);

            // Marker entries are excluded. If none remain, the single default pair makes the
            // average double.MinValue.
            return result.DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, double.MinValue)).Average(x => x.Value);
        }

        public double GetAverageSlope(int startFrequency, int endFrequency)
        {
            if (_SlopeList == null || !_SlopeList.Any())
            {
                return double.MinValue;
            }

            var result = _SlopeList.Where(x => x.Value != double.MinValue && x.Key >= startFrequency && x.Key <= endFrequency);

            return result.DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, double.MinValue)).Average(x => x.Value);
        }

        public double GetMaxSlopeAtOrAboveFreq(int startFrequency)
        {
            if (_SlopeList == null || !_SlopeList.Any())
            {
                return double.MinValue;
            }

            var result = _SlopeList.Where(x => x.Key >= startFrequency);

            // The marker entry is included, but its double.MinValue only wins when it is the only
            // entry at or above the start frequency.
            return result.DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, double.MinValue)).Max(x => x.Value);
        }
        public double GetMaxSlopeInFrequencyRange(int startFrequency, int endFrequency)
        {
            if (_SlopeList == null || !_SlopeList.Any())
            {
                return double.MinValue;
            }

            var result = _SlopeList.Where(x => x.Key >= startFrequency && x.Key <= endFrequency);

            return result.DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, double.MinValue)).Max(x => x.Value);
        }
        public int FindStartFrequencyOfMaximumSlopeAtOrAbove(double startFrequency)
        {
            if (_SlopeList == null || !_SlopeList.Any())
            {
                return INVALID_FREQUENCY;
            }

            // An empty selection leaves only the default pair, so the result is -1. Ties within
            // EPSILON resolve to the first entry the dictionary enumerates.
            var items = _SlopeList.Where(x => x.Key >= startFrequency).DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, double.MinValue)).ToList();
            var localMax = items.Max(x => x.Value);

            var result = items.First(x => Math.Abs(x.Value - localMax) < EPSILON).Key;

            return result;
        }
    }
}
