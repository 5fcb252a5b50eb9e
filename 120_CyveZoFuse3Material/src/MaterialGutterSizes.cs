/*
 * Gutter widths for the five size names, 4 to 32, identical to MaterialMarginSizes.
 */
namespace CyveZo.Fuse3.Material
{
    public static class MaterialGutterSizes
    {
        public const int XSMALL = 4;
        public const int SMALL = 8;
        public const int MEDIUM = 16;
        public const int LARGE = 24;
        public const int XLARGE = 32;
    }
}
