/*
 * Holds the ids for the client data mismatch view, placed under ConnectionAutomationIds with this
 * class name as the only parent. GetItemsAutomationIds extends the stored ItemsAutomationIds with
 * a side and any number of items.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Connection;
public static class ClientDataMismatchAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "")
    {
        return ConnectionAutomationIds.ConstructAutomationId(id, "ClientDataMismatchAutomationIds");
    }

    public static string GetItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(ItemsAutomationIds, side, items);
    }

    public static readonly string Items = ConstructAutomationId();
    public static readonly string ItemsAutomationIds = ConstructAutomationId();
}
