/*
 * Describes a numeric-like struct property. It finds the type's Parse method by reflection and
 * defaults its bounds to the type's own MinValue and MaxValue, so validation spans the whole type
 * unless narrower bounds are given.
 */
using System;
using System.Globalization;
using System.Reflection;
using CyveZo.Ratatosk.Core.Properties;

namespace CyveZo.Ratatosk.PropertyInfos
{
    internal class ValueTypePropertyInfo<T> : FeaturePropertyInfo<T>
        where T : struct, IComparable, IComparable<T>, IFormattable, IConvertible
    {
        private readonly MethodInfo parseMethod;

        public T MaxValue { get; private set; }

        public T MinValue { get; private set; }

        internal ValueTypePropertyInfo()
        {
            // Only the Parse overload taking a string and an IFormatProvider is found; a type
            // without it throws.
            this.parseMethod = typeof(T).GetMethod("Parse", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, new[] { typeof(string), typeof(IFormatProvider) }, null);
            if (this.parseMethod == null)
            {
                throw new ArgumentException("Type must have a public static Parse method taking a string as argument.");
            }
            // Both const fields, such as int.MinValue, and static readonly fields, such as
            // decimal.MinValue, are found. A type without these fields keeps default(T) bounds, so
            // only default(T) passes validation.
            var minValueField = typeof(T).GetField("MinValue", BindingFlags.Public | BindingFlags.Static);
            if (minValueField != null)
            {
                MinValue = (T)Convert.ChangeType(minValueField.GetValue(null), typeof(T));
            }
            var maxValueField = typeof(T).GetField("MaxValue", BindingFlags.Public | BindingFlags.Static);
            if (maxValueField != null)
            {
                MaxValue = (T)Convert.ChangeType(maxValueField.GetValue(null), typeof(T));
            }
        }

        internal ValueTypePropertyInfo(T minValue, T maxValue)
            : this()
        {
            // Equal bounds also throw, so the minimum must be strictly less than the maximum.
            if (minValue.CompareTo(maxValue) >= 0)
            {
                throw new ArgumentException(Resources.MaxLessThanMin);
            }
            MinValue = minValue;
            MaxValue = maxValue;
        }

        protected override T ValidateValue(T value)
        {
            // Both bounds are inclusive.
            if (value.CompareTo(MinValue) < 0 ||
                value.CompareTo(MaxValue) > 0)
            {
                throw new ArgumentOutOfRangeException("value", string.Format(Resources.ValueOutOfRange, MinValue, MaxValue));
            }
            return value;
        }

        internal override T TypedParse(string value)
        {
            // Exceptions thrown by Parse arrive wrapped in a TargetInvocationException, because
            // the call goes through reflection.
            return (T)this.parseMethod.Invoke(null, new object[] { value, CultureInfo.InvariantCulture });
        }
    }
}
