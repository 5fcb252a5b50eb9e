/*
 * Provides the technology level ids under ConnectionAutomationIds, with this class name as parent.
 * These are a change action and a base id. GetTechnologyLevelItemsAutomationIds extends that base
 * id with a side and items to address single levels.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Connection;
public static class TechnologyLevelAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "")
    {
        return ConnectionAutomationIds.ConstructAutomationId(id, "TechnologyLevelAutomationIds");
    }

    public static string GetTechnologyLevelItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(TechnologyLevelItemsAutomationIds, side, items);
    }

    public static readonly string ChangeTechnologyLevel = ConstructAutomationId();
    public static readonly string TechnologyLevelItemsAutomationIds = ConstructAutomationId();
}
