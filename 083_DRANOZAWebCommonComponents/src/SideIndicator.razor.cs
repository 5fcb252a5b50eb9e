/*
 * Renders a pill that shows an ear side: the localized side name in a span next to an ear graphic.
 * For the right side the items keep their order. For any other side flex-row-reverse puts the
 * graphic first. Side-specific classes are built from Side.WebString().
 */
using DRANOZA.Web.Localization.Resources;
using CyveZo.XPlatform.Common;
using Microsoft.Extensions.Localization;
using DRANOZA.Web.Automation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DRANOZA.Web.CommonComponents
{
    public class SideIndicator: ComponentBase
    {
        private const string ScopeId = "b-k37p5xjgaw";

        [Parameter, EditorRequired]
        public EarSide Side { get; set; }

        [Inject]
        public IStringLocalizer<FittingLanguage>? Lang { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var sideName = Side.WebString();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"d-flex rounded-pill mx-auto side-indicator justify-content-center align-items-center {sideName}-indicator {(Side == EarSide.Right ? string.Empty : "flex-row-reverse")}");
            builder.AddAttribute(2, ScopeId);

            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", $"fw-bolder mx-3 text-gn text-gn-{sideName} text-truncate mc-20");
            builder.AddAttribute(5, ScopeId);
            // EarSide.Left uses key "2245", and every other side value uses "2244".
            builder.AddContent(6, (string)(Side == EarSide.Left ? Lang!["2245"] : Lang!["2244"]));
            builder.CloseElement();

            // The raw markup repeats the scope attribute literally. It must stay equal to ScopeId
            // or the graphic loses its scoped styles.
            builder.AddMarkupContent(7, "\n    <div class=\"ear-graphic\" b-k37p5xjgaw></div>");

            builder.CloseElement();
        }
    }
}
