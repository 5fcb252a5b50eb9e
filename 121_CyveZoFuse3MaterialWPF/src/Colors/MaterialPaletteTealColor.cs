/*
 * Republishes MaterialPaletteColors.Teal as a standalone class of static Color properties. Each
 * getter-only property copies the Teal member with the same name once, during type initialization.
 * The class holds no other state and defines no methods.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

/// <summary>
/// Without setters, each property keeps the value the Teal source had when this type was first
/// initialized. It does not follow later changes to that source.
/// </summary>
public static class MaterialPaletteTealColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Teal.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Teal.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Teal.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Teal.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Teal.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Teal.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Teal.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Teal.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Teal.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Teal.NineHundredColor;
    
    /// <summary>
    /// The A-prefixed entries form a group of four. They are read by name from
    /// MaterialPaletteColors.Teal, matching how the ten numbered shades are read.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Teal.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Teal.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Teal.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Teal.ASevenHundredColor;

}
