/*
 * Provides the ids for the EVFT screen, with this class name added through ToParams as parent
 * under FittingAutomationIds. The fields cover per-side reset and on/off actions, plain on and
 * off, and the classifier range. GetClassifierRangeAutomationIds extends
 * ClassifierRangeAutomationIds with a side and items.
 */
using System.Runtime.CompilerServices;
using CyveZo.Fuse3.Automation.Extensions;

namespace CyveZo.Fuse3.Automation.Fitting;

public static class EVFTAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
    {
        return FittingAutomationIds.ConstructAutomationId(id, parentIds.ToParams(typeof(EVFTAutomationIds)));
    }

    public static string GetClassifierRangeAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(ClassifierRangeAutomationIds, side, items);
    }

    /// <summary>
    /// Takes any action id, usually one of the fields below, as the base, and passes null in place
    /// of a side with the items after it. The caller chooses which action gets the items.
    /// </summary>
    public static string GetParameterizedAutomationIds(string action, params string[] items)
    {
        return Automation.ConstructAutomationId(action, null, items);
    }

    public static readonly string RightResetAction = ConstructAutomationId();
    public static readonly string LeftResetAction = ConstructAutomationId();
    public static readonly string RightOnOffAction = ConstructAutomationId();
    public static readonly string LeftOnOffAction = ConstructAutomationId();
    public static readonly string OnAction = ConstructAutomationId();
    public static readonly string OffAction = ConstructAutomationId();
    public static readonly string ClassifierRange = ConstructAutomationId();
    public static readonly string ClassifierRangeAutomationIds = ConstructAutomationId();
}
