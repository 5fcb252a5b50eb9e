/*
 * Property-name strings for features. Three differ from their member names: IsEnabled is
 * "Enabled", ValueList is "Values" and NaturalSoundOff is "Off".
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class FeaturePropertyName
    {
        public const string IsVisible = "IsVisible";
        public const string IsEnabled = "Enabled";
        public const string Value = "Value";
        public const string ValueList = "Values";
        public const string UpperLimit = "UpperLimit";
        public const string LowerLimit = "LowerLimit";
        public const string NaturalSoundOff = "Off";
    }
}
