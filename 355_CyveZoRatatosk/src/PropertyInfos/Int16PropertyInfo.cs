/*
 * Describes a short property with an inclusive range, converting incoming values to short and
 * parsing text with the invariant culture.
 */
using System;
using System.Globalization;
using CyveZo.Ratatosk.Core.Properties;

namespace CyveZo.Ratatosk.PropertyInfos
{
    internal class Int16PropertyInfo : FeaturePropertyInfo
    {
        /// <summary>
        /// Leaves both bounds at 0, so only 0 passes validation.
        /// </summary>
        internal Int16PropertyInfo()
        {
        }

        internal Int16PropertyInfo(short minValue, short maxValue)
        {
            if (minValue > maxValue)
            {
                throw new ArgumentOutOfRangeException(Resources.MaxLessThanMin);
            }
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public short MaxValue { get; private set; }

        public short MinValue { get; private set; }

        public override Type Type
        {
            get
            {
                return typeof(short);
            }
        }

        public override object ValidateAndConvertValue(object value)
        {
            // Any IConvertible is accepted, including numeric strings.
            var convertible = value as IConvertible;
            if (convertible == null)
            {
                throw new ArgumentException(
                    string.Format(Resources.UnableToCast, value.GetType().FullName, typeof(IConvertible).FullName));
            }
            // Convert.ToInt16 rounds fractions to the nearest value, with ties to even (2.5
            // becomes 2 and 3.5 becomes 4). It throws OverflowException for inputs outside the
            // short range, such as 40000, before the range check runs.
            var converted = Convert.ToInt16(value);
            if (converted < MinValue || converted > MaxValue)
            {
                throw new ArgumentOutOfRangeException("value", string.Format(Resources.ValueOutOfRange, MinValue, MaxValue));
            }
            return converted;
        }

        public override object Parse(string value)
        {
            // Applies no range check.
            return short.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
