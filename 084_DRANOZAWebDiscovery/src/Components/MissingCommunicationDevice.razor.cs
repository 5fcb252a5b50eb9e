/*
 * Shows a placeholder centred in the available height: a large outline icon above two localized
 * lines of text. The first line is bold and the second is plain. Both strings come from numeric
 * keys in the FittingLanguage resources.
 */
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Web.Discovery.Components
{
    public class MissingCommunicationDevice : ComponentBase
    {
        /// <summary>
        /// The localizer is supplied by injection, and both text lines below are read from it.
        /// </summary>
        [Inject] IStringLocalizer<FittingLanguage> Lang { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex flex-column gap-3 flex-fill h-100 justify-content-center align-items-center");
            __builder.AddMarkupContent(2, "<i class=\"gn-noahlink-outline-icon display-2 text-500\" aria-hidden=\"true\"></i>\n    ");
            __builder.OpenElement(3, "div");
            // The text block is limited to three quarters of the width, so longer messages wrap
            // before they reach the edges.
            __builder.AddAttribute(4, "class", "d-flex-inline justify-content-center align-items-center w-75");
            __builder.OpenElement(5, "p");
            // m-0 removes the bold line's margin, so it sits directly above the second paragraph.
            __builder.AddAttribute(6, "class", "fw-bolder text-center m-0");
            __builder.AddContent(7, Lang["2172"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\n        ");
            __builder.OpenElement(9, "p");
            __builder.AddAttribute(10, "class", "text-center");
            __builder.AddContent(11, Lang["3781"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
