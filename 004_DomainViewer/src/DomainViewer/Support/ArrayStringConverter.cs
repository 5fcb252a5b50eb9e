/*
 * Converts arrays to display text for WPF binding and parses edited text back into a string array.
 * Convert turns any Array into text through ConvertArrayToString and passes other values through
 * unchanged, while ConvertBack always produces a string[] whatever the source element type was.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DomainViewer.Support
{
    [ValueConversion(typeof(string), typeof(object))]
    public class ArrayStringConverter : IValueConverter
    {
        #region IValueConverter Members
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return value;

            Type t = value.GetType();
            if (value is Array)
            {
                return ConvertArrayToString(value as Array);
            }

            return value;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertStringToArray(value.ToString());
        }
        #endregion

        /// <summary>
        /// Text containing ']' is treated as the two-dimensional form: "[1, 2][3, 4]" splits into
        /// "[1, 2" and "[3, 4", and dropping each piece's first character gives "1, 2" and "3, 4",
        /// one string per row.
        /// </summary>
        private static string[] ConvertStringToArray(string value)
        {
            if (value.Contains("]"))
            {
                string[] outerArray = value.Split(new char[] { ']' }, StringSplitOptions.RemoveEmptyEntries);

                string[] innerArray = new string[outerArray.Length];
                int i = 0;
                foreach(var o in outerArray)
                {
                    var newO = o.Remove(0, 1);
                    innerArray[i++] = newO;
                }

                return innerArray;
            }
            else
            {
                // Entries are not trimmed, so "a, b" yields "a" and " b".
                string[] array = value.Split(new char[] { ',' }, StringSplitOptions.None);
                return array;
            }
        }

        public static string ConvertArrayToString(Array array)
        {
            if (array == null)
                return string.Empty;

            string arrayString = string.Empty;
            // Each row is bracketed and rows are joined with no separator, so a 2x2 array
            // {{1,2},{3,4}} becomes "[1, 2][3, 4]", the form ConvertStringToArray splits; arrays
            // of any other rank produce an empty string.
            if (array.Rank == 2)
            {
                for (int i = 0; i < array.GetLength(0); i++)
                {
                    arrayString += "[";
                    for (int j = 0; j < array.GetLength(1); j++)
                    {
                        if (j != 0) arrayString += ", ";
                        arrayString += array.GetValue(i, j);
                    }
                    arrayString += "]";
                }
            }
            else if(array.Rank == 1)
            {
                // The loop runs from the declared lower bound, so arrays that do not start at zero
                // are read in full.
                for (int i = array.GetLowerBound(0); i <= array.GetUpperBound(0); i++)
                {
                    if (i > array.GetLowerBound(0)) arrayString += ", ";
                    arrayString += array.GetValue(i);
                }
            }

            return arrayString;
        }
    }
}
