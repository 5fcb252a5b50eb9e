/*
 * Padding per size name, 2 to 24; from SMALL upward each equals the MaterialMarginSizes value one
 * size below.
 */
namespace CyveZo.Fuse3.Material
{
    public static class MaterialPaddingSizes
    {
        public const int XSMALL = 2;
        public const int SMALL = 4;
        public const int MEDIUM = 8;
        public const int LARGE = 16;
        public const int XLARGE = 24;
    }
}
