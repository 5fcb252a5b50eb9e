/*
 * Asks the user to confirm deleting a session by rendering the shared Dialog with a localized
 * header, a warning body and Cancel/Delete buttons. The parent supplies Id and the
 * DeleteSessionClicked and CancelDeleteSession callbacks. The component holds no session data and
 * only relays which button was pressed. Both buttons carry Bootstrap modal-dismiss attributes
 * aimed at "#" + Id, and Show forwards to the Dialog instance captured during rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
namespace DRANOZA.Web.PatientManager.Views.Components;
public class DeleteSessionConfirmationDialog : ComponentBase
{
    #region Private Variables
    /// <summary>
    /// Fed to A.Id together with an element kind and a button name to produce each footer button's
    /// Id attribute.
    /// </summary>
    private const string SourceFile = "/_/src/DRANOZA.Web.PatientManager/Views/Components/DeleteSessionConfirmationDialog.razor";

    private Dialog _Dialog;
    #endregion

    #region Public Members

    #region Parameters

    /// <summary>
    /// Used as the Dialog's Id and as the dismiss target selector; for example, "delSession"
    /// becomes "#delSession".
    /// </summary>
    [Parameter, EditorRequired] public string Id { get; set; }

    #endregion Parameters

    #region Dependency Injection

    [Inject] 
    public IStringLocalizer<DRANOZA.Web.Localization.Resources.FittingLanguage> Lang { get; set; }

    #endregion Dependency Injection

    #region Callbacks

    [Parameter]
    public EventCallback DeleteSessionClicked { get; set; }

    /// <summary>
    /// Bound only to the Cancel button. No DialogClosed callback is passed to Dialog here, so
    /// closing the dialog by other means raises nothing from this component.
    /// </summary>
    [Parameter]
    public EventCallback CancelDeleteSession { get; set; }

    #endregion Callbacks

    #endregion Public Members

    #region Public Methodes

    /// <summary>
    /// Needs a completed first render, because before that _Dialog is null and this call throws.
    /// </summary>
    public Task Show()
    {
        return _Dialog.Show();
    }

    #endregion Public Methodes

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Id", Id);
        // The header and the Delete button share one localization key, so both show the same text.
        builder.AddAttribute(2, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(3, "span");
            header.AddContent(4, Lang["8853"].Value);
            header.CloseElement();
        }));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "d-flex gap-3");
            content.AddMarkupContent(8, "<i class=\"gn-exclamation-circle-outline-icon text-attention\"></i>\n            ");
            content.OpenElement(9, "span");
            content.AddContent(10, Lang["9512"].Value);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.AddAttribute(11, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(12, "button");
            footer.AddAttribute(13, "class", "btn btn-tertiary-dark");
            footer.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteSession));
            footer.AddAttribute(15, "data-bs-dismiss", "modal");
            footer.AddAttribute(16, "data-bs-target", "#" + Id);
            footer.AddAttribute(17, "Id", A.Id(Element.Button, "cancel", SourceFile));
            footer.AddContent(18, Lang["2190"].Value);
            footer.CloseElement();
            footer.AddMarkupContent(19, "\n        ");
            footer.OpenElement(20, "button");
            footer.AddAttribute(21, "class", "btn btn-negative");
            // Relays the click to the parent; this component performs no deletion itself.
            footer.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSessionClicked));
            footer.AddAttribute(23, "data-bs-dismiss", "modal");
            footer.AddAttribute(24, "data-bs-target", "#" + Id);
            footer.AddAttribute(25, "Id", A.Id(Element.Button, "delete", SourceFile));
            footer.AddContent(26, Lang["8853"].Value);
            footer.CloseElement();
        }));
        // Reassigns _Dialog after rendering so that Show targets the current Dialog instance.
        builder.AddComponentReferenceCapture(27, dialog => _Dialog = (Dialog)dialog);
        builder.CloseComponent();
    }

    #endregion Rendering
}
