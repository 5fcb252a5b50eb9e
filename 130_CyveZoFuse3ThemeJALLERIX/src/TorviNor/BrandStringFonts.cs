namespace CyveZo.Fuse3.Theme.JALLERIX.TorviNor
{
    using System.Reflection;

    /// <summary>
    /// Font names for TorviNor, set once in the static constructor. The '#' prefix is kept as part
    /// of each string.
    /// </summary>
    public static class BrandStringFonts
    {
        #region Class/Type Ctor
        #region static
        /// <summary>
        ///   Initializes static members of the <see cref="BrandStringFonts" /> class
        /// </summary>
        static BrandStringFonts()
        {
            // Taken from this class's own type, so it always refers to the TorviNor assembly.
            Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;
            // Regular and Medium use the same face.
            RegularFontString = "#Arial";
            // This is the same string as RegularFontString.
            MediumFontString = "#Arial";
            // Only Light uses a different face here. This is the reverse of the other brands,
            // where Regular carries the Light-named face.
            LightFontString = "#Arial MT Std Light";
        }
        #endregion
        #endregion
        #region Public properties
        /// <summary>
        /// Readonly, so it can only be assigned in the static constructor.
        /// </summary>
        public static readonly Assembly Assembly;
        /// <summary>
        /// Readonly once the type has been initialised.
        /// </summary>
        public static readonly string RegularFontString;
        /// <summary>
        /// Readonly once the type has been initialised.
        /// </summary>
        public static readonly string MediumFontString;
        /// <summary>
        /// Readonly once the type has been initialised.
        /// </summary>
        public static readonly string LightFontString;
        #endregion
    }
}
