/*
 * Describes an int property with an inclusive range, converting incoming values to int and parsing
 * text with the invariant culture.
 */
using System;
using System.Globalization;
using CyveZo.Ratatosk.Core.Properties;

namespace CyveZo.Ratatosk.PropertyInfos
{
    internal class Int32PropertyInfo : FeaturePropertyInfo
    {
        /// <summary>
        /// Leaves both bounds at 0, so only 0 passes validation.
        /// </summary>
        internal Int32PropertyInfo()
        {
        }

        internal Int32PropertyInfo(int minValue, int maxValue)
        {
            // Equal bounds are allowed and admit a single value.
            if (minValue > maxValue)
            {
                throw new ArgumentOutOfRangeException(Resources.MaxLessThanMin);
            }
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public int MaxValue { get; private set; }

        public int MinValue { get; private set; }

        public override Type Type
        {
            get
            {
                return typeof(int);
            }
        }

        public override object ValidateAndConvertValue(object value)
        {
            var convertible = value as IConvertible;
            if (convertible == null)
            {
                throw new ArgumentException(
                    string.Format(Resources.UnableToCast, value.GetType().FullName, typeof(IConvertible).FullName));
            }
            // Convert.ToInt32 rounds fractions to the nearest value, with ties to even (4.5
            // becomes 4 and 5.5 becomes 6). It throws OverflowException beyond the int range
            // before the bounds are checked.
            var converted = Convert.ToInt32(value);
            if (converted < MinValue || converted > MaxValue)
            {
                throw new ArgumentOutOfRangeException("value", string.Format(Resources.ValueOutOfRange, MinValue, MaxValue));
            }
            return converted;
        }

        public override object Parse(string value)
        {
            // Applies no range check; numbers with thousands separators are rejected.
            return int.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
