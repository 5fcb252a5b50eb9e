/*
 * Requests dialogs either by component type, constrained to IDialog, or by message parameters,
 * where the caller awaits a DialogResult.
 */
namespace DRANOZA.Web.CommonComponents;

public interface IDialogService
{
    /// <summary>
    /// The two events carry these requests as a Type plus parameter dictionary, or as a dictionary
    /// answered with a DialogResult.
    /// </summary>
    event Func<Type, Dictionary<string, object>, Task>? DialogRequested;
    event Func<Dictionary<string, object>, Task<DialogResult>>? MessageRequested;
    Task ShowDialog<TDialog>(Dictionary<string, object>? dialogParameters = null) where TDialog : IDialog;
    Task<DialogResult> ShowMessageDialog(string title, string message);
    Task<DialogResult> ShowMessageDialog(Dictionary<string, object> dialogParameters);
}
