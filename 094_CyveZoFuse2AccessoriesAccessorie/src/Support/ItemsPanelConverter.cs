/*
 * A one-way WPF converter that turns an item count into grid dimensions for an items panel. With
 * parameter "Columns" the count is capped at four; with "Rows" it is divided by four and rounded
 * up. Example: 9 items give 4 columns and 3 rows, and 3 items give 3 columns and 1 row. A
 * non-numeric, zero or negative count, or any other parameter, yields 1.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    public class ItemsPanelConverter : IValueConverter
    {
        private const int MAX_COLUMNS = 4;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int count = 0;
            int result = 1;
            if (int.TryParse(value.ToString(), out count) && count > 0 )
            {
                if ( String.Equals( (string)parameter, "Columns", StringComparison.InvariantCultureIgnoreCase ))
                {
                    result = ( count <= MAX_COLUMNS ) ? count : MAX_COLUMNS;
                }

                if ( String.Equals( (string)parameter, "Rows", StringComparison.InvariantCultureIgnoreCase ))
                {
                    result = (int)Math.Ceiling( count / 4.0);
                }
                
            }


            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
