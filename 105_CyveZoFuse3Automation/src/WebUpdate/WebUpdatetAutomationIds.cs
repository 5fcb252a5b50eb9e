/*
 * Builds web update ids from the class name as spelled, so Download becomes
 * "WebUpdatetAutomationIds.Download". Renaming the class would change every id here.
 */
namespace CyveZo.Fuse3.Automation.WebUpdate;

public static class WebUpdatetAutomationIds
{
    internal static string ConstructAutomationId([System.Runtime.CompilerServices.CallerMemberName] string id = "", params string[] parentIds)
        => Automation.ConstructAutomationId(nameof(WebUpdatetAutomationIds), id, parentIds);

    // WebUpdate
    public static readonly string Download = ConstructAutomationId();
    public static readonly string Install = ConstructAutomationId();
    public static readonly string CancelDownload = ConstructAutomationId();
}
