/*
 * Three string constants for bass preference, each value identical to its constant name.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class BassPreferenceValues
    {
        public const string P1AsNaturalDirectionality = "P1AsNaturalDirectionality";
        public const string P1AsBasic = "P1AsBasic";
        public const string Prompt = "Prompt";
    }
}
