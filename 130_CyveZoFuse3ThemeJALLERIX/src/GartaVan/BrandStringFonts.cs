using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.GartaVan;

/// <summary>
/// Font family names for GartaVan, each with a leading '#'.
/// </summary>
public static class BrandStringFonts
{
    public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;
    
    /// <summary>
    /// Regular maps to the Light face; Medium and Light share the plain face.
    /// </summary>
    public static readonly string RegularFontString = "#GN Elliot Light";
    public static readonly string MediumFontString = "#GN Elliot";
    public static readonly string LightFontString = "#GN Elliot";
}
