/*
 * Length steps for nine size names plus NONE, equal to the MaterialValues enum: 0, then 2, 4, 8,
 * and steps of 8 from 16 to 56.
 */
namespace CyveZo.Fuse3.Material;

public static class MaterialGridLengthSizes
{
    public const int NONE = 0;
    public const int XXXSMALL = 2;
    public const int XXSMALL = 4;
    public const int XSMALL = 8;
    public const int SMALL = 16;
    public const int MEDIUM = 24;
    public const int LARGE = 32;
    public const int XLARGE = 40;
    public const int XXLARGE = 48;
    public const int XXXLARGE = 56;
}
