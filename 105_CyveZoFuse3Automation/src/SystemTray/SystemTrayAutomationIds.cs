/*
 * Builds system tray ids as "SystemTrayAutomationIds" followed by the field name, for example
 * "SystemTrayAutomationIds.SnsTrayIcon".
 */
namespace CyveZo.Fuse3.Automation.SystemTray;

public static class SystemTrayAutomationIds
{
    /// <summary>
    /// Parent ids, when given, go between the prefix and the field name; the fields here pass none.
    /// </summary>
    internal static string ConstructAutomationId([System.Runtime.CompilerServices.CallerMemberName] string id = "", params string[] parentIds)
        => Automation.ConstructAutomationId(nameof(SystemTrayAutomationIds), id, parentIds);

    // SystemTray
    public static readonly string SnsTrayIcon = ConstructAutomationId();
    public static readonly string PopupAction = ConstructAutomationId();
    public static readonly string WhatsNewAction = ConstructAutomationId();
    public static readonly string LaunchUpdaterAction = ConstructAutomationId();
    public static readonly string RemoveMessageAction = ConstructAutomationId();
}
