/*
 * Combines a number and a MaterialGridUnitTypes value from a multi-binding into a WPF GridLength,
 * and splits a GridLength back into those two parts. Both directions go through the two private
 * switch methods. These map Star, Pixel and Auto one to one and fall back to Auto for any other
 * value. Wrong input gives UnsetValue, which WPF treats as no value.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse3.Material.WPF.Converters;

public class MaterialGridLengthToGridLengthMultiValueConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // values[0] must be a boxed Double exactly. An int or a string fails the type test, and
        // the binding gets UnsetValue instead of a length.
        if (values != null 
            && values.Length == 2 
            && values[0] is Double
            && values[1] is MaterialGridUnitTypes)
        {
            // GridLength's constructor throws for NaN or infinite values, and this method does not
            // catch that exception.
            GridLength convertedGridLength = new GridLength((Double)values[0], MaterialGridLengthUnitToGridLengthUnit((MaterialGridUnitTypes)values[1]));

            return convertedGridLength;
        }

        return DependencyProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        if (value is GridLength)
        {
            GridLength fromGridLength = (GridLength)value;

            // Returns the parts in the order Convert expects them. For example, a 2* length
            // becomes { 2.0, Star }.
            return new object[] { fromGridLength.Value, GridLengthUnitToMaterialGridLengthUnit(fromGridLength.GridUnitType) };
        }

        // Both slots hold UnsetValue, which tells WPF to set no value on either source binding.
        return new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
    }

    #region Converters

    private GridUnitType MaterialGridLengthUnitToGridLengthUnit(MaterialGridUnitTypes materialGridUnitTypes)
    {
        // Auto is the starting value, so an enum value not listed in the switch converts to Auto.
        GridUnitType convertedGridUnitType = GridUnitType.Auto;
        switch (materialGridUnitTypes)
        {
            case MaterialGridUnitTypes.Star:
                convertedGridUnitType = GridUnitType.Star;
                break;
            case MaterialGridUnitTypes.Pixel:
                convertedGridUnitType = GridUnitType.Pixel;
                break;
            case MaterialGridUnitTypes.Auto:
                convertedGridUnitType = GridUnitType.Auto;
                break;
        }

        return convertedGridUnitType;
    }

    private MaterialGridUnitTypes GridLengthUnitToMaterialGridLengthUnit(GridUnitType gridUnitTypes)
    {
        // The same Auto fallback applies in this direction, so a GridUnitType outside the three
        // cases is reported as Auto.
        MaterialGridUnitTypes convertedMaterialGridUnitType = MaterialGridUnitTypes.Auto;
        switch (gridUnitTypes)
        {
            case GridUnitType.Star:
                convertedMaterialGridUnitType = MaterialGridUnitTypes.Star;
                break;
            case GridUnitType.Pixel:
                convertedMaterialGridUnitType = MaterialGridUnitTypes.Pixel;
                break;
            case GridUnitType.Auto:
                convertedMaterialGridUnitType = MaterialGridUnitTypes.Auto;
                break;
        }

        return convertedMaterialGridUnitType;
    }

    #endregion
}
