/*
 * Exposes all fourteen DeepOrange shades as static get-only Color properties. Their values are
 * copied from MaterialPaletteColors.DeepOrange during this class's static initialization, which
 * also forces MaterialPaletteColors to build its palettes first if it has not yet done so. Later
 * assignments on that shared palette object do not change these copies.
 */
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public static class MaterialPaletteDeepOrangeColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.DeepOrange.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.DeepOrange.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.DeepOrange.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.DeepOrange.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.DeepOrange.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.DeepOrange.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.DeepOrange.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.DeepOrange.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.DeepOrange.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.DeepOrange.NineHundredColor;
    /// <summary>
    /// These four come from the A-prefixed properties declared on MaterialPaletteColor. They are
    /// available because DeepOrange is typed as that class in MaterialPaletteColors, unlike Brown,
    /// Gray and BlueGray.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.DeepOrange.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.DeepOrange.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.DeepOrange.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.DeepOrange.ASevenHundredColor;
}
