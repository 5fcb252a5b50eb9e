/*
 * Copies a MaterialThicknessPaddings collection into a new MaterialThicknesses collection, one
 * MaterialThickness per padding. Conversion back throws NotSupportedException.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse3.Material.WPF.Converters;

public class MaterialThicknessPaddingsToMaterialThicknessesValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any other input type, including null, gives UnsetValue.
        if (value is MaterialThicknessPaddings)
        {
            MaterialThicknessPaddings inputPaddings = (MaterialThicknessPaddings)value;

            MaterialThicknesses materialThicknesses = new MaterialThicknesses();

            // Walks the paddings by index in their stored order. An empty input skips the loop and
            // returns an empty MaterialThicknesses.
            for (int count = 0; count < inputPaddings.Count; count++)
            {
                MaterialThicknessPadding sourcePadding = inputPaddings.ElementAt(count);

                // Each copy keeps the padding's MaterialSize and its four sides in a new object,
                // so the input paddings are never modified.
                MaterialThickness destinationPadding = new MaterialThickness(sourcePadding.MaterialSize)
                {
                    Left = sourcePadding.Thickness.Left,
                    Top = sourcePadding.Thickness.Top,
                    Right = sourcePadding.Thickness.Right,
                    Bottom = sourcePadding.Thickness.Bottom
                };

                materialThicknesses.Add(destinationPadding);
            }

            return materialThicknesses;
        }

        return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
