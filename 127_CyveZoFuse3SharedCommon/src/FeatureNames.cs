/*
 * Defines six name strings, each exactly equal to its member name, so callers can use them instead
 * of literals.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class FeatureNames
    {
        public const string OceanWaves = "OceanWaves";
        public const string BeachWavesOnRock = "BeachWavesOnRock";
        public const string IdyllicBeach = "IdyllicBeach";
        public const string OceanSurf = "OceanSurf";
        public const string OceanWavesOnShore = "OceanWavesOnShore";
        public const string Brook = "Brook";
    }
}
