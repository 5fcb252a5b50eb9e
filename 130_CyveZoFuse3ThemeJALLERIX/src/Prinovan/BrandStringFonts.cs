using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.Prinovan
{
    /// <summary>
    /// Font family strings for Prinovan. Regular maps to the Light face, while Medium and Light both
    /// map to the base face.
    /// </summary>
    public static class BrandStringFonts
    {
        /// <summary>
        /// The assembly that declares this class, captured once at type initialisation. It
        /// identifies which assembly the brand's font resources are looked up from.
        /// </summary>
        public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;

        public static readonly string RegularFontString = "#Open Sans Light";
        public static readonly string MediumFontString = "#Open Sans";
        public static readonly string LightFontString = "#Open Sans";
    }
}
