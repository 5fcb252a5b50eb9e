using System;
using System.Collections.Generic;
using System.Globalization;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Accepts only values between a minimum and a maximum, both included; a bound not given
    /// leaves that side open.
    /// </summary>
    internal class PropertyRangeValidator<T> : PropertyValidator<T>
    {
        private readonly T minValue;
        private readonly T maxValue;
        private readonly bool hasMin;
        private readonly bool hasMax;

        public PropertyRangeValidator(object minValue, object maxValue)
        {
            hasMin = minValue != null;
            hasMax = maxValue != null;
            this.minValue = hasMin ? ToT(minValue) : default(T);
            this.maxValue = hasMax ? ToT(maxValue) : default(T);
            if (hasMin && hasMax && Comparer<T>.Default.Compare(this.minValue, this.maxValue) > 0)
            {
                throw new ArgumentException(Resources.MaxLessThanMin);
            }
        }

        public override void Validate(object value)
        {
            if (value == null)
            {
                throw new PropertyValidationException(Resources.WasNull, PropertyName);
            }

            var typed = ToT(value);
            if ((hasMin && Comparer<T>.Default.Compare(typed, minValue) < 0) || (hasMax && Comparer<T>.Default.Compare(typed, maxValue) > 0))
            {
                throw new PropertyValidationException(Resources.ValueOutOfRange, minValue, maxValue);
            }
        }

        private static T ToT(object value)
        {
            if (value is T)
            {
                return (T)value;
            }

            var type = typeof(T).IsEnum ? Enum.GetUnderlyingType(typeof(T)) : typeof(T);
            try
            {
                var converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), converted) : (T)converted;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                throw new PropertyValidationException(Resources.UnableToCast, value.GetType().Name, typeof(T).Name);
            }
        }
    }
}
