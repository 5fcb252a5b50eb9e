/*
 * Gives the LightBlue shades of MaterialPaletteColors.LightBlue a standalone static class of Color
 * properties. Each property is filled once, during type initialization, from the member of
 * MaterialPaletteColors.LightBlue with the same name. The class keeps no state beyond these values
 * and has no methods.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

/// <summary>
/// The properties have no setters, so each value stays fixed at what the source held when this type
/// was first initialized. Renaming a source member breaks the matching initializer at compile time.
/// </summary>
public static class MaterialPaletteLightBlueColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.LightBlue.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.LightBlue.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.LightBlue.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.LightBlue.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.LightBlue.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.LightBlue.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.LightBlue.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.LightBlue.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.LightBlue.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.LightBlue.NineHundredColor;
    
    /// <summary>
    /// These four A-prefixed entries follow the same by-name copy as the ten numbered shades above
    /// them.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.LightBlue.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.LightBlue.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.LightBlue.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.LightBlue.ASevenHundredColor;

}
