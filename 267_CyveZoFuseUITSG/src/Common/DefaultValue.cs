/*
 * Fixed noise-level limits: a range from 0 to 100, an integer cap of 100, and a level of 70.
 */
namespace CyveZo.Fuse.UI.Tsg.Common
{
    public static class DefaultValue
    {
        public const double MaxNoiseLevel = 100;
        public const double MinNoiseLevel = 0;
        public const int NoiseLevelUpperCap = 100;
        public const int NoiseWarningLevel = 70;
    }
}
