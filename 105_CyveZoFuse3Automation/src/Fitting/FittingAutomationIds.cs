/*
 * Anchors the fitting-area id hierarchy. Its method forwards to Automation.ConstructAutomationId
 * with the fixed root "FittingAutomationIds". Nested classes reach it with their parent chain,
 * while its own three fields pass none.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Fitting;

public static class FittingAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
    {
        return Automation.ConstructAutomationId("FittingAutomationIds", id, parentIds);
    }

    public static readonly string CalibrateAction = ConstructAutomationId();
    public static readonly string PairAccessoriesAction = ConstructAutomationId();
    public static readonly string SaveAction = ConstructAutomationId();
}
