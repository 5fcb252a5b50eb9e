/*
 * Holds one string constant naming the main connection content region, for code that refers to it
 * by name.
 */
namespace CyveZo.Fuse2.Simulation.Common
{
    public static class ConnectionRegionNames
    {
        public const string MainConnectionContent = "MainConnectionContent";
    }
}
