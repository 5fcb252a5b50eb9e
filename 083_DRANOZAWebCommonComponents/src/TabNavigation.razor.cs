using DRANOZA.Web.CommonComponents.Data;
using Microsoft.AspNetCore.Components.Rendering;

namespace DRANOZA.Web.CommonComponents
{
    /// <summary>
    /// Renders a tab strip; child content comes before the generated links.
    /// </summary>
    public class TabNavigation: Navigation
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", $"nav nav-tabs {CssClass}");
            builder.AddMultipleAttributes(2, Attributes);

            if (ChildContent != null)
            {
                builder.AddContent(3, ChildContent);
            }

            if (NavigationItems != null)
            {
                foreach (NavigationItem item in NavigationItems)
                {
                    // All links share sequence 4 inside the loop, so items are diffed by position,
                    // not identity.
                    builder.OpenComponent<NavigationLink>(4);
                    builder.AddComponentParameter(5, "Item", item);
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();
        }
    }
}
