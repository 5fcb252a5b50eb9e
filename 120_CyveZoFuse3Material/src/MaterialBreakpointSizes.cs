/*
 * Width thresholds, in ascending order, for the five size names XSMALL to XLARGE, from 0 to 1920.
 */
namespace CyveZo.Fuse3.Material;

public static class MaterialBreakpointSizes
{
    public const int XSMALL = 0;
    public const int SMALL = 600;
    public const int MEDIUM = 1024;
    public const int LARGE = 1440;
    public const int XLARGE = 1920;
}
