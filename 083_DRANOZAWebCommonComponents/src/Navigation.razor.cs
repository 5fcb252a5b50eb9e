using DRANOZA.Web.CommonComponents.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DRANOZA.Web.CommonComponents
{
    /// <summary>
    /// Navigation bar: the LeftSide content, then a list holding the child content (usually
    /// NavigationLinks) followed by one link for each of NavigationItems.
    /// </summary>
    public class Navigation : BaseWebComponent
    {
        [Parameter]
        public RenderFragment? LeftSide { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public IEnumerable<NavigationItem>? NavigationItems { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", $"navbar navbar-expand {CssClass}");
            builder.AddMultipleAttributes(2, Attributes);

            if (LeftSide != null)
            {
                builder.AddContent(3, LeftSide);
            }

            builder.OpenElement(4, "ul");
            builder.AddAttribute(5, "class", "navbar-nav ms-auto");
            AddLinks(builder, 6);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The child content, then one NavigationLink for each of NavigationItems. All links share
        /// one sequence inside the loop, so items are diffed by position, not identity.
        /// </summary>
        protected void AddLinks(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            if (ChildContent != null)
            {
                builder.AddContent(0, ChildContent);
            }

            if (NavigationItems != null)
            {
                foreach (NavigationItem item in NavigationItems)
                {
                    builder.OpenComponent<NavigationLink>(1);
                    builder.AddComponentParameter(2, "Item", item);
                    builder.CloseComponent();
                }
            }

            builder.CloseRegion();
        }
    }
}
