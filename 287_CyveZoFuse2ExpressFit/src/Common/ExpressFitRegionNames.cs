/*
 * Holds one region name as a static readonly field, read at run time.
 */
namespace CyveZo.Fuse2.ExpressFit.Common
{
    public static class ExpressFitRegionNames
    {
        public static readonly string ExpressFitContent = "ExpressFitContent";
    }
}
