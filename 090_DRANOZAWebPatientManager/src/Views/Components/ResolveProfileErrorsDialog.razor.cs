/*
 * Wraps the shared Dialog component to show a fixed message with a header, an icon and a single OK
 * button. Show opens the dialog through the reference captured during rendering, so it only works
 * after the component has rendered. The OK button closes the modal through Bootstrap's data
 * attributes, targeting the element whose id is the Id parameter.
 */
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Web.PatientManager.Views.Components;

/// <summary>
/// Both the Dialog's Id and the OK button's dismiss target come from Id, so this value must match
/// the modal element's id.
/// </summary>
public class ResolveProfileErrorsDialog : ComponentBase
{
    #region Parameters

    [Parameter]
    [EditorRequired]
    public string Id { get; set; }

    #endregion

    #region Injects

    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; } = default!;

    #endregion

    /// <summary>
    /// Set by the reference capture in BuildRenderTree. It stays null until the first render.
    /// </summary>
    private Dialog? _Dialog;
    
    #region Actions

    public Task Show()
    {
       return _Dialog.Show();
    }

    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Id", Id);
        // Header, ChildContent and Footer are passed as RenderFragments. Each fragment uses its
        // own builder, but its sequence numbers continue those of the outer builder.
        builder.AddAttribute(2, "Header", (RenderFragment)(headerBuilder =>
        {
            headerBuilder.OpenElement(3, "span");
            headerBuilder.AddContent(4, Lang["8352"].Value);
            headerBuilder.CloseElement();
        }));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenElement(6, "div");
            contentBuilder.AddAttribute(7, "class", "d-flex gap-3");
            contentBuilder.AddMarkupContent(8, "<i class=\"gn-no-signal-outline-icon text-danger fs-3\"></i>\n            ");
            contentBuilder.OpenElement(9, "span");
            contentBuilder.AddContent(10, Lang["11179"].Value);
            contentBuilder.CloseElement();
            contentBuilder.CloseElement();
        }));
        builder.AddAttribute(11, "Footer", (RenderFragment)(footerBuilder =>
        {
            footerBuilder.OpenElement(12, "button");
            footerBuilder.AddAttribute(13, "class", "btn btn-secondary-dark");
            // Closing happens on the client through Bootstrap. No C# handler runs when OK is
            // clicked.
            footerBuilder.AddAttribute(14, "data-bs-dismiss", "modal");
            footerBuilder.AddAttribute(15, "data-bs-target", "#" + Id);
            footerBuilder.AddAttribute(16, "Id", A.Id(Element.Button, "ok"));
            footerBuilder.AddContent(17, Lang["2197"].Value);
            footerBuilder.CloseElement();
        }));
        // Assigns the reference every time this component renders, so Show always uses the current
        // Dialog instance.
        builder.AddComponentReferenceCapture(18, value => _Dialog = (Dialog)value);
        builder.CloseComponent();
    }
}
