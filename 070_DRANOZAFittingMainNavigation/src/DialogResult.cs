namespace DRANOZA.Fitting.MainNavigation;

/// <summary>
/// Defines constants that identify which button was clicked on a dialog box.
/// </summary>
public enum DialogResult
{
    /// <summary>
    /// Nothing is returned from the dialog box. This means that the
    /// modal dialog continues running.
    /// </summary>
    None,

    /// <summary>
    /// The OK button was selected.
    /// </summary>
    OK = 1,

    /// <summary>
    /// The Cancel button was selected.
    /// </summary>
    Cancel,

    /// <summary>
    /// The Abort button was selected.
    /// </summary>
    Abort,

    /// <summary>
    /// The Retry button was selected.
    /// </summary>
    Retry,

    /// <summary>
    /// The Ignore button was selected.
    /// </summary>
    Ignore,

    /// <summary>
    /// The Yes button was selected.
    /// </summary>
    Yes,

    /// <summary>
    /// The No button was selected.
    /// </summary>
    No,
}
