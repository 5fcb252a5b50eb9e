/*
 * Enum form of the MaterialGridLengthSizes steps with explicit values, so a cast gives the length:
 * (int)MaterialValues.Medium is 24.
 */
namespace CyveZo.Fuse3.Material
{
    public enum MaterialValues
    {
        None = 0,
        XXXSmall = 2,
        XXSmall = 4,
        XSmall = 8,
        Small = 16,
        Medium = 24,
        Large = 32,
        XLarge = 40,
        XXLarge = 48,
        XXXLarge = 56,
    }
}
