/*
 * Holds the fixed UI automation ids for the acceptance manager's activate and deactivate actions.
 * Each id is built once, when the class is first initialized, from its own field name and the
 * class name.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.AcceptanceManager;

public static class AcceptanceManagerAutomationIds
{
    public static readonly string ActivateDeactivateAction = ConstructAutomationId();
    public static readonly string ActivateAction = ConstructAutomationId();
    public static readonly string DeactivateAction = ConstructAutomationId();
    public static readonly string DeactivateSuccessAction = ConstructAutomationId();
    public static readonly string DeactivateCancelledAction = ConstructAutomationId();

    // ReSharper disable once NullableWarningSuppressionIsUsed
#pragma warning disable CS8625
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
#pragma warning restore CS8625
    {
        // The class name goes in as the first argument, so a field such as ActivateAction gives
        // the builder ("AcceptanceManagerAutomationIds", "ActivateAction") and an empty parent
        // array.
        return Automation.ConstructAutomationId(nameof(AcceptanceManagerAutomationIds), id, parentIds);
    }
}
