/*
 * Publishes the Cyan palette's fourteen shades as static read-only Color properties. Each is
 * copied from MaterialPaletteColors.Cyan the first time this class is initialized. Since Color is
 * a struct, later assignments on that shared palette object are not reflected here.
 */
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public static class MaterialPaletteCyanColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Cyan.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Cyan.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Cyan.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Cyan.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Cyan.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Cyan.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Cyan.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Cyan.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Cyan.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Cyan.NineHundredColor;
    /// <summary>
    /// The A-prefixed shades are readable because MaterialPaletteColors types Cyan as
    /// MaterialPaletteColor, the class that declares them, rather than as the base palette type.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Cyan.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Cyan.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Cyan.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Cyan.ASevenHundredColor;
}
