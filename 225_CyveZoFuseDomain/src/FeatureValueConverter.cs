/*
 * Converts between a bound feature key and its display value for WPF bindings. Convert looks up
 * the value's string form in the Values of the Feature passed as converter parameter, falling back
 * to that Feature's default. ConvertBack turns a FeatureValue back into its id.
 */
using System;
using System.Windows.Data;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.Domain
{
    [ValueConversion(typeof(FeatureValue), typeof(string))]
    public class FeatureValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var featureValue = parameter as Feature;
            if( featureValue != null )
            {
                // A null value, null Values or an unknown key falls through to the default instead
                // of throwing.
                if( value != null && featureValue.Values != null && featureValue.Values.ContainsKey(value.ToString()) )
                    return featureValue.Values[value.ToString()];
            }
            // Without a Feature parameter the result is null.
            return featureValue != null ? featureValue.DefaultFeatureValue : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var featureValue = value as FeatureValue;
            
            if (featureValue == null)
            {
                // Input that is not a FeatureValue, including null, passes back unchanged.
                return value;
            }
            else
            {
                return featureValue.FeatureValueId;
            }
        }
    }
}
