/*
 * Provides the ids for the summary screen. They cover choosing a save target, save and exit,
 * report sections, and report preview, download, print and email. The fields are built from their
 * names under the root SummaryAutomationIds. GetParameterizedAutomationIds lets a caller extend
 * any of them with items.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Fitting;

public static class SummaryAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
    {
        return Automation.ConstructAutomationId(nameof(SummaryAutomationIds), id, parentIds);
    }

    /// <summary>
    /// Passes null in place of a side, with the items after the given action. For example,
    /// RemoveSectionAction with a section name gives an id built from both values.
    /// </summary>
    public static string GetParameterizedAutomationIds(string action, params string[] items)
    {
        return Automation.ConstructAutomationId(action, null, items);
    }

    /// <summary>
    /// The three SelectToSave ids name the save-target choices: DataBaseAndHi, HiOnly and
    /// DataBaseOnly.
    /// </summary>
    public static readonly string SelectToSaveDataBaseAndHiAction = ConstructAutomationId();
    public static readonly string SelectToSaveHiOnlyAction = ConstructAutomationId();
    public static readonly string SelectToSaveDataBaseOnlyAction = ConstructAutomationId();
    public static readonly string SaveAction = ConstructAutomationId();
    public static readonly string ExitAction = ConstructAutomationId();
    public static readonly string RemoveSectionAction = ConstructAutomationId();
    public static readonly string RestoreSectionsToDefaultAction = ConstructAutomationId();
    public static readonly string PrintAction = ConstructAutomationId();
    public static readonly string CheckedAction = ConstructAutomationId();
    public static readonly string PreviewSectionAction = ConstructAutomationId();
    public static readonly string CancelRestoreToDefaultAction = ConstructAutomationId();
    public static readonly string RestoreToDefaultAction = ConstructAutomationId();
    public static readonly string SelectAllAction = ConstructAutomationId();
    public static readonly string UnselectAllAction = ConstructAutomationId();
    public static readonly string PreviewReportAction = ConstructAutomationId();
    public static readonly string DownloadReportAction = ConstructAutomationId();
    public static readonly string OpenEmailAction = ConstructAutomationId();
    public static readonly string AddReportSectionAction = ConstructAutomationId();
    public static readonly string CancelAddReportSectionAction = ConstructAutomationId();
}
