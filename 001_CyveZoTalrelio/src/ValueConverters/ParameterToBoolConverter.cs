/*
 * Turns a bound value into true when it matches the converter parameter, and turns true back into
 * that parameter and false into null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Talrelio.ValueConverters
{
    #region Standard

    public class ParameterToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Two PreferenceValue objects match when their IDs are equal, even when they are
            // different instances.
            PreferenceValue preferenceValue = value as PreferenceValue;
            PreferenceValue preferenceParameter = parameter as PreferenceValue;
            if (preferenceValue != null && preferenceParameter != null)
            {
                return preferenceValue.ID == preferenceParameter.ID;
            }
            // Reference equality covers both sides being null; otherwise the value's own Equals
            // decides.
            return value == parameter || (value != null && value.Equals(parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                return parameter;
            }
            return null;
        }
    }


    #endregion
}
