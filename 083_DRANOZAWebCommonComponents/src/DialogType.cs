namespace DRANOZA.Web.CommonComponents;

/// <summary>
/// Specifies the type of dialog to be displayed.
/// </summary>
public enum DialogType
{
    /// <summary>
    /// No specific type of dialog.
    /// </summary>
    None,
    /// <summary>
    /// Informational dialog.
    /// </summary>
    Info,
    /// <summary>
    /// Warning dialog.
    /// </summary>
    Warning,
    /// <summary>
    /// Error dialog.
    /// </summary>
    Error,
    /// <summary>
    /// Success dialog.
    /// </summary>
    Success,
    /// <summary>
    /// Question dialog.
    /// </summary>
    Question
}
