/*
 * Describes a float property with an inclusive range, converting incoming values to float and
 * parsing text with the invariant culture.
 */
using System;
using System.Globalization;
using CyveZo.Ratatosk.Core.Properties;

namespace CyveZo.Ratatosk.PropertyInfos
{
    internal class SinglePropertyInfo : FeaturePropertyInfo
    {
        /// <summary>
        /// Leaves both bounds at 0, so only 0 passes validation.
        /// </summary>
        internal SinglePropertyInfo()
        {
        }

        internal SinglePropertyInfo(float minValue, float maxValue)
        {
            if (minValue > maxValue)
            {
                throw new ArgumentOutOfRangeException(Resources.MaxLessThanMin);
            }
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public float MaxValue { get; private set; }

        public float MinValue { get; private set; }

        public override Type Type
        {
            get
            {
                return typeof(float);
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
            // Convert.ToSingle can lose precision. A double such as 1e40 becomes positive
            // infinity, which is then rejected by the bound check.
            var converted = Convert.ToSingle(value);
            // NaN fails both comparisons and is returned unchanged.
            if (converted < MinValue || converted > MaxValue)
            {
                throw new ArgumentOutOfRangeException("value", string.Format(Resources.ValueOutOfRange, MinValue, MaxValue));
            }
            return converted;
        }

        public override object Parse(string value)
        {
            // Applies no range check.
            return float.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
