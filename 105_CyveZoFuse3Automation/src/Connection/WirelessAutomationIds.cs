/*
 * Gives the wireless connection screen its search, beep, push, toggle and assign-both action ids,
 * plus a ConnectionAssistance id. Each is its field name, placed under ConnectionAutomationIds
 * with this class name as parent. The parent is why its ConnectionAssistance passes different
 * arguments from the same-named field in ConnectionAutomationIds.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Connection;

public static class WirelessAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "")
    {
        return ConnectionAutomationIds.ConstructAutomationId(id, "WirelessAutomationIds");
    }

    public static readonly string SearchAction = ConstructAutomationId();
    public static readonly string ConnectionAssistance = ConstructAutomationId();
    public static readonly string BeepAction = ConstructAutomationId();
    public static readonly string PushAction = ConstructAutomationId();
    public static readonly string ToggleAction = ConstructAutomationId();
    public static readonly string AssignBothAction = ConstructAutomationId();
}
