using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// String ids of the ear-to-ear soft switching name: the plain name, and the basic and top
    /// names the price points show.
    /// </summary>
    internal static class ObjectNames
    {
        public const string DIRECTIONALITY = E2EStringIDs.SoftSwitchID;
        public const string DIRECTIONALITY_MODE = "9862";
        public const string PERCEPTIVE_HEARING = "6948";
    }
}
