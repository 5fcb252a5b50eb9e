using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.FittingRules
{
    /// <summary>
    /// A rule's table of values, one per frequency of the set it was made for; indexed by position
    /// or by frequency.
    /// </summary>
    public class DoubleValues : List<double>
    {
        private readonly double[] _Frequencies;

        private DoubleValues(double[] frequencies, IEnumerable<double> values) : base(values)
        {
            _Frequencies = frequencies;
        }

        /// <summary>
        /// A table maker for the frequency set; its Create gives tables over that set.
        /// </summary>
        public static DoubleValues Factory(double[] frequencies)
        {
            return new DoubleValues(frequencies, new double[frequencies.Length]);
        }

        /// <summary>
        /// A table of zeros over the same frequencies.
        /// </summary>
        public DoubleValues Create()
        {
            return new DoubleValues(_Frequencies, new double[_Frequencies.Length]);
        }

        public DoubleValues Create(IEnumerable<double> values)
        {
            return new DoubleValues(_Frequencies, values);
        }

        /// <summary>
        /// The value at the frequency; an unknown frequency throws.
        /// </summary>
        public double this[double frequency]
        {
            get { return base[IndexOfFrequency(frequency)]; }
            set { base[IndexOfFrequency(frequency)] = value; }
        }

        public int IndexOfFrequency(double frequency)
        {
            return _Frequencies.ToList().IndexOf(frequency);
        }
    }
}
