/*
 * Multiplies two integer bindings, such as a cell count and a cell size, into a double grid
 * dimension; conversion is one-way only.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace CyveZo.Fuse.UI.GainGridControl
{
    class CellSizeToGridSizeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double result = 0;


            // Needs at least two values; if either is not a boxed int, such as an unset binding,
            // the result stays 0. Example: 8 and 25 give 200.0.
            if (values[0] is int && values[1] is int)
            {
                result = (int)values[0] * (int)values[1];
            }


            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
