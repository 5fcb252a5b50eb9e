/*
 * Renders the inherited navigation links inside a ul with the "nav nav-tabs" classes, the
 * component's CssClass and any extra attributes.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace DRANOZA.Web.CommonComponents
{
    public class TabNavigation: Navigation
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", $"nav nav-tabs {CssClass}");
            builder.AddMultipleAttributes(2, Attributes);
            AddLinks(builder, 3);
            builder.CloseElement();
        }
    }
}
