/*
 * Builds window ids as "WindowAutomationIds" plus the field name, for example
 * "WindowAutomationIds.Shell" and "WindowAutomationIds.StandAloneShell".
 */
namespace CyveZo.Fuse3.Automation.Window;

public static class WindowAutomationIds
{
    /// <summary>
    /// The class prefix keeps CloseAction distinct from SmartLauncherAutomationIds.CloseAction,
    /// which ends with the same field name.
    /// </summary>
    internal static string ConstructAutomationId([System.Runtime.CompilerServices.CallerMemberName] string id = "", params string[] parentIds)
        => Automation.ConstructAutomationId(nameof(WindowAutomationIds), id, parentIds);

    // Window
    public static readonly string Shell = ConstructAutomationId();
    public static readonly string StandAloneShell = ConstructAutomationId();
    public static readonly string MinimizeAction = ConstructAutomationId();
    public static readonly string MaximizeAction = ConstructAutomationId();
    public static readonly string CloseAction = ConstructAutomationId();
}
