/*
 * Like IDialog, except that Show completes with a DialogResult.
 */
using Microsoft.AspNetCore.Components;

namespace DRANOZA.Web.CommonComponents;

public interface IMessageDialog
{
    bool IsOpen { get; }
    Task Close();
    Task<DialogResult> Show();
}
