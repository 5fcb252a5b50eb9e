/*
 * Column counts per size name; XSMALL has 4, SMALL 8, and MEDIUM, LARGE and XLARGE all share 12.
 */
namespace CyveZo.Fuse3.Material
{
    public static class MaterialColumnTotal
    {
        public const int XSMALL = 4;
        public const int SMALL = 8;
        public const int MEDIUM = 12;
        public const int LARGE = 12;
        public const int XLARGE = 12;
    }
}
