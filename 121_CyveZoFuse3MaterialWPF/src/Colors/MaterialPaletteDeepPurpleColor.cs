/*
 * Exposes all fourteen DeepPurple shades as static get-only Color properties, copied from
 * MaterialPaletteColors.DeepPurple when this class is initialized. Initializing this class first
 * triggers MaterialPaletteColors to build its palettes if needed. Because the values are Color
 * structs, edits made later to the shared DeepPurple palette object leave them as they were.
 */
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public static class MaterialPaletteDeepPurpleColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.DeepPurple.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.DeepPurple.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.DeepPurple.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.DeepPurple.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.DeepPurple.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.DeepPurple.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.DeepPurple.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.DeepPurple.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.DeepPurple.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.DeepPurple.NineHundredColor;
    /// <summary>
    /// The A-prefixed shades exist on MaterialPaletteColor. MaterialPaletteColors gives DeepPurple
    /// that type, so they can be read here, whereas the base-typed palettes expose only the
    /// numbered ten.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.DeepPurple.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.DeepPurple.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.DeepPurple.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.DeepPurple.ASevenHundredColor;
}
