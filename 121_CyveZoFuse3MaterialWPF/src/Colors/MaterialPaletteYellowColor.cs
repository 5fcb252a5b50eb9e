/*
 * Exposes the Yellow shades held by MaterialPaletteColors.Yellow as static Color properties on a
 * class of their own. Each getter-only property reads the same-named source member once, during
 * type initialization. Nothing else is stored, and callers need no particular call order.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

/// <summary>
/// All values are fixed when this type is initialized. A later reassignment inside
/// MaterialPaletteColors.Yellow is not seen through these properties.
/// </summary>
public static class MaterialPaletteYellowColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Yellow.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Yellow.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Yellow.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Yellow.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Yellow.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Yellow.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Yellow.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Yellow.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Yellow.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Yellow.NineHundredColor;
    
    /// <summary>
    /// The four A-prefixed shades stand apart from the ten numbered ones but are copied from
    /// MaterialPaletteColors.Yellow by name in the same way.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Yellow.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Yellow.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Yellow.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Yellow.ASevenHundredColor;

}
