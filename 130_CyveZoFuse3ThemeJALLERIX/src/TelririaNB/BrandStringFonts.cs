using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.TelririaNB
{
    /// <summary>
    /// Font family strings for TelririaNB. Regular maps to the Light face, while Medium and Light
    /// use the base face.
    /// </summary>
    public static class BrandStringFonts
    {
        /// <summary>
        /// The declaring assembly is captured once and used for font resource lookup.
        /// </summary>
        public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;

        public static readonly string RegularFontString = "#GN Elliot Light";
        public static readonly string MediumFontString = "#GN Elliot";
        public static readonly string LightFontString = "#GN Elliot";
    }
}
