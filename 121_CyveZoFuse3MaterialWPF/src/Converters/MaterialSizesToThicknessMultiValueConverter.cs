/*
 * Picks the entry of a MaterialThicknesses collection that matches the current breakpoint's
 * MaterialSize and turns it into a WPF Thickness. Conversion back throws NotSupportedException.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse3.Material.WPF.Converters;

public class MaterialSizesToThicknessMultiValueConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Both inputs must be present in this order, breakpoint first then thicknesses, or the
        // binding gets UnsetValue.
        if (values != null 
            && values.Length == 2 
            && values[0] is MaterialBreakpoint
            && values[1] is MaterialThicknesses)
        {
            MaterialBreakpoint materialSizes = (MaterialBreakpoint)values[0];
            MaterialThicknesses materialThickness = (MaterialThicknesses)values[1];

            // FindMaterialThicknessOrDefault decides what comes back when no entry matches the
            // size.
            MaterialThickness selectedMaterialThickness = materialThickness.FindMaterialThicknessOrDefault(materialSizes.MaterialSize);

            Thickness convertedThickness = new Thickness(selectedMaterialThickness.Left, 
                selectedMaterialThickness.Top, selectedMaterialThickness.Right, selectedMaterialThickness.Bottom);

            return convertedThickness;
        }

        return DependencyProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
