namespace DRANOZA.Fitting.MainNavigation;

/// <summary>
/// Dialog service interface
/// </summary>
public interface IDialogHandler
{
    /// <summary>
    /// Request to close all dialogs
    /// </summary>
    /// <param name="excludedDialogIds">Excluded dialogs identifiers</param>
    /// <returns>Task</returns>
    Task RaiseRequestCloseAllDialogsAsync(params string[] excludedDialogIds);

    /// <summary>
    /// Request to close current dialog
    /// </summary>
    /// <param name="dialogResult">A value of <see cref="DialogResult"/></param>
    /// <param name="dialogId">Dialog identifier</param>        
    /// <returns>Task</returns>
    Task RaiseRequestCloseDialogAsync(DialogResult dialogResult, string? dialogId = null);
}
