/*
 * Supplies automation ids for the gain-adjustment screen in the AutoREM group. Each static field
 * passes its own name, captured by CallerMemberName, to the local ConstructAutomationId. That
 * method forwards the name to AutoREMAutomationIds.ConstructAutomationId with
 * "AdjustGainAutomationIds" as the parent. The four Get methods each take one stored base id and a
 * caller-given item and pass both to Automation.ConstructAutomationId.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.AutoREM;

public static class AdjustGainAutomationIds
{
    private static string ConstructAutomationId([CallerMemberName] string id = "")
    {
        return AutoREMAutomationIds.ConstructAutomationId(id, "AdjustGainAutomationIds");
    }

    public static string GetProgramTypeItemsAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(ProgramTypeItemsAutomationIds, item);
    }

    public static string GetAdjustGainViewsItemAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(AdjustGainViewsItemAutomationIds, item);
    }

    public static string GetEarSideItemsAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(EarSideItemsAutomationIds, item);
    }

    public static string GetInputLevelItemsAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(InputLevelItemsAutomationIds, item);
    }

    /// <summary>
    /// Each field is built once, in declaration order, when the type initializes. No argument is
    /// given, so CallerMemberName supplies the field's own name as the id, and renaming a field
    /// changes its id.
    /// </summary>
    public static readonly string ProgramTypeItems = ConstructAutomationId();
    public static readonly string ProgramTypeItemsAutomationIds = ConstructAutomationId();
    public static readonly string AdjustGainViewsItemAutomationIds = ConstructAutomationId();
    public static readonly string EarSideItemsAutomationIds = ConstructAutomationId();
    public static readonly string InputLevelItemsAutomationIds = ConstructAutomationId();
}
