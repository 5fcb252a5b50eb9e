/*
 * Holds one string constant naming the mismatching receivers view, so code can refer to it by
 * name.
 */
namespace CyveZo.Fuse2.Simulation.Common
{
    public static class DetectableReceiverViewNames
    {
        public const string MismatchingMarieReceiversView = "MismatchingMarieReceiversView";
    }
}
