/*
 * Lays out a centered column: a full-size spinner, a bold localized heading, and an information
 * icon beside a second localized line. All of it is built by hand in BuildRenderTree with fixed
 * sequence numbers, the same layout the other message panels use.
 */
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Web.CommonComponents;

#pragma warning disable BL0006
/// <summary>
/// Static scanning panel shown while accessories or devices are searched for; it holds no state and never
/// rerenders by itself.
/// </summary>
public class ScanningMessage : ComponentBase
{
    /// <summary>
    /// Both text lines are looked up through this localizer on each render, so they follow the
    /// current UI culture.
    /// </summary>
    [Inject] private IStringLocalizer<FittingLanguage> Lang { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-3 flex-fill h-100 justify-content-center align-items-center");
        builder.AddMarkupContent(2, "<div class=\"spinner-border text-blue-400\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div>");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "fw-bolder");
        builder.AddContent(5, Lang["11054"].Value);
        builder.CloseElement();

        // The second line sits in a row next to the information icon, with gap-3 spacing and p-2
        // padding.
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "gap-3 d-flex align-items-center p-2");
        builder.AddMarkupContent(8, "<i class=\"gn-information-circle-outline-icon is-29\"></i>");
        builder.OpenElement(9, "span");
        builder.AddContent(10, Lang["11324"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
