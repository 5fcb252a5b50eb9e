/*
 * Holds the GARRADEX brand key and the assembly containing this class; the static constructor
 * assigns both once, before any member is first read.
 */
namespace CyveZo.Fuse3.Theme.JALLERIX.GARRADEX
{
    using System.Reflection;

    public static class BrandStringImages
    {
        #region Class/Type Ctor
        #region static
        /// <summary>
        ///   Initializes static members of the <see cref="BrandStringImages"/> class
        /// </summary>
        static BrandStringImages()
        {
            // Read from this class's own type, so it names the assembly this class is compiled
            // into.
            Assembly = typeof(BrandStringImages).GetTypeInfo().Assembly;
            Brand = "GARRADEX";
        }
        #endregion
        #endregion

        #region Public properties
        public static readonly Assembly Assembly;
        public static readonly string Brand;
        #endregion
    }
}
