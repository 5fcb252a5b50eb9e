/*
 * Renders a confirmation dialog for clearing an audiogram by wrapping the shared Dialog component
 * and filling its Header, ChildContent and Footer slots with localized text and two buttons. The
 * parent supplies Id and the ClearAudiogram and CancelClearAudiogram callbacks. Each button
 * invokes one of these callbacks and also carries Bootstrap's modal-dismiss attributes aimed at
 * "#" + Id. Show and Close forward to the Dialog instance captured during rendering, so the parent
 * can call them only after the first render has assigned _Dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
namespace DRANOZA.Web.PatientManager.Views.Components;

public class ClearAudiogramDialog : ComponentBase
{
    #region Private Variables
    /// <summary>
    /// Passed to A.Id together with an element kind and a button name; the result becomes each
    /// footer button's Id attribute.
    /// </summary>
    private const string SourceFile = "/_/src/DRANOZA.Web.PatientManager/Views/Components/ClearAudiogramDialog.razor";

    /// <summary>
    /// Assigned by the reference capture at the end of BuildRenderTree; it stays null until the
    /// component has rendered once.
    /// </summary>
    private Dialog _Dialog;
    #endregion

    #region Public Members

    #region Parameters

    /// <summary>
    /// Forwarded to Dialog and also used to build the "#" + Id dismiss target, so it must be usable
    /// as a CSS id selector; for example, "clearDlg" gives "#clearDlg".
    /// </summary>
    [Parameter, EditorRequired] public string Id { get; set; }

    #endregion Parameters

    #region Dependency Injection

    [Inject]
    public IStringLocalizer<DRANOZA.Web.Localization.Resources.FittingLanguage> Lang { get; set; }

    #endregion Dependency Injection

    #region Callbacks

    [Parameter]
    public EventCallback ClearAudiogram { get; set; }

    [Parameter]
    public EventCallback CancelClearAudiogram { get; set; }

    #endregion Callbacks

    #endregion Public Members

    #region Public Methodes

    /// <summary>
    /// Forwards to the captured Dialog; calling this before the first render dereferences a null
    /// _Dialog and throws NullReferenceException.
    /// </summary>
    public Task Show()
    {
        return _Dialog.Show();
    }

    public Task Close()
    {
        return _Dialog.Close();
    }

    #endregion Public Methodes

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Id", Id);
        // The header text uses the same localization key as the confirm button's label, so both
        // show the same wording.
        builder.AddAttribute(2, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(3, "span");
            header.AddContent(4, Lang["11295"].Value);
            header.CloseElement();
        }));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "d-flex gap-3");
            content.AddMarkupContent(8, "<i class=\"gn-information-circle-outline-icon text-attention  align-self-start\" style=\"margin-top: 4px;\"></i>\n            ");
            content.OpenElement(9, "span");
            content.AddContent(10, Lang["11296"].Value);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.AddAttribute(11, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(12, "button");
            footer.AddAttribute(13, "class", "btn btn-tertiary-dark");
            // The cancel button passes the parent's callback through unchanged, while
            // data-bs-dismiss lets Bootstrap close the modal on the client side.
            footer.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClearAudiogram));
            footer.AddAttribute(15, "data-bs-dismiss", "modal");
            footer.AddAttribute(16, "data-bs-target", "#" + Id);
            footer.AddAttribute(17, "Id", A.Id(Element.Button, "cancel", SourceFile));
            footer.AddContent(18, Lang["2190"].Value);
            footer.CloseElement();
            footer.AddMarkupContent(19, "\n        ");
            footer.OpenElement(20, "button");
            footer.AddAttribute(21, "class", "btn btn-negative");
            footer.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAudiogram));
            footer.AddAttribute(23, "data-bs-dismiss", "modal");
            footer.AddAttribute(24, "data-bs-target", "#" + Id);
            footer.AddAttribute(25, "Id", A.Id(Element.Button, "clear", SourceFile));
            footer.AddContent(26, Lang["11295"].Value);
            footer.CloseElement();
        }));
        // Captures the rendered Dialog instance so that Show and Close have a target; Blazor runs
        // this after rendering and overwrites the field.
        builder.AddComponentReferenceCapture(27, dialog => _Dialog = (Dialog)dialog);
        builder.CloseComponent();
    }

    #endregion Rendering
}
