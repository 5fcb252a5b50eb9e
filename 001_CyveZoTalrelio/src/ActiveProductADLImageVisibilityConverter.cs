using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Domain;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Converter to convert a ActiveProduct to Visibility.Visible or Visibility.Collapsed if the ActiveProduct is null or has no ADL.SupportLevel.
    /// </summary>
    public class ActiveProductADLImageVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a ActiveProduct to Visibility.Visible or Visibility.Collapsed if the ActiveProduct is null or has no ADL.SupportLevel.
        /// </summary>
        /// <param name="value">ActiveProduct</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">A parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>Visibility to set for the ADL image</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any exception from the ActiveProduct or ADL getters is swallowed below, so a binding
            // never fails; a problem only hides the icon.
            try
            {
                if (value == null)
                {
                    return Visibility.Collapsed;
                }
                var ap = value as ActiveProduct;
                // The icon shows only for an ActiveProduct with a non-null ADL whose SupportLevel
                // is not None. A value of any other type is treated like null.
                if (ap == null || ap.ADL == null || ap.ADL.SupportLevel == ADLSupportLevels.None)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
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
            // Bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
