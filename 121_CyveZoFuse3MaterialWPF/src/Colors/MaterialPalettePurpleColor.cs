/*
 * Surfaces the Purple shades held by MaterialPaletteColors.Purple as static Color properties on a
 * standalone class. Each getter-only property takes its value once, during type initialization,
 * from the member of the same name. No other state or methods exist here.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

/// <summary>
/// Because no property has a setter, the values stay what MaterialPaletteColors.Purple held when
/// this type was initialized. Later reassignments there are not seen.
/// </summary>
public static class MaterialPalettePurpleColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Purple.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Purple.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Purple.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Purple.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Purple.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Purple.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Purple.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Purple.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Purple.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Purple.NineHundredColor;
    
    /// <summary>
    /// The A-prefixed shades are a separate group of four. They are copied by name from
    /// MaterialPaletteColors.Purple, like the ten numbered shades.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Purple.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Purple.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Purple.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Purple.ASevenHundredColor;

}
