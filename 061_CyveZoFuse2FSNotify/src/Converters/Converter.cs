using CyveZo.Fuse2.StringService.Interfaces;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace CyveZo.Fuse2.FSNotify.Converters
{
    #region Enum Description Converter
    /// <summary>
    /// Used for converting an instance of an enum to it's associated description attribute value.
    /// </summary>
    public class EnumDescriptionConverter : System.Windows.Data.IMultiValueConverter
    {
        #region Convert

        /// <summary>
        /// Method returns <paramref name="targetType"/> 
        /// based on converter <paramref name="values"/>
        /// <para>(this[0] as IStringServiceManager Stringtable,enum)</para>
        /// </summary>
        /// <param name="values">(this[0] as IStringServiceManager Stringtable,enum)</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two bindings, or a null array, gives null rather than an exception.
            if ((values?.Length ?? 0) < 2)
                return null;

            var stringService = values[0] as IStringServiceManager;
            if (stringService == null)
                return null;

            // A value that is not an Enum reaches Description as null.
            var enumValue = values[1] as Enum;

            return stringService.Description(enumValue);
        }

        #endregion

        #region ConvertBack

        /// <summary>
        /// Does not work, do not use it!!!
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    #endregion Enum Description Converter

    /// <summary>
    /// Converter converts values for ListBoxItem style in which the bottom border of the listbox is a solid color
    /// <paramref name="values"/> [0] ListBoxItem, [1] ListBox
    /// </summary>
    public class IsListBoxItemWithBorderConverter : IMultiValueConverter
    {
        /// <summary>
        /// A margin in device-independent units that keeps the border off items whose bottom edge
        /// sits within 2 units of the list's bottom edge.
        /// </summary>
        private const double _BORDER_SIZE = 2.0;

        #region IMultiValueConverter

        #region Convert

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // At least two values are required, but only values[0] is read. The ListBox is found
            // by walking ancestors rather than taken from values[1].
            ListBoxItem listBoxItem = (values?.Length ?? 0) > 1 ? values[0] as ListBoxItem : null;
            if (listBoxItem != null)
            {
                ListBox listBox = CyveZo.Fuse2.UICommon.VisualTreeHelpers.FindAncestor<ListBox>(listBoxItem);
                if (listBox != null)
                {
                    // This is the item's bottom edge in ListBox coordinates. For a list 100 high,
                    // an item whose bottom is at 50 gets a border, while one at 99 or above, or at
                    // 0 or below, does not.
                    double top = listBoxItem.TranslatePoint(new Point(0, listBoxItem.ActualHeight), listBox).Y;

                    return top > 0 && (top + _BORDER_SIZE) < listBox.ActualHeight;
                }
            }
            return false;
        }

        #endregion Convert

        #region ConvertBack

        /// <summary>
        /// Does not work, do not use it!!!
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion ConvertBack

        #endregion IMultiValueConverter
    }

    /// <summary>
    /// Converter calculates the height of the <see cref="ListBoxItem"/> in a list box.
    /// <paramref name="values"/> [0] ActualHeight of List Box,[1] Thickness of ListBox, [2] Count (Items in List Box), 
    /// parameter is a double value in which the height of the ListBoxItem should be calculated at least. 
    /// </summary>
    public class ListBoxItemHeightConverter : IMultiValueConverter
    {
        #region IMultiValueConverter

        #region Convert

        /// <summary>
        /// Returns the minimum height from the parameter, enlarged so the items that fit share the
        /// visible space evenly. Wrong types or too few values give NaN, which leaves the height
        /// automatic.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            const double defaultValue = double.NaN;

            double result;
            // The parameter must be a boxed double, so a plain string from XAML fails this check
            // and yields NaN.
            if ((values?.Length ?? 0) >= 3 && values[0] is double && values[1] is Thickness && values[2] is int && parameter is double)
            {
                double visibleSpace = (double)values[0] - ((Thickness)values[1]).Top - ((Thickness)values[1]).Bottom;
                // A count of 0 is treated as 1 so that the product below still reflects one item's
                // height.
                int count = Math.Max(1, (int)values[2]);
                result = (double)parameter;
                if (count * result > visibleSpace)
                {
                    // Example: visibleSpace 100, minimum 30 and 5 items. 150 > 100, so
                    // floor(100/30) = 3 items fit, and each gets 100/3, about 33.3. When not even
                    // one fits, the count is kept at 1 and the item fills the space.
                    double visibleItemsCount = Math.Min(count, Math.Max(1, Math.Floor(visibleSpace / result)));
                    result = Math.Max(result, visibleSpace / visibleItemsCount);
                }
            }
            else
            {
                result = defaultValue;
            }
            return result;
        }

        #endregion Convert

        #region ConvertBack

        /// <summary>
        /// Does not work, do not use it!!!
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion ConvertBack

        #endregion IMultiValueConverter
    }

    /// <summary>
    /// Converts a <see cref="SolidColorBrush"/> to an instance of <see cref="Color"/> and vice versa.
    /// </summary>
    public class SolidColorBrushConverter : IValueConverter
    {
        #region IValueConverter

        #region Convert

        /// <summary>
        /// Converts a <see cref="Color"/> to a <see cref="SolidColorBrush"/>.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, an unrecognised type or an unparsable string all give a black brush.
            Color color = Colors.Black;
            if (value != null)
            {
                if (value is Color)
                {
                    color = (Color)value;
                }
                else if (value is string)
                {
                    try
                    {
                        // ColorConverter throws on unknown names, so the catch keeps the black
                        // default.
                        color = (Color)ColorConverter.ConvertFromString((string)value);
                    }
                    catch
                    {
                        // Do nothing
                    }
                }
            }

            return new SolidColorBrush(color);
        }

        #endregion Convert

        #region ConvertBack

        /// <summary>
        /// Does not work, do not use it!!!
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion ConvertBack

        #endregion IValueConverter
    }
}
