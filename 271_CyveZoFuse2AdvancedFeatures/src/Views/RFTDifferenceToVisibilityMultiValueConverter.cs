using System;
using System.Windows;
using System.Windows.Data;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.AdvancedFeatures.Views
{
/// <summary>
/// Multivalue converter to return visibility based on RFT selection
/// </summary>
public class RFTDifferenceToVisibilityMultiValueConverter : IMultiValueConverter
{
    /// <summary>
    /// IMultiValueConverter method implementation to convert the values to Visibility
    /// </summary>
    /// <param name="values">
    /// Array of values passed by bindings in this order:
    /// 1) the value received from the Rft indicator providing information regarding the presence of Rft selection
    /// 2) the Rft selected value corresponding for the given model
    /// 3) the current value selected corresponding to the given model
    /// </param>
    /// <param name="targetType">not used</param>
    /// <param name="parameter">not used</param>
    /// <param name="culture">not used</param>
    /// <returns>
    /// Visibility.Visible if all of the following conditions are met
    /// *) The Rft indicator value is true
    /// *) RFT Selected value is not null and not empty
    /// *) RFT Selected value does not match the current value
    /// </returns>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // The result is collapsed unless every check below passes, including a wrong value count,
        // a non-bool first value or a null current value.
        Visibility isVisible = Visibility.Collapsed;
        if (values != null && values.Length == 3 && values[0] is bool && values[2] != null)
        {
            // A missing entry, or one of another type, becomes null and keeps the result
            // collapsed.
            var rftEntry = values[1] as FeatureValue;
            if ((bool)values[0] == true)
            {
                // Ordinal comparison against ToString of the current value. For example, a
                // proposed id "2" against a current value of 2 is a match and stays hidden, while
                // "2" against "3" becomes visible.
                if (!string.IsNullOrEmpty(rftEntry?.FeatureValueId) && !rftEntry.FeatureValueId.Equals(values[2].ToString(), StringComparison.Ordinal))
                {
                    isVisible = Visibility.Visible;
                }
            }
        }

        return isVisible;
    }

    /// <summary>
    /// IMultiValueConverter method needing to be implemented. Currently not required
    /// </summary>
    /// <param name="value">not used</param>
    /// <param name="targetTypes">not used</param>
    /// <param name="parameter">not used</param>
    /// <param name="culture">not used</param>
    /// <exception cref="NotImplementedException"></exception>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        // Bindings using this converter must be one-way, because converting back throws.
        throw new NotImplementedException();
    }
}
}
