/*
 * Builds every palette once, when the class is first used, by running each entry of
 * MaterialPalettes through the ConvertToColor extension, and shares the resulting objects through
 * get-only static properties. Sixteen palettes are typed as MaterialPaletteColor, three as
 * MaterialBasePaletteColor and one as MaterialNeutralPaletteColor. The per-palette static classes
 * read their shades from these properties during their own initialization. The objects have
 * settable Color properties, so a change made through one is seen by later readers of the same
 * property but not by shade values already copied out.
 */
using CyveZo.Fuse3.Material.WPF.Extensions;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public static class MaterialPaletteColors
{
    public static MaterialPaletteColor Red { get; } = MaterialPalettes.Red.ConvertToColor();
    public static MaterialPaletteColor Pink { get; } = MaterialPalettes.Pink.ConvertToColor();
    public static MaterialPaletteColor Purple { get; } = MaterialPalettes.Purple.ConvertToColor();
    public static MaterialPaletteColor DeepPurple { get; } = MaterialPalettes.DeepPurple.ConvertToColor();
    public static MaterialPaletteColor Indigo { get; } = MaterialPalettes.Indigo.ConvertToColor();
    public static MaterialPaletteColor Blue { get; } = MaterialPalettes.Blue.ConvertToColor();
    public static MaterialPaletteColor LightBlue { get; } = MaterialPalettes.LightBlue.ConvertToColor();
    public static MaterialPaletteColor Cyan { get; } = MaterialPalettes.Cyan.ConvertToColor();
    public static MaterialPaletteColor Teal { get; } = MaterialPalettes.Teal.ConvertToColor();
    public static MaterialPaletteColor Green { get; } = MaterialPalettes.Green.ConvertToColor();
    public static MaterialPaletteColor LightGreen { get; } = MaterialPalettes.LightGreen.ConvertToColor();
    public static MaterialPaletteColor Lime { get; } = MaterialPalettes.Lime.ConvertToColor();
    public static MaterialPaletteColor Yellow { get; } = MaterialPalettes.Yellow.ConvertToColor();
    public static MaterialPaletteColor Amber { get; } = MaterialPalettes.Amber.ConvertToColor();
    public static MaterialPaletteColor Orange { get; } = MaterialPalettes.Orange.ConvertToColor();
    public static MaterialPaletteColor DeepOrange { get; } = MaterialPalettes.DeepOrange.ConvertToColor();
    /// <summary>
    /// Brown, Gray and BlueGray use the base type, so the A-prefixed shades declared on
    /// MaterialPaletteColor cannot be read from them.
    /// </summary>
    public static MaterialBasePaletteColor Brown { get; } = MaterialPalettes.Brown.ConvertToColor();
    public static MaterialBasePaletteColor Gray { get; } = MaterialPalettes.Gray.ConvertToColor();
    public static MaterialBasePaletteColor BlueGray { get; } = MaterialPalettes.BlueGray.ConvertToColor();
    public static MaterialNeutralPaletteColor Neutral { get; } = MaterialPalettes.Neutral.ConvertToColor();
}
