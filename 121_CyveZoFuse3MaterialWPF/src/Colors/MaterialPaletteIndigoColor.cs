/*
 * Exposes the Indigo shades from MaterialPaletteColors.Indigo as flat static Color properties
 * under one class name. Each property reads its value once, from the member of the same name, when
 * the type is initialized. The class holds no other state and needs no call order.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

/// <summary>
/// All properties are static and getter-only. Each one keeps the value MaterialPaletteColors.Indigo
/// had at type initialization, so a later reassignment there does not show up here.
/// </summary>
public static class MaterialPaletteIndigoColor
{
    public static Color FiftyColor { get; } = MaterialPaletteColors.Indigo.FiftyColor;
    public static Color OneHundredColor { get; } = MaterialPaletteColors.Indigo.OneHundredColor;
    public static Color TwoHundredColor { get; } = MaterialPaletteColors.Indigo.TwoHundredColor;
    public static Color ThreeHundredColor { get; } = MaterialPaletteColors.Indigo.ThreeHundredColor;
    public static Color FourHundredColor { get; } = MaterialPaletteColors.Indigo.FourHundredColor;
    public static Color FiveHundredColor { get; } = MaterialPaletteColors.Indigo.FiveHundredColor;
    public static Color SixHundredColor { get; } = MaterialPaletteColors.Indigo.SixHundredColor;
    public static Color SevenHundredColor { get; } = MaterialPaletteColors.Indigo.SevenHundredColor;
    public static Color EightHundredColor { get; } = MaterialPaletteColors.Indigo.EightHundredColor;
    public static Color NineHundredColor { get; } = MaterialPaletteColors.Indigo.NineHundredColor;
    
    /// <summary>
    /// The A-prefixed group has four entries rather than ten and is copied by name from
    /// MaterialPaletteColors.Indigo, like the numbered shades.
    /// </summary>
    public static Color AOneHundredColor { get; } = MaterialPaletteColors.Indigo.AOneHundredColor;
    public static Color ATwoHundredColor { get; } = MaterialPaletteColors.Indigo.ATwoHundredColor;
    public static Color AFourHundredColor { get; } = MaterialPaletteColors.Indigo.AFourHundredColor;
    public static Color ASevenHundredColor { get; } = MaterialPaletteColors.Indigo.ASevenHundredColor;

}
