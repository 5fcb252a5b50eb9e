using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyveZo.Fuse.Common;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// This is our new Curve object class. The wrapper around this object is called Curve. Keeping this as different
    /// allows it to be used in other static manners.
    /// * Points added adn asigned for the first time are added by being invoked, aka--change a value.
    /// </summary>
    public class SysCurve : ICloneable
    {
        public SysCurve() : this(new double[] { }, CurveTypes.Undefined, InputLevels.Undefined) { }
        public SysCurve(double[] frequencies) : this(frequencies, CurveTypes.Undefined, InputLevels.Undefined) { }
        public SysCurve(CurveTypes curveType) : this(new double[] { }, curveType, InputLevels.Undefined) { }
        public SysCurve(CurveTypes curveType, InputLevels inputLevel) : this(new double[] { }, curveType, inputLevel) { }
        public SysCurve(double[] frequencies, CurveTypes curveType) : this(frequencies, curveType, InputLevels.Undefined) { }

        /// <summary>
        /// Creates a point without data for each of the sent frequencies.
        /// </summary>
        /// <param name="frequencies"></param>
        /// <param name="curveType"></param>
        public SysCurve(double[] frequencies, CurveTypes curveType, InputLevels inputLevel)
        {
            Pairs = new SortedList<double, SysCurvePoint>();
            Type = curveType;
            SoundInputLevel = inputLevel;
            Initialize(frequencies);
        }

        public SysCurve(double[] frequencies, CurveTypes curveType, InputLevels inputLevel, double flatIntentsity)
        {
            Pairs = new SortedList<double, SysCurvePoint>();
            Type = curveType;
            SoundInputLevel = inputLevel;
            Initialize(frequencies, flatIntentsity);
        }


        public SysCurve(SortedList<double, SysCurvePoint> pairs) : this(pairs, CurveTypes.Undefined, InputLevels.Undefined) { }
        public SysCurve(SortedList<double, SysCurvePoint> pairs, CurveTypes curveType) : this(pairs, curveType, InputLevels.Undefined) { }

        /// <summary>
        /// Instantiate a Curve object from an already constructed collection of freq/value pairs. This is a deep copy of the
        /// pairs collection. deletion of any one object will not affect the collection you pass into this constructor.
        /// </summary>
        /// <param name="pairs"></param>
        /// <param name="curveType"></param>
        public SysCurve(SortedList<double, SysCurvePoint> pairs, CurveTypes curveType, InputLevels inputLevel)
        {
            // Null points inside the list are allowed and stay null in the copy.
            if (pairs == null) throw new ArgumentNullException("Creating a SysCurve with a null list of Pairs is not allowed.");

            //  create a deep copy of the sent pairs collection.
            Pairs = new SortedList<double, SysCurvePoint>();
            foreach (var pair in pairs)
            {
                SysCurvePoint p = null;
                if (pair.Value != null)
                    p = pair.Value.Clone();
                Pairs.Add(pair.Key, p);
            }

            Type = curveType;
            SoundInputLevel = inputLevel;
        }

        public InputLevels SoundInputLevel { get; set; }
        public CurveTypes Type { get; set; }

        /// <summary>
        /// Calling pairs will produce all the pairs with or without data created from the initial collection.
        /// </summary>
        /// <returns></returns>
        public SortedList<double, SysCurvePoint> Pairs { get; private set; }

        /// <summary>
        /// Calling AssignedFrequencies will produce all the assigned frequencies with data, not just the empty collection
        /// or all the frequencies. Nulls will be looking to be interpolated or eliminated.
        /// </summary>
        /// <returns></returns>
        public List<double> AssignedFrequencies { get { return Pairs.Where(n => n.Value != null).Where(n => !double.IsNaN(n.Value.Intensity)).Select(n => n.Key).ToList(); } }
        /// <summary>
        /// The getter returns a stored value only for assigned points; any other frequency,
        /// including one absent from Pairs, is interpolated and can come back NaN.
        /// </summary>
        public double this[double frequency]
        {
            get
            {
                //  if the frequency is present return its value
                if (AssignedFrequencies.Contains(frequency))
                    return Pairs[frequency].Intensity;

                //  try to interpolate, no point found at frequency--interpolated point, return value.
                return Interpolate(frequency);
            }

            // The setter never adds a frequency: a value for a key not already in Pairs is
            // silently dropped, so a curve built with no frequencies ignores every assignment.
            set
            {
                //  if the point is present set the value rounded to two digits, otherwise do nothing.
                if (Pairs.ContainsKey(frequency))
                {
                    if (Pairs[frequency] == null)
                        Pairs[frequency] = new SysCurvePoint(frequency);
                    // Every write is rounded to two decimals, so repeated arithmetic accumulates
                    // rounding, e.g. 10.005 stored then incremented by 0.001 gives 10.01 rather
                    // than 10.006.
                    Pairs[frequency].Intensity = Math.Round(value, 2);
                }
            }
        }

        /// <summary>
        /// PrepareTo takes all the points that are uninitizalized(thus null) or with double.NaN and uses an
        /// interpolation to determine their value.
        /// </summary>
        public void Prepare()
        {
            // Keys are copied first because assigning Pairs[key] while enumerating Pairs.Keys
            // would invalidate the enumerator.
            foreach (double key in new List<double>(Pairs.Keys))
            {
                if (Pairs[key] == null)
                {
                    // Interpolation only reads assigned points, so points filled earlier in this
                    // loop become sources for later ones.
                    double newIntensity = Interpolate(key);
                    Pairs[key] = new SysCurvePoint(key, newIntensity);
                }
                else if (double.IsNaN(Pairs[key].Intensity))
                    Pairs[key].Intensity = Interpolate(key);
            }
        }


        /// <summary>
        /// Uses the frequencies that are valid and adds the intensities of the sent curve.
        /// </summary>
        /// <param name="curve"></param>
        public void Add(SysCurve curve)
        {
            if (curve == null) return;

            // Only frequencies assigned on this curve change; the other curve is read through its
            // indexer, so its missing points are interpolated and a NaN result leaves the point
            // unchanged.
            foreach (double freq in AssignedFrequencies)
            {
                double intensity = curve[freq];
                if (!double.IsNaN(intensity))
                    this[freq] += intensity;
            }
        }

        /// <summary>
        /// Uses the frequencies that are valid and subtracts the intensities of the sent curve.
        /// </summary>
        /// <param name="curve"></param>
        public void Subtract(SysCurve curve)
        {
            if (curve == null) return;

            foreach (double freq in AssignedFrequencies)
            {
                double intensity = curve[freq];
                if (!double.IsNaN(intensity))
                    this[freq] -= intensity;
            }
        }

        /// <summary>
        /// Uses only the knwon frequencies to increment their intensity by the amount passed,
        /// results are rounded to two digits.
        /// </summary>
        /// <param name="intensity"></param>
        public void Increment(double intensity)
        {
            // A NaN amount is ignored rather than turning every point into NaN.
            if (!double.IsNaN(intensity))
            {
                foreach (double freq in AssignedFrequencies)
                {
                    this[freq] += intensity;
                }
            }
        }

        /// <summary>
        /// Uses only the knwon frequencies to decrement their intensity by the amount passed,
        /// results are rounded to two digits.
        /// </summary>
        /// <param name="intensity"></param>
        public void Decrement(double intensity)
        {
            if (!double.IsNaN(intensity))
            {
                foreach (double freq in AssignedFrequencies)
                {
                    this[freq] -= intensity;
                }
            }
        }

        public void Multiply(double multiplier)
        {
            if (!double.IsNaN(multiplier))
            {
                foreach (double freq in AssignedFrequencies)
                {
                    this[freq] *= multiplier;
                }
            }
        }

        /// <summary>
        /// Returns 0 for Undefined or any level without a mapping; SetSoundInputLevel is its
        /// inverse for 50, 65, 70, 80 and 90.
        /// </summary>
        public short GetInputLevel()
        {
            switch (SoundInputLevel)
            {
                case InputLevels.DB50:
                    return 50;
                case InputLevels.DB65:
                    return 65;
                case InputLevels.DB70:
                    return 70;
                case InputLevels.DB80:
                    return 80;
                case InputLevels.DB90:
                    return 90;
                default:
                    return 0;
            }
        }

        public void SetSoundInputLevel(short level)
        {
            switch (level)
            {
                case 50:
                    SoundInputLevel = InputLevels.DB50;
                    break;
                case 65:
                    SoundInputLevel = InputLevels.DB65;
                    break;
                case 70:
                    SoundInputLevel = InputLevels.DB70;
                    break;
                case 80:
                    SoundInputLevel = InputLevels.DB80;
                    break;
                case 90:
                    SoundInputLevel = InputLevels.DB90;
                    break;
                default:
                    SoundInputLevel = InputLevels.Undefined;
                    break;
            }
        }


        /// <summary>
        /// Caps the lower gain limit at the sent limit.
        /// </summary>
        /// <param name="limit"></param>
        public void ApplyMinLimit(double limit)
        {
            foreach (double freq in AssignedFrequencies)
            {
                // Limits apply to assigned points only; unassigned points stay null or NaN.
                this[freq] = Math.Max(this[freq], limit);
            }
        }

        public void ApplyMinLimit(SysCurve curve)
        {
            if (curve == null) return;

            foreach (double freq in AssignedFrequencies)
            {
                double intensity = curve[freq];
                if (!double.IsNaN(intensity))
                    this[freq] = Math.Max(this[freq], intensity);
            }
        }

        /// <summary>
        /// Caps the highest gain limit at the sent limit.
        /// </summary>
        /// <param name="limit"></param>
        public void ApplyMaxLimit(double limit)
        {
            foreach (double freq in AssignedFrequencies)
            {
                this[freq] = Math.Min(this[freq], limit);
            }
        }

        public void ApplyMaxLimit(SysCurve curve)
        {
            if (curve == null) return;

            foreach (double freq in AssignedFrequencies)
            {
                double intensity = curve[freq];
                if (!double.IsNaN(intensity))
                    this[freq] = Math.Min(this[freq], intensity);
            }
        }


        /// <summary>
        /// Copies all points from the sent curve to this instance of curve. This removes all data from this curve instance.
        /// </summary>
        /// <param name="curve"></param>
        public void CopyAll(SysCurve curve)
        {
            if (curve == null) return;

            SoundInputLevel = curve.SoundInputLevel;
            Type = curve.Type;
            CopyPairs(curve);
        }

        /// <summary>
        /// Replaces all points of this curve with copies of the points of the sent curve.
        /// </summary>
        /// <param name="curve"></param>
        public void CopyPairs(SysCurve curve)
        {
            if (curve == null) return;

            //  remove all elements in pair and copy freq/value into it.
            Pairs.Clear();
            foreach (var pair in curve.Pairs)
            {
                SysCurvePoint p = null;
                if (pair.Value != null)
                    p = pair.Value.Clone();
                Pairs.Add(pair.Key, p);
            }
        }

        /// <summary>
        /// Uses the instance of curve and replaces all values with those from the sent curve. It takes all pairs in the
        /// current curve and sets the value to that of the same pair or frequency in the curve passed in.
        /// </summary>
        /// <param name="curve"></param>
        public void CopyValues(SysCurve curve)
        {
            if (curve == null) return;

            foreach (double freq in new List<double>(Pairs.Keys))
            {
                // Each point is replaced, not modified, so points shared with earlier clones stay
                // untouched.
                Pairs[freq] = null;
                SysCurvePoint p = null;
                if (curve.AssignedFrequencies.Contains(freq))
                    p = curve.Pairs[freq].Clone();
                else
                    p = new SysCurvePoint(freq, curve[freq]);
                Pairs[freq] = p;
            }
        }

        /// <summary>
        /// Copies only the assigned values over the frequency.
        /// </summary>
        /// <param name="curve"></param>
        public void CopyAssignedValues(SysCurve curve)
        {
            if (curve == null) return;

            foreach (var freq in curve.AssignedFrequencies)
            {

                // Only frequencies already present here are copied; the key set of this curve
                // never grows.
                if (Pairs.ContainsKey(freq))
                {
                    SysCurvePoint p = null;
                    if (curve.Pairs[freq] != null)
                        p = curve.Pairs[freq].Clone();
                    this.Pairs[freq] = p;
                }
            }
        }

        /// <summary>
        /// Check if curves are equal. First type and input level are checked. Then the count of points in each is checked.
        /// Finally, point by point is checked with if statements.
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        public bool Equals(SysCurve curve)
        {
            if (curve == null) return false;
            if (Type != curve.Type) return false;
            if (SoundInputLevel != curve.SoundInputLevel) return false;
            if (Pairs == null && curve.Pairs == null) return true;
            if (Pairs == null || curve.Pairs == null) return false;
            if (Pairs.Keys.Count != curve.Pairs.Keys.Count)
                return false;

            foreach (double freq in Pairs.Keys)
            {
                if (!curve.Pairs.ContainsKey(freq))
                    return false;

                SysCurvePoint leftPoint = Pairs[freq];
                SysCurvePoint rightPoint = curve.Pairs[freq];
                // Two null points count as equal; a null on only one side makes the comparison fail.
                if (leftPoint == null ? rightPoint != null : !leftPoint.Equals(rightPoint))
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Determines if any point of this instance of curve is greater than the same point of the curve passed in.
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        public bool AnyGreaterThan(SysCurve curve)
        {
            if (curve == null) return false;
            if (Type != curve.Type) return false;
            if (SoundInputLevel != curve.SoundInputLevel) return false;
            if (Pairs == null && curve.Pairs == null) return false;
            if (Pairs == null || curve.Pairs == null) return false;

            foreach (double freq in Pairs.Keys)
            {
                if (curve.Pairs.ContainsKey(freq))
                {
                    SysCurvePoint left = Pairs[freq];
                    SysCurvePoint right = curve.Pairs[freq];
                    // The result is true as soon as one shared frequency is higher; frequencies
                    // found only on one side are ignored.
                    if (left != null && left.GreaterThan(right)) return true;
                }
            }
            return false;
        }

        public IEnumerable<double> GetIntensities()
        {
            // Null points are skipped but NaN intensities are kept, so the count can differ from
            // AssignedFrequencies.
            return Pairs.Select(n => new { kvp = n, point = n.Value }).Where(e => e.point != null).OrderBy(e => e.point.Frequency).Select(e => e.point.Intensity);
        }
        public IEnumerable<int> GetIntensitiesAsIntegers()
        {
            return Pairs.Select(n => new { kvp = n, point = n.Value }).Where(e => e.point != null).OrderBy(e => e.point.Frequency).Select(e => (int)e.point.Intensity);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var point in Pairs.Values.Where(p => p != null))
            {
                sb.AppendFormat("{0}@{1},", point.Intensity, point.Frequency);
            }
            return sb.ToString();
        }

        public void ConvertToIntegers()
        {
            foreach (double frequency in AssignedFrequencies)
            {
                this[frequency] = Math.Round(this[frequency]);
            }
        }

        public void OffsetValues(double OffsetValue)
        {
            foreach (double frequency in AssignedFrequencies)
            {
                this[frequency] += OffsetValue;
            }
        }

        public byte[] ToBytes()
        {
            if (AssignedFrequencies.Count > 0)
            {
                byte[] values = new byte[AssignedFrequencies.Count];
                int i = 0;
                foreach (double frequency in AssignedFrequencies)
                {
                    // Convert.ToByte rounds to the nearest integer and throws OverflowException
                    // outside 0 to 255.
                    values[i++] = Convert.ToByte(this[frequency]);
                }
                return values;
            }
            // An empty result comes back as null, not as a zero-length array.
            return null;
        }

        private void Initialize(double[] frequencies, double flatIntensity)
        {
            foreach (double freq in frequencies)
            {
                if (!Pairs.ContainsKey(freq))
                    Pairs.Add(freq, new SysCurvePoint(freq, flatIntensity));
            }
        }

        private void Initialize(double[] frequencies)
        {
            foreach (double freq in frequencies)
            {
                if (!Pairs.ContainsKey(freq))
                    Pairs.Add(freq, new SysCurvePoint(freq));
            }
        }


        /// <summary>
        /// Extracts the two frequencies out of the Points collection that most closely match the sent frequency.
        /// The defintion of interpolation used is: y - y1 = ((y2 - y1)/(Log(x2) - Log(x1)))*(Log(x) - Log(x1)).
        /// The final answer is rounded to two degits--the hundredths place.
        /// </summary>
        /// <param name="frequency"></param>
        /// <returns></returns>
        private double Interpolate(double frequency)
        {
            //  an already found value.
            if (AssignedFrequencies.Contains(frequency))
                return Pairs[frequency].Intensity;

            //  if there were no points assigned return nan.
            if (AssignedFrequencies.Count == 0)
                return double.NaN;

            //  these curve types return the lowest and highest values outside their range, else we interpolate.
            if (Type == CurveTypes.AirConduction ||
                Type == CurveTypes.BoneConduction ||
                Type == CurveTypes.MCL ||
                Type == CurveTypes.UCL ||
                Type == CurveTypes.InSituAirConduction)
            {
                //  if we are less than the least frequency return the value from the least frequency.
                double lowFrequency = AssignedFrequencies.Min();
                // These curve types hold the edge value flat beyond their range instead of
                // extrapolating along the slope.
                if (frequency < lowFrequency)
                    return this[lowFrequency];

                //  if we are greater than the highest frequency return the value from the highest frequency.
                double highFrequency = AssignedFrequencies.Max();
                if (frequency > highFrequency)
                    return this[highFrequency];
            }

            //  if the frequency lies between two points, interpolate from here.
            double low;
            double high;
            // When only one point is assigned, low and high are the same frequency, so the slope
            // divides zero by zero and the result is NaN.
            GetRelevantFrequencies(frequency, out low, out high);

            //  you are outside this curve in some manner, return NaN, nothing you can do about it.
            if (double.IsNaN(low) || double.IsNaN(high))
                return double.NaN;

            //  calculate from the points found in the curve that are the best match for the requested frequency.
            double yCoord1 = Pairs[low].Intensity;      //  y1
            double yCoord2 = Pairs[high].Intensity;     //  y2
            double difference = (yCoord2 - yCoord1) / (Math.Log10(high) - Math.Log10(low));
            // This is the two-point log-frequency line taken from the high point: with 20 dB at
            // 1000 Hz and 30 dB at 2000 Hz, 1414 Hz gives about 25 dB. Outside the two points it
            // extrapolates along the same line.
            return Math.Round(yCoord2 + difference * Math.Log10(frequency) - difference * Math.Log10(high), 2);
        }

        /// <summary>
        /// Since we are working with two lists of frequencies, we need to find the values that best match the requested frequency.
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="low"></param>
        /// <param name="high"></param>
        private void GetRelevantFrequencies(double frequency, out double low, out double high)
        {
            low = double.NaN;
            high = double.NaN;
            List<double> assignedFreqs = AssignedFrequencies;

            //  if the assigned frequencies count is 1, return it.
            if (assignedFreqs.Count() == 1)
            {
                low = assignedFreqs.First();
                high = assignedFreqs.First();
                return;
            }

            //  when there are only two points in the curve, you are inside the frequency range or outside
            //  the range, but the logic for finding the lowest is the same. 
            low = FindLow(assignedFreqs, frequency);
            high = FindHigh(assignedFreqs, frequency);

            //  if the low is nan, we need to look for the two lowest assigned frequencies.
            //  these are the same as our high to start the calculation with and then low will be the
            //  one greater than the current high.
            if (double.IsNaN(low))
            {
                // Below the lowest assigned point, the two lowest assigned points are used
                // instead; the 0.01 Hz step skips the point already chosen.
                low = high;
                high = FindHigh(assignedFreqs, low + 0.01);
            }

            //  if the high is nan, we need to look for the two highest assinged frequencies; the low
            //  here is the low that we passed in originally.  The high will be the value greater than the
            //  low we passed + 0.01 Hz.
            if (double.IsNaN(high))
            {
                // Above the highest assigned point, the two highest assigned points are used the
                // same way.
                high = low;
                low = FindLow(assignedFreqs, high - 0.01);
            }
        }


        private static double FindLow(List<double> list, double target)
        {
            if (list == null)
                return double.NaN;

            var q = from p in list
                    where target >= p
                    select p;

            if (q.Count() == 0)
                return double.NaN;

            return q.Max();
        }

        private static double FindHigh(List<double> list, double target)
        {
            if (list == null)
                return double.NaN;

            var q = from p in list
                    where target <= p
                    select p;

            if (q.Count() == 0)
                return double.NaN;

            return q.Min();
        }



        #region ICloneable implementation


        /// <summary>
        /// Returns a cloned copy of this object interface wide.
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            return this.Clone();
        }


        /// <summary>
        /// Returns a cloned copy of this object.
        /// </summary>
        /// <returns></returns>
        public SysCurve Clone()
        {
            //  create a new key/value mapping in a list for the clone.
            SortedList<double, SysCurvePoint> clonedDict = new SortedList<double, SysCurvePoint>();
            foreach (var pair in this.Pairs)
            {
                //  clones a deep copy of the pair and returns the copy.
                var c = pair.Value == null ? null : pair.Value.Clone();
                clonedDict.Add(c != null ? c.Frequency : pair.Key, c);
            }

            //  create a new curve, we clone the SortedList<double, SysCurvePoint> in that constructor
            SysCurve cloned = new SysCurve(clonedDict, this.Type, this.SoundInputLevel);

            return cloned;
        }
        #endregion
    }
}
