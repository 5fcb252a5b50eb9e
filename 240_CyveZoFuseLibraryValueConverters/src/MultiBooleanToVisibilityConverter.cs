/*
 * Combines several bound booleans into one Visibility, using AND unless the parameter is "||",
 * which switches to OR, and collapses on any null or non-bool entry it reaches first.
 */
namespace CyveZo.Fuse.Library.ValueConverters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class MultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        private const string AND_TRUE = "&&";
        private const string OR_TRUE = "||";

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {
                // A missing, blank or unrecognised parameter keeps AND.
                var testForTrue = true; // Default
                if (parameter != null && !string.IsNullOrWhiteSpace(parameter.ToString()))
                {
                    // If the parameter is set default to that operator
                    if (parameter.ToString().Equals(AND_TRUE, StringComparison.InvariantCultureIgnoreCase))
                        testForTrue = true;
                    else if (parameter.ToString().Equals(OR_TRUE,StringComparison.InvariantCultureIgnoreCase))
                        testForTrue = false;
                }

                // Example: in AND mode [true, false] collapses at the second entry, and in OR mode
                // [false, true] becomes visible at the second entry.
                for (var i = 0; i < values.Length; i++)
                {
                    // Entries are checked in order, so in OR mode an earlier true still returns
                    // Visible before a bad entry is reached.
                    if (values[i] == null)
                        return Visibility.Collapsed;

                    if (values[i].GetType() != typeof(bool))
                        return Visibility.Collapsed;

                    if (testForTrue && !(bool)values[i])
                        return Visibility.Collapsed;

                    if(!testForTrue && (bool)values[i])
                        return Visibility.Visible;
                }

                // Reaching here means every value was true for AND, or none was true for OR, so an
                // empty array gives Visible for AND and Collapsed for OR.
                return testForTrue ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
