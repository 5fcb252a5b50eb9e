namespace CyveZo.Ratatosk.Numeric
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///     A gain curve: gains in dB at frequencies in Hz, kept in ascending frequency order.
    /// </summary>
    public class Curve : IEnumerable<KeyValuePair<double, double>>
    {
        private readonly SortedList<double, double> _points;

        /// <summary>
        ///     An empty curve, the initial value the blackboard gives a curve property.
        /// </summary>
        public Curve()
            : this(new SortedList<double, double>())
        {
        }

        public Curve(SortedList<double, double> points)
        {
            _points = new SortedList<double, double>(points);
        }

        /// <summary>
        ///     The gain in dB at one of the curve's frequencies.
        /// </summary>
        public double this[double frequency]
        {
            get { return _points[frequency]; }
            set { _points[frequency] = value; }
        }

        public IList<double> Frequencies => _points.Keys;

        public IList<double> Decibels => _points.Values;

        /// <summary>The points as (frequency, gain) pairs.</summary>
        public SortedList<double, double> Pairs => new SortedList<double, double>(_points);

        public int Count => _points.Count;

        public Curve Clone()
        {
            return new Curve(_points);
        }

        public override bool Equals(object obj)
        {
            return obj is Curve other && _points.SequenceEqual(other._points);
        }

        public override int GetHashCode()
        {
            return _points.Aggregate(17, (hash, point) => hash * 31 + point.GetHashCode());
        }

        public IEnumerator<KeyValuePair<double, double>> GetEnumerator()
        {
            return _points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
