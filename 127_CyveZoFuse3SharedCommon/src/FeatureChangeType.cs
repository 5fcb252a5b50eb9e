/*
 * Three change kinds numbered 1 to 3; no member is zero, the default value.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum FeatureChangeType
    {
        FEATURE_CHANGE_RELATIVE = 1,
        FEATURE_CHANGE_ABSOLUTE = 2,
        FEATURE_CHANGE_EXTREME = 3,
    }
}
