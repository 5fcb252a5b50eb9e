/*
 * Publishes the ten numbered Brown shades as static read-only Color properties, each copied from
 * MaterialPaletteColors.Brown when this class is first initialized. Because Brown is typed there
 * as MaterialBasePaletteColor, the A-prefixed shades of MaterialPaletteColor cannot be taken from
 * it. Since Color is a struct, later edits to the shared palette are not seen here.
 */
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public static class MaterialPaletteBrownColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Brown.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Brown.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Brown.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Brown.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Brown.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Brown.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Brown.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Brown.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Brown.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Brown.NineHundredColor;
}
