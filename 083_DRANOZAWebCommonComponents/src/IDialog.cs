/*
 * Contract for a dialog that reports its open state and opens and closes asynchronously.
 */
using Microsoft.AspNetCore.Components;

namespace DRANOZA.Web.CommonComponents;

public interface IDialog
{
    bool IsOpen { get; }

    Task Close();

    Task Show();
}
