/*
 * Converts a MaterialGridLength into a WPF GridLength and back. The number is kept, and the unit
 * is translated through two private switch methods that map Star, Pixel and Auto one to one. Any
 * input of the wrong type yields UnsetValue in either direction, which WPF treats as no value.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse3.Material.WPF.Converters;

public class MaterialGridLengthToGridLengthValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The pattern match also rejects null, so a null source gives UnsetValue rather than an
        // exception. The constructor that follows throws for NaN or infinite values.
        if (value is MaterialGridLength materialGridLength)
        {
            GridLength convertedGridLength = new GridLength(materialGridLength.Value, MaterialGridLengthUnitToGridLengthUnit(materialGridLength.MaterialGridUnitType));

            return convertedGridLength;
        }

        return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is GridLength)
        {
            GridLength fromGridLength = (GridLength)value;

            // Builds a new MaterialGridLength from the GridLength's Value and mapped unit, so a
            // 48-pixel length becomes MaterialGridLength(48, Pixel).
            return new MaterialGridLength(fromGridLength.Value, GridLengthUnitToMaterialGridLengthUnit(fromGridLength.GridUnitType));
        }

        return DependencyProperty.UnsetValue;
    }

    #region Converters

    private GridUnitType MaterialGridLengthUnitToGridLengthUnit(MaterialGridUnitTypes materialGridUnitTypes)
    {
        // Starting from Auto makes any MaterialGridUnitTypes value outside the three cases become
        // GridUnitType.Auto.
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
        // The same default means any GridUnitType outside the three cases comes back as Auto.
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
