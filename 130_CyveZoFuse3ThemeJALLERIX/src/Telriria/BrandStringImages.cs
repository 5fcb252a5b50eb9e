using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.Telriria
{
    /// <summary>
    /// The brand key and source assembly for Telriria images.
    /// </summary>
    public static class BrandStringImages
    {
        public static readonly Assembly Assembly = typeof(BrandStringImages).GetTypeInfo().Assembly;

        /// <summary>
        /// This is the key that picks the image set, so it must match the image naming exactly.
        /// </summary>
        public static readonly string Brand = "Telriria";
    }
}
