namespace CyveZo.Fuse2.Summary.Models;

/// <summary>
/// The list of actions on the CombinedReport.
/// </summary>
public enum CombinedReportActionType
{
    /// <summary>
    /// Enum for AddLayoutSection.
    /// </summary>
    AddLayoutSection,

    /// <summary>
    /// Enum for MoveLayoutSection.
    /// </summary>
    MoveLayoutSection,

    /// <summary>
    /// Enum for RemoveLayoutSection.
    /// </summary>
    RemoveLayoutSection,

    /// <summary>
    /// Enum for SelectAll.
    /// </summary>
    SelectAll,

    /// <summary>
    /// Enum for UnselectAll.
    /// </summary>
    UnselectAll,

    /// <summary>
    /// Enum for RestoreDefaults.
    /// </summary>
    RestoreDefaults,

    /// <summary>
    /// Enum for RefreshLayout.
    /// </summary>
    RefreshLayout,

    /// <summary>
    /// Enum for RefreshSelections.
    /// </summary>
    RefreshSelections,

    /// <summary>
    /// Enum for PreviewSection.
    /// </summary>
    PreviewSection
}
