using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CyveZo.Fuse.Common;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Converter to convert a ActiveProduct to Visibility.Visible or Visibility.Collapsed if the connection state of the ActiveProduct is null or Unknown.
    /// </summary>
    public class ActiveProductConnectionIconVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a ActiveProduct to Visibility.Visible or Visibility.Collapsed if the connection state of the ActiveProduct is null or Unknown.
        /// </summary>
        /// <param name="value">ActiveProductState</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">A parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>Visibility to set for the connection icon</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is the connection state itself, not the ActiveProduct. A value of another
            // type fails the cast and falls into the catch, collapsing the icon.
            try
            {
                if (value == null)
                {
                    return Visibility.Collapsed;
                }
                // Every state except None shows the icon.
                return (ActiveProductState)value == ActiveProductState.None
                           ? Visibility.Collapsed
                           : Visibility.Visible;
            }
            catch
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// No back conversion
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
