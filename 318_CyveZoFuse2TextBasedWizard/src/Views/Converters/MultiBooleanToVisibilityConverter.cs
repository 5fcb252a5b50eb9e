using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse2.TextBasedWizard.Views.Converters
{
    public class MultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        private const string AND_TRUE = "&&";
        private const string OR_TRUE = "||";

        /// <summary>
        /// Method for MultiBinding. Combines boolean values with AND (default, or parameter "&amp;&amp;") or OR (parameter "||")
        /// and returns Visible or Collapsed. Any null or non-boolean value gives Collapsed.
        /// </summary>
        /// <param name="values">Boolean values to combine.</param>
        /// <param name="targetType">Target type of the binding.</param>
        /// <param name="parameter">Combination operator.</param>
        /// <param name="culture">Culture of the binding.</param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {
                // A true seed means AND and a false seed means OR. Empty, null or unknown
                // parameters keep AND.
                bool result = true;

                if (parameter != null && !string.IsNullOrWhiteSpace(parameter.ToString()))
                {
                    if (parameter.ToString().Equals(AND_TRUE, StringComparison.OrdinalIgnoreCase))
                    {
                        result = true;
                    }
                    else if (parameter.ToString().Equals(OR_TRUE, StringComparison.OrdinalIgnoreCase))
                    {
                        result = false;
                    }
                }

                // An empty values array never enters the loop, so under AND it yields Visible and
                // under OR it yields Collapsed.
                for (int i = 0; i < values.Length; i++)
                {
                    if ((values[i]) == null)
                    {
                        return Visibility.Collapsed;
                    }
                    else if (values[i].GetType() != typeof(bool))
                    {
                        return Visibility.Collapsed;
                    }

                    // Both operators stop at the first deciding value, so with {true, false, null}
                    // AND returns Collapsed at the false and OR returns Visible at the first true,
                    // before the null is checked.
                    if (result && !((bool)values[i])) //AND (&&) condition
                    {
                        return Visibility.Collapsed;
                    }
                    else if (!result && ((bool)values[i])) // OR (||) condition
                    {
                        return Visibility.Visible;
                    }
                }
                
                if (result == true)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only one-way bindings can use this converter.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, 
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
