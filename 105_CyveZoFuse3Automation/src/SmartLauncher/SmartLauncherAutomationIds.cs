/*
 * Builds SmartLauncher ids as "SmartLauncherAutomationIds" plus the field name. A helper appends
 * search-field item parts, in the order given, after SearchFieldItemsAutomationIds. For example,
 * ("a", "b") gives "SmartLauncherAutomationIds.SearchFieldItemsAutomationIds.a.b".
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.SmartLauncher;

public static class SmartLauncherAutomationIds
{
    /// <summary>
    /// Parent ids would sit between the prefix and the field name. The fields here pass none, so
    /// SearchField is "SmartLauncherAutomationIds.SearchField".
    /// </summary>
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
        => Automation.ConstructAutomationId(nameof(SmartLauncherAutomationIds), id, parentIds);

    // TextBoxes
    public static readonly string SearchField = ConstructAutomationId();

    // Lists
    public static readonly string SearchFieldItemsAutomationIds = ConstructAutomationId();

    // Primary Actions
    public static readonly string SimulateAction = ConstructAutomationId();
    public static readonly string AutoFitAction = ConstructAutomationId();
    /// <summary>
    /// CloseAction stays distinct from WindowAutomationIds.CloseAction because the class prefix
    /// differs.
    /// </summary>
    public static readonly string CloseAction = ConstructAutomationId();

    // Tabs Action
    public static readonly string LegacyPanelAction = ConstructAutomationId();
    /// <summary>
    /// The id is the field name as spelled, so LegacyFamiliyAction yields
    /// "SmartLauncherAutomationIds.LegacyFamiliyAction".
    /// </summary>
    public static readonly string LegacyFamiliyAction = ConstructAutomationId();
    public static readonly string LegacySearchAction = ConstructAutomationId();

    // Secondary Actions
    public static readonly string RemoveRightAction = ConstructAutomationId();
    public static readonly string RemoveLeftAction = ConstructAutomationId();
    public static readonly string DetailsRightAction = ConstructAutomationId();
    public static readonly string DetailsLeftAction = ConstructAutomationId();

    // Helpers
    public static string GetSearchFieldItemsAutomationIds(params string[] items) => Automation.ConstructAutomationId(SearchFieldItemsAutomationIds, ids: items);
}
