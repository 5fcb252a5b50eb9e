/*
 * Shows a boolean as a localized on or off label, fetched from the string service by one of two
 * fixed keys.
 */
namespace CyveZo.Fuse.Library.ValueConverters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Common;
    using Config;

    [ValueConversion(typeof(bool), typeof(ObjectName))]
    public class OnOffToBoolConverter : IValueConverter
    {
        public const string On = "2883";
        public const string Off = "2882";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value makes this cast throw.
            var val = (bool)value;
            return ConfigMan.Instance.StrServiceManager.GetString(val ? On : Off);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
