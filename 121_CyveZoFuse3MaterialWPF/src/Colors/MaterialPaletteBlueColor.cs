/*
 * Offers each of the fourteen Blue shades as a static Color getter, filled once from
 * MaterialPaletteColors.Blue during this class's static initialization. The values are copies of
 * Color structs, so assigning new shades to the shared Blue palette object afterwards leaves these
 * properties unchanged.
 */
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public static class MaterialPaletteBlueColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Blue.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Blue.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Blue.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Blue.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Blue.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Blue.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Blue.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Blue.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Blue.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Blue.NineHundredColor;
    /// <summary>
    /// AOneHundredColor through ASevenHundredColor are declared on MaterialPaletteColor. That is
    /// the type MaterialPaletteColors gives Blue, which is what lets them be read here.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Blue.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Blue.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Blue.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Blue.ASevenHundredColor;
}
