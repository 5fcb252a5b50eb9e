namespace CyveZo.Fuse3.Theme.JALLERIX.Mitano
{
    using System.Reflection;

    /// <summary>
    /// Holds the Mitano brand key and its assembly. Both are set once in the static constructor.
    /// </summary>
    public static class BrandStringImages
    {
        #region Class/Type Ctor
        #region static
        /// <summary>
        ///   Initializes static members of the <see cref="BrandStringImages"/> class
        /// </summary>
        static BrandStringImages()
        {
            // Taken from this class's own type, so it always refers to the Mitano assembly.
            Assembly = typeof(BrandStringImages).GetTypeInfo().Assembly;
            // The key is stored exactly as written, with the casing shown.
            Brand = "Mitano";
        }
        #endregion
        #endregion
        #region Public properties
        /// <summary>
        /// Readonly, so it can only be assigned in the static constructor.
        /// </summary>
        public static readonly Assembly Assembly;
        /// <summary>
        /// The brand key for image lookup. Readonly once the type has been initialised.
        /// </summary>
        public static readonly string Brand;
        #endregion
    }
}
