/*
 * Renders a modal dialog that reports the outcome of saving a patient in one of three states:
 * saving, failed or saved. The parent sets the state through IsSaving and SaveFailed, and opens
 * the dialog by calling Show, which forwards to the inner Dialog reference captured during
 * rendering. In the saved state the footer offers three buttons that each raise one of the
 * parent's callbacks and close the modal. On failure only a dismiss button appears, and while
 * saving the footer is empty.
 */
using System.Threading.Tasks;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using DRANOZA.Web.Localization.Resources;

namespace DRANOZA.Web.PatientManager.Views.Components;

public class SavePatientConfirmationDialog : ComponentBase
{
    private const string SourcePath = "/_/src/DRANOZA.Web.PatientManager/Views/Components/SavePatientConfirmationDialog.razor";

    /// <summary>
    /// Set only by the reference capture at the end of BuildRenderTree, so it stays null until the
    /// first render has run.
    /// </summary>
    private Dialog _Dialog;

    [Parameter]
    [EditorRequired]
    public string Id { get; set; }

    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; }

    [Parameter]
    [EditorRequired]
    public bool IsSaving { get; set; }

    [Parameter]
    public bool SaveFailed { get; set; }

    [Parameter]
    public EventCallback FitPatientClicked { get; set; }

    [Parameter]
    public EventCallback PatientListClicked { get; set; }

    [Parameter]
    public EventCallback EditPatientClicked { get; set; }

    /// <summary>
    /// Calling this before the component has rendered dereferences a null _Dialog and throws.
    /// </summary>
    public Task Show()
    {
        return _Dialog.Show();
    }

    /// <summary>
    /// The first integer argument of each builder call is a sequence number the renderer uses to
    /// match nodes between renders, so each must stay constant and distinct within this method.
    /// When editing, add new numbers rather than renumbering existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Id", Id);
        builder.AddAttribute(2, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(3, "span");
            header.AddContent(4, Lang["11237"]);
            header.CloseElement();
        }));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "d-flex");
            // IsSaving is checked first, so if both flags are true the spinner is shown and the
            // failure message is not.
            if (IsSaving)
            {
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "d-flex gap-3");
                content.OpenElement(10, "div");
                content.AddAttribute(11, "class", "spinner-border text-success fs-3");
                content.AddAttribute(12, "role", "status");
                // The same localized text appears twice: in a visually hidden span inside the
                // spinner element, which carries role status for screen readers, and again in a
                // visible span beside it.
                content.OpenElement(13, "span");
                content.AddAttribute(14, "class", "visually-hidden");
                content.AddContent(15, Lang["11177"]);
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(16, "\n                    ");
                content.OpenElement(17, "span");
                content.AddContent(18, Lang["11177"]);
                content.CloseElement();
                content.CloseElement();
            }
            else if (SaveFailed)
            {
                content.OpenElement(19, "div");
                content.AddAttribute(20, "class", "d-flex gap-3");
                content.AddMarkupContent(21, "<i class=\"gn-x-circle-outline-icon text-danger fs-3\"></i>\n                        ");
                content.OpenElement(22, "span");
                content.AddContent(23, Lang["9630"]);
                content.CloseElement();
                content.CloseElement();
            }
            else
            {
                content.OpenElement(24, "div");
                content.AddAttribute(25, "class", "d-flex gap-3");
                content.AddMarkupContent(26, "<i class=\"gn-check-circle-outline-icon text-success\"></i>\n                        ");
                content.OpenElement(27, "span");
                content.AddContent(28, Lang["9629"]);
                content.CloseElement();
                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.AddAttribute(29, "Footer", (RenderFragment)(footer =>
        {
            // Nothing is emitted while saving, so the footer holds no buttons until the parent
            // clears IsSaving and the component renders again.
            if (IsSaving)
            {
                return;
            }

            if (!SaveFailed)
            {
                // Each button invokes its callback through onclick and also carries Bootstrap's
                // data-bs-dismiss and data-bs-target attributes, so one click both notifies the
                // parent and closes the modal. With Id "save" the target becomes "#save", which
                // points at this dialog.
                footer.OpenElement(30, "button");
                footer.AddAttribute(31, "class", "btn btn-quaternary");
                footer.AddAttribute<MouseEventArgs>(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditPatientClicked));
                footer.AddAttribute(33, "data-bs-dismiss", "modal");
                footer.AddAttribute(34, "data-bs-target", "#" + Id);
                footer.AddAttribute(35, "Id", A.Id(Element.Button, "edit", SourcePath));
                footer.AddContent(36, Lang["11298"]);
                footer.CloseElement();
                footer.AddMarkupContent(37, "\n                ");
                footer.OpenElement(38, "button");
                footer.AddAttribute(39, "class", "btn btn-tertiary-dark");
                footer.AddAttribute<MouseEventArgs>(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PatientListClicked));
                footer.AddAttribute(41, "data-bs-dismiss", "modal");
                footer.AddAttribute(42, "data-bs-target", "#" + Id);
                footer.AddAttribute(43, "Id", A.Id(Element.Button, "list", SourcePath));
                footer.AddContent(44, Lang["10652"]);
                footer.CloseElement();
                footer.AddMarkupContent(45, "\n                ");
                footer.OpenElement(46, "button");
                footer.AddAttribute(47, "class", "btn btn-secondary-dark");
                footer.AddAttribute<MouseEventArgs>(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FitPatientClicked));
                footer.AddAttribute(49, "data-bs-dismiss", "modal");
                footer.AddAttribute(50, "data-bs-target", "#" + Id);
                footer.AddAttribute(51, "Id", A.Id(Element.Button, "fit", SourcePath));
                footer.AddContent(52, Lang["11309"]);
                footer.CloseElement();
            }
            else
            {
                // This button has no onclick handler, so it only closes the modal and the parent
                // is never notified of the click.
                footer.OpenElement(53, "button");
                footer.AddAttribute(54, "class", "btn btn-secondary-dark");
                footer.AddAttribute(55, "data-bs-dismiss", "modal");
                footer.AddAttribute(56, "data-bs-target", "#" + Id);
                footer.AddAttribute(57, "Id", A.Id(Element.Button, "ok", SourcePath));
                footer.AddContent(58, Lang["2197"]);
                footer.CloseElement();
            }
        }));
        // Stores the rendered Dialog instance so that Show has a target once the first render has
        // completed.
        builder.AddComponentReferenceCapture(59, value => _Dialog = (Dialog)value);
        builder.CloseComponent();
    }
}
