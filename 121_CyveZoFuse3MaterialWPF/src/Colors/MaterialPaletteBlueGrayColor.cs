/*
 * Exposes the ten numbered BlueGray shades as static read-only Color properties, copied by value
 * from MaterialPaletteColors.BlueGray on first use of this class, so later edits to that shared
 * palette object do not reach them. MaterialPaletteColors types BlueGray as
 * MaterialBasePaletteColor, so the A-prefixed properties declared on MaterialPaletteColor cannot
 * be read from it.
 */
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public static class MaterialPaletteBlueGrayColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.BlueGray.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.BlueGray.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.BlueGray.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.BlueGray.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.BlueGray.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.BlueGray.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.BlueGray.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.BlueGray.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.BlueGray.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.BlueGray.NineHundredColor;
}
