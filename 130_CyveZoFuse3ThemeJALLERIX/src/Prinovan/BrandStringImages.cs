/*
 * Supplies the key "Prinovan" and the assembly that declares this class, both fixed at type
 * initialization.
 */
using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.Prinovan
{
    public static class BrandStringImages
    {
        public static readonly Assembly Assembly = typeof(BrandStringImages).GetTypeInfo().Assembly;

        public static readonly string Brand = "Prinovan";
    }
}
