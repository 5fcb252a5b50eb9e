/*
 * Publishes the ten numbered Gray shades as static read-only Color properties, each copied by
 * value from MaterialPaletteColors.Gray on first use of this class. Gray is typed there as
 * MaterialBasePaletteColor, so the A-prefixed shades of MaterialPaletteColor are not reachable.
 * Later changes to the shared palette object are not reflected.
 */
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public static class MaterialPaletteGrayColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Gray.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Gray.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Gray.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Gray.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Gray.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Gray.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Gray.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Gray.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Gray.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Gray.NineHundredColor;
}
