/*
 * Publishes the Orange shades of MaterialPaletteColors.Orange as static, getter-only Color
 * properties on a class of their own. Each value is read once, during type initialization, from
 * the source member with the same name. The class has no other state and no methods, so nothing
 * depends on call order.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

/// <summary>
/// Because these are initialize-once properties with no setters, a later reassignment inside
/// MaterialPaletteColors.Orange leaves the values here unchanged.
/// </summary>
public static class MaterialPaletteOrangeColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Orange.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Orange.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Orange.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Orange.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Orange.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Orange.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Orange.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Orange.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Orange.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Orange.NineHundredColor;

    /// <summary>
    /// The A-prefixed group holds four shades against the ten numbered ones. Each is taken by name
    /// from MaterialPaletteColors.Orange, just as they are.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Orange.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Orange.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Orange.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Orange.ASevenHundredColor;
}
