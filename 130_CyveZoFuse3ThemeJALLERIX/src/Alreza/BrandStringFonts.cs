using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.Alreza;

/// <summary>
/// Font family names for the Alreza edition, each with a leading '#'.
/// </summary>
public static class BrandStringFonts
{
    /// <summary>
    /// The assembly holding this type, given so fonts can be located in this edition.
    /// </summary>
    public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;
    
    /// <summary>
    /// Regular maps to the Light face, while Medium and Light both map to the plain face.
    /// </summary>
    public static readonly string RegularFontString = "#GN Elliot Light";
    public static readonly string MediumFontString = "#GN Elliot";
    public static readonly string LightFontString = "#GN Elliot";
}
