/*
 * Noise level results with explicit values; Unknown is zero, the default.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum EnvironmentalNoiseLevels
    {
        Unknown = 0,
        FailedToObtain = 1,
        Low = 2,
        Moderate = 3,
        Excessive = 4
    }
}
