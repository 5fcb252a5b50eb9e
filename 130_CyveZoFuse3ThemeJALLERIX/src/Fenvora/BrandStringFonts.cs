namespace CyveZo.Fuse3.Theme.JALLERIX.Fenvora
{
    using System.Reflection;

    /// <summary>
    /// Font names for Fenvora, set once in the static constructor. The '#' prefix is kept as part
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
            // Taken from this class's own type, so it always refers to the Fenvora assembly.
            Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;
            // Regular is given the face whose name ends in Light.
            RegularFontString = "#Open Sans Light";
            // This is the same string as LightFontString.
            MediumFontString = "#Open Sans";
            // This is the same string as MediumFontString.
            LightFontString = "#Open Sans";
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
