/*
 * Groups seven feature identifier strings under the name EarToEar in one shared static array.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class FeatureIdGroups
    {
        public static readonly string[] EarToEar = new string[] {"OS.WirelessProgramSync",
            "E2E.IsMSVCEnabled", "E2E.EVFT.Synchronized",
            "E2E.SynchronizedAutosteering", "E2E.TSG.EnvironmentalSynchronized",
            "E2E.TSG.AmplitudeSynchronized", "Satisfy.SyncEnabled"};
    }
}
