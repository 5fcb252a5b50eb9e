namespace CyveZo.Fuse3.Theme.JALLERIX.Mitano
{
    using System.Reflection;

    /// <summary>
    /// Font names for Mitano, set once in the static constructor. Each name starts with '#', and
    /// that prefix is kept as part of the string.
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
            // The assembly comes from this class's own type, so it always refers to the assembly
            // holding this brand.
            Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;
            // Regular is given the face whose name ends in Light. Medium and Light are both given
            // the plain face.
            RegularFontString = "#GN Elliot Light";
            // This is the same string as LightFontString.
            MediumFontString = "#GN Elliot";
            // This is the same string as MediumFontString, not the Light-named face used by
            // Regular.
            LightFontString = "#GN Elliot";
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
