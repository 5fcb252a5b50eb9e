using System;
using System.Collections.Generic;
using System.Linq;

using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.Support
{
    /// <summary>
    /// Turns the full octave points of an audiogram into a slope per octave step, keyed by the
    /// frequency where each segment starts. For example, 500 Hz at 20, 1k at 30 and 2k at 60 give
    /// 500→10 and 1000→30, and 2000 holds the Double.MinValue end marker. The list is built once,
    /// in the constructor.
    /// </summary>
    public class AudiogramSlopeCalculator
    {
        //
        // Full Octave Points:
        // 125, 250, 500, 1k, 2k, 4k, 8k
        //
        // NOTE: Do NOT place frequency points in this
        // list if they are not full octave points.
        // The most optimal way to use the
        // AudiogramSlopeCalculator is to pass in the full set
        // of octave points on the audiogram
        // (125, 250, 500, 1k, 2k, 4k, 8k) and let the
        // AudiogramSlopeCalculator decide which points to keep
        //
        private static readonly List<int> _FullOctavePoints = new List<int> { 125, 250, 500, 1000, 2000, 4000, 8000 };
        /// <summary>
        /// This is read only while the slope list is built, so later edits to the curve do not
        /// change the slopes.
        /// </summary>
        private readonly SysCurve _AudiogramCurve;
        /// <summary>
        /// The key is the start frequency of a segment and the value is the intensity change per
        /// octave step. The last key holds Double.MinValue as an end marker, not a slope.
        /// </summary>
        private readonly Dictionary<int, double> _SlopeList = new Dictionary<int, double>();
        // Used to enforce that the user passed in a curve with enough
        // points to calculate a slope.
        private const int MIN_SLOPE_COUNT = 2;
        /// <summary>
        /// This equals the value List.FindIndex returns for a frequency that is not in
        /// _FullOctavePoints.
        /// </summary>
        private const int INVALID_FREQUENCY = -1;
        // EPSILON is used to compare double values.
        private const double EPSILON = .01;

        /// <summary>
        /// Calculates a slope list for the Audiogram Curve
        /// </summary>
        /// <param name="audiogramCurve">The audiogram curve to examine (not the original)</param>
        /// <exception cref="ArgumentNullException">Thrown if audiogramCurve is null</exception>
        /// <exception cref="ArgumentException">Thrown if there are less than 2 points in audiogramCurve</exception>
        public AudiogramSlopeCalculator(SysCurve audiogramCurve)
        {
            if (audiogramCurve == null)
            {
                throw new ArgumentNullException("audiogramCurve");
            }

            if (audiogramCurve.Pairs.Count < MIN_SLOPE_COUNT)
            {
                throw new ArgumentException("Specified Curve must contain at least 2 points to calculate a slope", "audiogramCurve");
            }

            _AudiogramCurve = audiogramCurve;
            GenerateSlopeList();
        }

        /// <summary>
        /// Removes non-full octave points from the current set. <para />
        /// Then, we compute the slope between each pair of consecutive octave points <para />
        /// Finally, we add a dummy point as the last point to ensure a slope is calculated between the last 2 points
        /// </summary>
        private void GenerateSlopeList()
        {
            _SlopeList.Clear();

            // ToList to ensure we don't make another
            // call to seek out these point(s)
            //
            // Optimization note: Since we only want to consider
            // full octave points, all other points are eliminated here.
            List<SysCurvePoint> fullOctavePoints =
                _AudiogramCurve.Pairs.Values.Where(x => _FullOctavePoints.Any(y => (int)x.Frequency == y)).ToList();

            // Only do calculations if there's enough points
            // to calculate a slope between
            if (fullOctavePoints.Count < MIN_SLOPE_COUNT)
            {
                // With fewer than two octave points the list stays empty, and every query returns
                // its not-found value (-1 or double.MinValue).
                return;
            }

            // Initialize with our first point of interest
            int startFrequency = (int)fullOctavePoints[0].Frequency;
            // Steps are octave indices, not Hz, so a gap is divided by its octave count. For
            // example, 250 Hz at 10 to 1k at 40 spans steps 1 to 3, giving (40 - 10) / 2 = 15.
            int startIndex = GetOctaveStep(startFrequency);
            double startIntensity = fullOctavePoints[0].Intensity;

            // Points are taken in the order Pairs.Values yields them. A point whose step equals
            // the start's step is skipped without moving the segment start.
            for (int i = 1; i < fullOctavePoints.Count; i++)
            {
                int endFrequency = (int)fullOctavePoints[i].Frequency;
                int endIndex = GetOctaveStep(endFrequency);
                double endIntensity = fullOctavePoints[i].Intensity;

                // since startIndex & endIndex here could return
                // INVALID_FREQUENCY, the following if statement needs
                // to refrain from performing the calculation
                // if that is the case.
                if (endIndex != INVALID_FREQUENCY && startIndex != INVALID_FREQUENCY && endIndex != startIndex)
                {
                    // Points are in the form:
                    // (startIndex, startIntensity), (endIndex, endIntensity)
                    //
                    // Slope is expressed as change in y / change in x
                    // m = (endIntensity - startIntensity) / (endIndex - startIndex)
                    double slope = (endIntensity - startIntensity) / (endIndex - startIndex);

                    // The slope is stored at the start frequency of the segment
                    _SlopeList.Add(startFrequency, slope);

                    // Set up for the next iteration of the audiogram, represented by the higher up
                    // for loop
                    startFrequency = (int)fullOctavePoints[i].Frequency;
                    startIndex = GetOctaveStep(startFrequency);
                    startIntensity = fullOctavePoints[i].Intensity;
                }
            }

            // NOTE: This section was added so that the last point
            // is present in the slope list as the end of the last segment.
            if (_SlopeList.Count() > 0)
            {
                // Without this marker the last frequency would not be a key, and
                // FindEndFrequencyOfMaxSlope could not return it when the steepest segment is the
                // last one. It is added only when a real slope exists, so an empty list stays
                // empty.
                _SlopeList.Add((int)fullOctavePoints.Last().Frequency, Double.MinValue);
            }
        }

        /// <summary>
        /// Finds the index of the specified frequency using the default System.Collections.Generic.List.FindIndex(System.Predicate) function
        /// </summary>
        /// <param name="frequencyToFind">The frequency to seek</param>
        /// <returns>-1 if the frequency could not be found, otherwise the index of the given frequency</returns>
        ///
        /// <example>
        ///  int index = GetOctaveStep(1000); -> index = 3;
        /// </example>
        private int GetOctaveStep(int frequencyToFind)
        {
            // FindIndex will return -1 if frequencyToFind is not found.
            return _FullOctavePoints.FindIndex(n => n == frequencyToFind);
        }

        /// <summary>
        /// Retrieve the minimum x point that use of the the maximum slope occurred. If the we have
        /// two maximum slopes of the same value, we return only the lower of the x-points.
        /// </summary>
        /// <returns>-1 if there are no points to consider, otherwise the x-value of the
        ///          point that use of the maximum slope occurred.</returns>
        ///
        /// <example>
        /// int result = FindEndFrequencyOfMaxSlope(); -> result = 1000
        /// </example>
        public int FindEndFrequencyOfMaxSlope()
        {
            if (_SlopeList == null || _SlopeList.Any() == false)
            {
                return INVALID_FREQUENCY;
            }

            // For example, with slopes 500→10 and 1000→30 and the marker at 2000, the steepest
            // segment starts at 1000, and the next larger key, 2000, is returned as its end.
            int result = INVALID_FREQUENCY;

            // Find the minimum x point that we can begin calculating slope from.
            int startFrequencyOfMaxSlope = FindStartFrequencyOfMaximumSlopeAtOrAbove(0);

            // We are only concerned about values of greater x than we put forth for an initial evaluation.
            // Also, we made sure our slope list had a 'dummy' index to avoid an exception.
            IEnumerable<KeyValuePair<int, double>> result1 = _SlopeList.Where(x => x.Key > startFrequencyOfMaxSlope);

            // if we have 0 indexes, then we return INVALID_FREQUENCY
            if (result1.Count() > 0)
            {
                // Return the endFrequency that corresponds to the maxSlope
                result = result1.Min(x => x.Key);
            }

            return result;
        }

        /// <summary>
        /// Calculates the average slope, which will typically be less than the maxSlope.
        /// </summary>
        /// <returns>double.MinValue if there are no points to consider, otherwise the average of
        ///          all slope values present</returns>
        ///
        /// <example>
        /// double result = GetAverageSlope(); -> result = 57.25
        /// </example>
        public double GetAverageSlope()
        {
            if (_SlopeList == null || _SlopeList.Any() == false)
            {
                return double.MinValue;
            }

            // The end marker is excluded so it cannot pull the average down; 10 and 30 average to
            // 20. The default element only keeps Average from throwing on an empty sequence.
            return _SlopeList.Where(x => x.Value != double.MinValue).DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, Double.MinValue)).Average(x => x.Value);
        }

        /// <summary>
        /// Gets the maximum Slope At A Given Frequency (or higher)
        /// </summary>
        /// <param name="startFrequency">The frequency at which to calculate the maximum slope</param>
        /// <returns>double.MinValue if there are no points to consider or if we cannot find a slope
        ///          that is at or above a given frequency, otherwise the maximum slope found.</returns>
        public double GetMaxSlopeAtOrAboveFreq(int startFrequency)
        {
            // The end marker is not filtered here, so a startFrequency that selects only the last
            // point returns double.MinValue. One above every key does too, through the default
            // element.
            if (_SlopeList == null || _SlopeList.Any() == false)
            {
                return double.MinValue;
            }

            // Note that the startFrequency == 0 will just compute the whole maxslope over all frequencies
            return _SlopeList.Where(x => x.Key >= startFrequency).DefaultIfEmpty(new KeyValuePair<int, double>(-1, double.MinValue)).Max(x => x.Value);
        }

        /// <summary>
        /// Gets the minimum start frequency of the maximum slope at a given (or higher frequency)
        /// </summary>
        /// <param name="startFrequency">The frequency to compare our slope</param>
        /// <returns>-1 if there are no points to consider, otherwise the
        ///          minimum x index that the maximum slope is found at.</returns>
        ///
        /// <example>
        ///  int retVal = FindStartFrequencyOfMaximumSlopeAtOrAbove(250) -> retVal = 500
        /// </example>
        public int FindStartFrequencyOfMaximumSlopeAtOrAbove(double startFrequency)
        {
            // Ties within EPSILON (0.01) go to the first entry in enumeration order, so slopes of
            // 30 and 30.005 report the earlier one. A startFrequency above every key returns the
            // default element's key, -1.
            if (_SlopeList == null || _SlopeList.Any() == false)
            {
                return INVALID_FREQUENCY;
            }

            // Retrieve a list of values that are the locally maximum slope
            // at or above a given frequency.
            List<KeyValuePair<int, double>> localMaxList = _SlopeList.Where(x => x.Key >= startFrequency).DefaultIfEmpty(new KeyValuePair<int, double>(INVALID_FREQUENCY, double.MinValue)).ToList();

            // Find the local maximum value out of this subset of values
            double localMax = localMaxList.Max(x => x.Value);

            // Several values may have the same local maximum value. Since
            // we desire to know where the max slope first occurs, we get
            // the first instance of comparison (here we use a double
            // epsilon value to perform the comparison, never use '==' or
            // '!=' with doubles)
            return localMaxList.First(x => Math.Abs(x.Value - localMax) < EPSILON).Key;
        }
    }
}
