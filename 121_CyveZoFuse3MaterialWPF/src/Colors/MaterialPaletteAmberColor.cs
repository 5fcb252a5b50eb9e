/*
 * Exposes the fourteen Amber shades as static read-only Color properties. Each is copied from
 * MaterialPaletteColors.Amber when this class is first initialized. Color is a value type, so
 * later changes made through the settable properties of MaterialPaletteColors.Amber do not show up
 * here.
 */
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public static class MaterialPaletteAmberColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Amber.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Amber.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Amber.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Amber.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Amber.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Amber.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Amber.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Amber.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Amber.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Amber.NineHundredColor;
    /// <summary>
    /// The four A-prefixed shades are declared on MaterialPaletteColor. They can be read here only
    /// because MaterialPaletteColors types Amber as that class.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Amber.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Amber.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Amber.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Amber.ASevenHundredColor;
}
