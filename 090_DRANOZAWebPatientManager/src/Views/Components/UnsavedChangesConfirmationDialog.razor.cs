/*
 * A confirmation dialog for unsaved changes: callers open it with Show, and it exposes callbacks
 * for keeping edits and for discarding changes.
 */
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Web.PatientManager.Views.Components;

public partial class UnsavedChangesConfirmationDialog : ComponentBase
{
    Dialog _Dialog;
    
    [Parameter, EditorRequired]
    public string Id { get; set; }

    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; }

    [Parameter]
    public EventCallback KeepEditingClicked { get; set; }
    
    [Parameter]
    public EventCallback DiscardChanges { get; set; } 

    /// <summary>
    /// Forwards to _Dialog, which throws if that reference is still null.
    /// </summary>
    public Task Show() 
        => _Dialog.Show();
}
