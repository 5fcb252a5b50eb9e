/*
 * Two string constants, each value identical to its member name.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class DomeTypes
    {
        public const string AllFit = "AllFit";
        public const string PreviousGeneration = "PreviousGeneration";
    }
}
