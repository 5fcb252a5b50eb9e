using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.Obrirex;

/// <summary>
/// Font family names for Obrirex, each with a leading '#'.
/// </summary>
public static class BrandStringFonts
{
    public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;
    
    /// <summary>
    /// Regular maps to the Light face; Medium and Light share the plain face.
    /// </summary>
    public static readonly string RegularFontString = "#Open Sans Light";
    public static readonly string MediumFontString = "#Open Sans";
    public static readonly string LightFontString = "#Open Sans";
}
