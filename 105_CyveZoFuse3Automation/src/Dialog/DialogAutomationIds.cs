/*
 * Defines the shared dialog action ids: positive, negative, neutral, do-not-show and close. Each
 * is built from its field name under the root DialogAutomationIds, with no parent. No getter here
 * extends them with items.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Dialog;
public static class DialogAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
    {
        return Automation.ConstructAutomationId(nameof(DialogAutomationIds), id, parentIds);
    }

    public static readonly string PositiveAction = ConstructAutomationId();
    public static readonly string NegativeAction = ConstructAutomationId();
    public static readonly string NeutralAction = ConstructAutomationId();
    public static readonly string DoNotShowAction = ConstructAutomationId();
    public static readonly string CloseAction = ConstructAutomationId();
}
