using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.Telriria
{
    /// <summary>
    /// Font family strings for Telriria. All three weights point to the same string.
    /// </summary>
    public static class BrandStringFonts
    {
        /// <summary>
        /// The declaring assembly is captured once and used for font resource lookup.
        /// </summary>
        public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;

        public static readonly string RegularFontString = "#Value";
        public static readonly string MediumFontString = "#Value";
        public static readonly string LightFontString = "#Value";
    }
}
