/*
 * Supplies the ids for the program toolbar actions: tools, reorder, recalculate, auto relate,
 * manage program names, copy and paste. Each is built from its field name under the root
 * ProgramToolBarAutomationIds, with no parent and no getter that adds items.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Fitting;

public static class ProgramToolBarAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
    {
        return Automation.ConstructAutomationId(nameof(ProgramToolBarAutomationIds), id, parentIds);
    }

    public static readonly string ToolsAction = ConstructAutomationId();
    public static readonly string ReorderProgramsAction = ConstructAutomationId();
    public static readonly string RecalculateAction = ConstructAutomationId();
    public static readonly string AutoRelateAction = ConstructAutomationId();
    public static readonly string ManageProgramNamesAction = ConstructAutomationId();
    public static readonly string CopyProgramsAction = ConstructAutomationId();
    public static readonly string PasteProgramsAction = ConstructAutomationId();
}
