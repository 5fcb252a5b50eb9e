/*
 * Shows a centred placeholder with a smaller outline icon above two localized lines, a bold
 * heading and plain text. It follows the same layout as the missing-communication view but uses
 * different resource keys.
 */
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Web.Discovery.Components
{
    public class NoDeviceDetected : ComponentBase
    {
        /// <summary>
        /// The localizer is supplied by injection, and both text lines below are looked up in it by
        /// key.
        /// </summary>
        [Inject] IStringLocalizer<FittingLanguage> Lang { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex flex-column gap-3 flex-fill h-100 justify-content-center align-items-center");
            __builder.AddMarkupContent(2, "<i class=\"gn-no-signal-outline-icon display-3 text-500\" aria-hidden=\"true\"></i>\n    ");
            __builder.OpenElement(3, "div");
            // This text block is capped at half the width, narrower than the three quarters used
            // by the missing-communication view.
            __builder.AddAttribute(4, "class", "d-flex-inline justify-content-center align-items-center w-50");
            __builder.OpenElement(5, "p");
            // Clearing the margin keeps the heading tight against the explanation that follows it.
            __builder.AddAttribute(6, "class", "fw-bolder text-center m-0");
            __builder.AddContent(7, Lang["8896"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\n        ");
            __builder.OpenElement(9, "p");
            __builder.AddAttribute(10, "class", "text-center");
            __builder.AddContent(11, Lang["8897"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
