/*
 * Looks up a control template by the string form of the bound value in a dictionary supplied at
 * construction, and returns null when the value, the dictionary or a matching key is missing.
 */
namespace CyveZo.Fuse.Library.ValueConverters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Data;

    [ValueConversion(typeof(string), typeof(ControlTemplate))]
    public class StringToControlTemplateConverter : IValueConverter
    {
        public StringToControlTemplateConverter(Dictionary<string, ControlTemplate> images)
        {
            Images = images;
        }

        /// <summary>
        /// Can be replaced after construction, since Convert reads it on every call.
        /// </summary>
        public Dictionary<string, ControlTemplate> Images { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || Images == null)
                return null;

            var imgKey = value.ToString();
            if (string.IsNullOrEmpty(imgKey))
                return null;
            
            // Scans the entries with ordinal string equality, and when no key matches,
            // FirstOrDefault yields a default pair whose Value is null.
            return Images.FirstOrDefault(i => imgKey == i.Key).Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
