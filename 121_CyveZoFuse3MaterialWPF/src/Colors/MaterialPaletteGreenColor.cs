/*
 * Offers the Green palette's fourteen shades as static read-only Color properties. Each is filled
 * from MaterialPaletteColors.Green once, when this class is first initialized. Color is a value
 * type, so later assignments through the shared Green palette object do not alter what these
 * properties return.
 */
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public static class MaterialPaletteGreenColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Green.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Green.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Green.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Green.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Green.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Green.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Green.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Green.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Green.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Green.NineHundredColor;
    /// <summary>
    /// The A-prefixed shades are declared on MaterialPaletteColor. They are readable here because
    /// MaterialPaletteColors types Green as that class rather than as the base palette type.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Green.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Green.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Green.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Green.ASevenHundredColor;
}
