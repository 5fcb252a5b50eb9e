using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.TelririaNB
{
    /// <summary>
    /// The brand key and source assembly for TelririaNB images.
    /// </summary>
    public static class BrandStringImages
    {
        public static readonly Assembly Assembly = typeof(BrandStringImages).GetTypeInfo().Assembly;

        /// <summary>
        /// This is the key that selects the image set, so it must match the image naming exactly.
        /// </summary>
        public static readonly string Brand = "TelririaNB";
    }
}
