/*
 * Offers the Red shades of MaterialPaletteColors.Red as static, getter-only Color properties under
 * their own class name. Each property is filled once, when the type is initialized, from the
 * source member of the same name. There is no further state and no required call order.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

/// <summary>
/// Values are fixed at type initialization. A later reassignment of a MaterialPaletteColors.Red
/// member is not reflected in these properties.
/// </summary>
public static class MaterialPaletteRedColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Red.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Red.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Red.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Red.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Red.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Red.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Red.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Red.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Red.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Red.NineHundredColor;
    
    /// <summary>
    /// The four A-prefixed shades are copied from MaterialPaletteColors.Red by name, exactly as the
    /// ten numbered shades above are.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Red.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Red.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Red.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Red.ASevenHundredColor;

}
