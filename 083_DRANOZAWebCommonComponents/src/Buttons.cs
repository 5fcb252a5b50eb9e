namespace DRANOZA.Web.CommonComponents;

/// <summary>
/// Specifies the buttons to display when showing a dialog.
/// </summary>
[Flags]
public enum Buttons
{
    /// <summary>
    /// OK button.
    /// </summary>
    Ok = 1 << 1,
    /// <summary>
    /// Cancel button.
    /// </summary>
    Cancel = 1 << 2,
    /// <summary>
    /// Yes button.
    /// </summary>
    Yes = 1 << 3,
    /// <summary>
    /// No button.
    /// </summary>
    No = 1 << 4,
    /// <summary>
    /// Continue button.
    /// </summary>
    Continue = 1 << 5,
    /// <summary>
    /// Yes and No button.
    /// </summary>
    YesNo = Yes | No,
    /// <summary>
    /// Yes, No, and Cancel buttons.
    /// </summary>
    YesNoCancel = Yes | No | Cancel,
    /// <summary>
    /// OK and Cancel buttons.
    /// </summary>
    OkCancel = Ok | Cancel,
    /// <summary>
    /// Continue and Cancel buttons.
    /// </summary>
    ContinueCancel = Continue | Cancel,
}
