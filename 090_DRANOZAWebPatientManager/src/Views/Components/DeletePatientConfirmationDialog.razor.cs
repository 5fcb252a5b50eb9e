/*
 * Asks the user to confirm deleting a patient by rendering the shared Dialog with the patient's
 * name in the header, a warning body and Cancel/Delete buttons. The parent passes Id, Patient and
 * the DeletePatientClicked and CancelDeletePatient callbacks. Delete invokes the first callback
 * and Cancel the second, and both buttons carry Bootstrap modal-dismiss attributes targeting "#" +
 * Id. CancelDeletePatient is also given to Dialog as its DialogClosed callback. Show forwards to
 * the Dialog instance captured during rendering, so it works only after the first render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;

namespace DRANOZA.Web.PatientManager.Views.Components;

public class DeletePatientConfirmationDialog : ComponentBase
{
    #region Private Variables
    /// <summary>
    /// Combined with an element kind and either "cancel" or "delete" in A.Id to form each footer
    /// button's Id attribute.
    /// </summary>
    private const string SourceFile = "/_/src/DRANOZA.Web.PatientManager/Views/Components/DeletePatientConfirmationDialog.razor";

    /// <summary>
    /// Set by the reference capture in BuildRenderTree and null before the first render.
    /// </summary>
    private Dialog _Dialog;
    #endregion

    #region Public Members

    #region Parameters

    [Parameter, EditorRequired] public string Id { get; set; }
    #endregion Parameters

    #region Dependency Injection

    [Inject]
    public IStringLocalizer<DRANOZA.Web.Localization.Resources.FittingLanguage> Lang { get; set; }

    #endregion Dependency Injection

    /// <summary>
    /// Read only for the header. When it is null, the ?. operators yield null and the header shows
    /// just the localized label, a non-breaking space and a lone space.
    /// </summary>
    [Parameter]
    public IPatient Patient { get; set; }

    #region Callbacks

    [Parameter]
    public EventCallback DeletePatientClicked { get; set; }

    [Parameter]
    public EventCallback CancelDeletePatient { get; set; }

    #endregion Callbacks

    #endregion Public Members

    #region Public Methodes

    /// <summary>
    /// Throws NullReferenceException if called before the dialog reference has been captured.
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
        // Reuses the cancel callback as Dialog's DialogClosed parameter, so the parent's cancel
        // handler is bound both here and to the Cancel button.
        builder.AddComponentParameter(2, "DialogClosed", EventCallback.Factory.Create(this, CancelDeletePatient));
        builder.AddAttribute(3, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(4, "span");
            header.AddContent(5, Lang["3000"].Value);
            // Non-breaking space between the localized label and the name; unlike ordinary
            // whitespace, it is not collapsed away.
            header.AddContent(6, "\u00A0");
            header.CloseElement();
            header.AddMarkupContent(7, "\n        ");
            header.OpenElement(8, "span");
            header.AddContent(9, Patient?.FirstName);
            header.AddContent(10, " ");
            header.AddContent(11, Patient?.LastName);
            header.CloseElement();
        }));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(13, "div");
            content.AddAttribute(14, "class", "d-flex gap-3");
            content.AddMarkupContent(15, "<i class=\"gn-exclamation-circle-outline-icon text-attention align-self-start\"></i>\n            ");
            content.OpenElement(16, "span");
            content.AddContent(17, Lang["5040"].Value);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.AddAttribute(18, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(19, "button");
            footer.AddAttribute(20, "class", "btn btn-tertiary-dark");
            footer.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeletePatient));
            footer.AddAttribute(22, "data-bs-dismiss", "modal");
            footer.AddAttribute(23, "data-bs-target", "#" + Id);
            footer.AddAttribute(24, "Id", A.Id(Element.Button, "cancel", SourceFile));
            footer.AddContent(25, Lang["2190"].Value);
            footer.CloseElement();
            footer.AddMarkupContent(26, "\n        ");
            footer.OpenElement(27, "button");
            footer.AddAttribute(28, "class", "btn btn-negative");
            // This component performs no deletion itself; it only relays the click to
            // DeletePatientClicked.
            footer.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeletePatientClicked));
            footer.AddAttribute(30, "data-bs-dismiss", "modal");
            footer.AddAttribute(31, "data-bs-target", "#" + Id);
            footer.AddAttribute(32, "Id", A.Id(Element.Button, "delete", SourceFile));
            footer.AddContent(33, Lang["6168"].Value);
            footer.CloseElement();
        }));
        // Reassigns _Dialog after rendering so that Show targets the current Dialog instance.
        builder.AddComponentReferenceCapture(34, dialog => _Dialog = (Dialog)dialog);
        builder.CloseComponent();
    }

    #endregion Rendering
}
