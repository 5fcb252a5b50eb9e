/*
 * Mirrors MaterialPaletteColors.LightGreen as static, getter-only Color properties on a class of
 * its own. Every property is initialized once, when the type is first initialized, from the
 * same-named member of the LightGreen source. No other fields, methods or call order are involved.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

/// <summary>
/// The values are fixed at type initialization. If a MaterialPaletteColors.LightGreen member is
/// reassigned after that, the change is not seen here, because the initializer never runs again.
/// </summary>
public static class MaterialPaletteLightGreenColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.LightGreen.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.LightGreen.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.LightGreen.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.LightGreen.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.LightGreen.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.LightGreen.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.LightGreen.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.LightGreen.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.LightGreen.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.LightGreen.NineHundredColor;
    
    /// <summary>
    /// The A-prefixed shades form a separate group of four. They are read by name from
    /// MaterialPaletteColors.LightGreen in the same way as the ten numbered shades.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.LightGreen.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.LightGreen.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.LightGreen.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.LightGreen.ASevenHundredColor;

}
