/*
 * Builds state-machine ids as "StateMachineAutomationIds" plus the field name, so ContinueAction
 * becomes "StateMachineAutomationIds.ContinueAction".
 */
namespace CyveZo.Fuse3.Automation.StateMachine;

public static class StateMachineAutomationIds
{
    internal static string ConstructAutomationId([System.Runtime.CompilerServices.CallerMemberName] string id = "", params string[] parentIds)
        => Automation.ConstructAutomationId(nameof(StateMachineAutomationIds), id, parentIds);

    // StateMachine
    public static readonly string ContinueAction = ConstructAutomationId();
    /// <summary>
    /// ExitFooterAction and ExitHeaderAction differ only in the last segment, which is taken from
    /// each field name.
    /// </summary>
    public static readonly string ExitFooterAction = ConstructAutomationId();
    public static readonly string ExitHeaderAction = ConstructAutomationId();
}
