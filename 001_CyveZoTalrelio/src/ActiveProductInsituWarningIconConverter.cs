using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.InSitu;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Converter to convert a ActiveProduct along with its connection state to Visibility.Visible if the connected ActiveProduct is not in-situ capable, otherwise Visibility.Hidden.
    /// </summary>
    public class ActiveProductInsituWarningIconConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a connected ActiveProduct to Visibility.Visible if it is not in-situ capable, otherwise Visibility.Hidden.
        /// </summary>
        /// <param name="values">List(ActiveProduct, ActiveProductState, bool), bool is if IsConnected</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">A parameter</param>
        /// <param name="culture">Flag for culture dependence</param>
        /// <returns>Visibility to set for the in-situ warning icon</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // All checks and getters sit inside the try, so an unexpected exception yields Hidden
            // instead of breaking the binding.
            try
            {
                // Expected order is ActiveProduct, ActiveProductState, IsConnected flag. A missing
                // value or one of the wrong type, such as an unset binding value, hides the icon.
                if (values == null ||
                    values.Length < 3 ||
                    values[0] == null ||
                    !(values[0] is ActiveProduct) ||
                    !(values[1] is ActiveProductState) ||
                    !(values[2] is bool))
                {
                    // Hidden rather than Collapsed keeps the icon's layout space reserved, so
                    // neighbouring elements do not shift when it appears.
                    return Visibility.Hidden;
                }
                // The warning needs both the IsConnected flag and the Connected state; either
                // alone keeps it hidden.
                if ((bool)values[2] == false)
                {
                    return Visibility.Hidden;
                }
                var ap = (ActiveProduct)values[0];
                var aps = (ActiveProductState)values[1];
                if (aps != ActiveProductState.Connected)
                {
                    return Visibility.Hidden;
                }
                // Visible only when the connected product is reported as not in-situ capable.
                return InSituManager.IsInsituCapable(ap) == false
                           ? Visibility.Visible
                           : Visibility.Hidden;
            }
            catch
            {
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// No back conversion
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="targetTypes">targetTypes</param>
        /// <param name="parameter">A parameter</param>
        /// <param name="culture">Flag for culture dependence</param>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
