/*
 * Re-exposes the Lime shades held by MaterialPaletteColors.Lime as static Color properties on a
 * standalone class. Each getter-only property copies its same-named source member once, during
 * type initialization. Nothing else is stored, and no call order matters.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

/// <summary>
/// With no setters, each value stays what MaterialPaletteColors.Lime held when this type was
/// initialized. Later changes to the source are not reflected.
/// </summary>
public static class MaterialPaletteLimeColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Lime.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Lime.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Lime.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Lime.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Lime.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Lime.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Lime.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Lime.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Lime.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Lime.NineHundredColor;
    
    /// <summary>
    /// The four A-prefixed shades sit apart from the ten numbered ones but are copied from
    /// MaterialPaletteColors.Lime by name in the same way.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Lime.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Lime.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Lime.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Lime.ASevenHundredColor;

}
