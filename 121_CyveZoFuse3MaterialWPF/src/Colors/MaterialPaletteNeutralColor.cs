/*
 * Exposes the two neutral colors, black and white, from MaterialPaletteColors.Neutral as static
 * properties.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public static class MaterialPaletteNeutralColor
{
    public static Color BlackColor { get; } = MaterialPaletteColors.Neutral.BlackColor;
    public static Color WhiteColor { get; } = MaterialPaletteColors.Neutral.WhiteColor;
}
