/*
 * Flattens MaterialPaletteColors.Pink into a static class of Color properties. Each getter-only
 * property copies the same-named Pink member once, when the type is initialized. The class keeps
 * nothing else and has no methods or ordering rules.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

/// <summary>
/// Every value is fixed at type initialization. A change made later to the
/// MaterialPaletteColors.Pink members does not reach these properties.
/// </summary>
public static class MaterialPalettePinkColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Pink.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Pink.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Pink.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Pink.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Pink.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Pink.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Pink.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Pink.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Pink.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Pink.NineHundredColor;
    
    /// <summary>
    /// The four A-prefixed shades follow the numbered ones. Each is read from
    /// MaterialPaletteColors.Pink under the same name.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Pink.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Pink.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Pink.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Pink.ASevenHundredColor;

}
